namespace Daldevel.RemoteDesktopManager.Data
{
    /// <summary>
    /// The user's account settings, kept in the data source file.
    /// </summary>
    public class UserSettings
    {
        public string AzureKeyVaultClientID { get; set; } = string.Empty;

        public string AzureKeyVaultClientSecret { get; set; } = string.Empty;

        /// <summary>
        /// The password server and account of the AuthAnvil credentials that use the account settings.
        /// </summary>
        public string AuthAnvilPasswordServerWebUrl { get; set; } = string.Empty;

        public int AuthAnvilPasswordServerOrganizationID { get; set; }

        public string AuthAnvilPasswordServerUsername { get; set; } = string.Empty;

        public string AuthAnvilPasswordServerPassword { get; set; } = string.Empty;
    }
}
