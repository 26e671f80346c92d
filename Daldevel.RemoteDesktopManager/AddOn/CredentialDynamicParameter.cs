namespace Daldevel.RemoteDesktopManager.AddOn
{
    /// <summary>
    /// A credential picked from a credential server.
    /// </summary>
    public class CredentialEntry
    {
        public CredentialDynamicParameter CredentialDynamicParameter { get; set; } = new CredentialDynamicParameter();
    }

    /// <summary>
    /// The server's id of a credential (Value) and its name (Description).
    /// </summary>
    public class CredentialDynamicParameter
    {
        public string Value { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;
    }
}
