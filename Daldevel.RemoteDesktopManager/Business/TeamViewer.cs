namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class Connection
    {
        public TeamViewerConnection TeamViewer { get; set; } = new TeamViewerConnection();
    }

    /// <summary>
    /// Settings of a TeamViewer entry.
    /// </summary>
    public class TeamViewerConnection
    {
        public string ID { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// The password is asked at each connection instead of being stored.
        /// </summary>
        public bool PromptForPassword { get; set; }

        public TeamViewerConnectionType ConnectionType { get; set; }

        /// <summary>
        /// Seconds to wait for the session to open.
        /// </summary>
        public int WaitTime { get; set; } = 10;
    }

    public enum TeamViewerConnectionType
    {
        RemoteControl,
        FileTransfer,
        Vpn,
    }
}
