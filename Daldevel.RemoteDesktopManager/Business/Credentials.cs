namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class Connection
    {
        public CredentialsConnection Credentials { get; set; } = new CredentialsConnection();
    }

    /// <summary>
    /// Settings of an entry that resolves its login from a credential server.
    /// </summary>
    public class CredentialsConnection
    {
        public string AuthAnvilPasswordServerWebUrl { get; set; } = string.Empty;

        public string AuthAnvilPasswordServerCertificatePath { get; set; } = string.Empty;

        public int AuthAnvilPasswordServerOrganizationID { get; set; } = 1;

        public string AuthAnvilPasswordServerUsername { get; set; } = string.Empty;

        public string AuthAnvilPasswordServerPassword { get; set; } = string.Empty;

        public string AuthAnvilPasswordServerPrivateVaultKey { get; set; } = string.Empty;

        public AuthAnvilPasswordServerListMode AuthAnvilPasswordServerListMode { get; set; }

        public string AuthAnvilPasswordServerCredentialName { get; set; } = string.Empty;

        /// <summary>
        /// The server's id of the picked credential.
        /// </summary>
        public string AuthAnvilPasswordServerPasswordGuid { get; set; } = string.Empty;

        public bool UseMyAccountSettings { get; set; }

        /// <summary>
        /// The credential is picked from a list when connecting.
        /// </summary>
        public bool PromptForCredential { get; set; }

        /// <summary>
        /// The vault whose secrets the entry lists.
        /// </summary>
        public string AzureKeyVaultUrl { get; set; } = string.Empty;

        public bool AzureKeyVaultUseMyAccountSettings { get; set; }

        public string AzureKeyVaultClientID { get; set; } = string.Empty;

        public string AzureKeyVaultClientSecret { get; set; } = string.Empty;

        public string AzureKeyVaultUsername { get; set; } = string.Empty;

        public string AzureKeyVaultSecretName { get; set; } = string.Empty;

        public bool AzureKeyVaultAlwaysPromptWithList { get; set; }
    }

    /// <summary>
    /// Which credentials of the password server are listed; all but AccessCredentials need the
    /// private vault key.
    /// </summary>
    public enum AuthAnvilPasswordServerListMode
    {
        AccessCredentials,
        ManageCredentials,
        PersonalCredentials,
    }
}
