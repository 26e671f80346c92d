namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The secret picked from a key vault; Canceled when none was.
    /// </summary>
    public class AzureKeyVaultSelectionResult
    {
        public bool Canceled { get; set; }

        public AzureKeyVaultSecretItem SelectedItem { get; set; }
    }

    public class AzureKeyVaultSecretItem
    {
        /// <summary>
        /// The secret's name.
        /// </summary>
        public string Id { get; set; }
    }
}
