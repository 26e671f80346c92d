namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One entry of a data source. Each kind of entry keeps its own settings in its own part of
    /// this class.
    /// </summary>
    public partial class Connection
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// The folder path of the entry; a group entry's path ends with its own name.
        /// </summary>
        public string Group { get; set; } = string.Empty;

        public ConnectionType ConnectionType { get; set; }

        public MetaInformation MetaInformation { get; set; } = new MetaInformation();
    }

    public enum ConnectionType
    {
        GroupFolder,
        GroupDomain,
        GroupDatabase,
        DataEntry,
        TeamViewer,
        VNC,
        Wayk,
        AuthAnvilPasswordServerCredentialResolver,
        AzureKeyVaultCredentialResolver,
    }

    public class MetaInformation
    {
        public string Version { get; set; }
    }

    public class KeePassAccount
    {
    }
}
