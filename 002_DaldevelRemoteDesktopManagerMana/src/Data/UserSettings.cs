namespace Daldevel.RemoteDesktopManager.Data
{
    /// <summary>
    /// The user's account settings, kept in the data source file.
    /// </summary>
    public class UserSettings
    {
        public string AzureKeyVaultClientID { get; set; } = string.Empty;

        public string AzureKeyVaultClientSecret { get; set; } = string.Empty;
    }
}
