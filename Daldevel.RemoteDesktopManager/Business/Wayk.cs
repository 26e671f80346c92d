namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class Connection
    {
        public WaykConnection Wayk { get; set; } = new WaykConnection();
    }

    /// <summary>
    /// Settings of a Wayk entry; a port of 0 is the default port.
    /// </summary>
    public class WaykConnection
    {
        public string Host { get; set; } = string.Empty;

        public int Port { get; set; }

        public string Username { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public WaykDenSource WaykDenSource { get; set; }

        public WaykAuthType PreferredAuthType { get; set; }

        public WaykQualityMode QualityMode { get; set; } = WaykQualityMode.Medium;

        /// <summary>
        /// The session goes through the relay at DenAddress.
        /// </summary>
        public bool UseWaykDen { get; set; }

        public string DenAddress { get; set; } = string.Empty;
    }

    /// <summary>
    /// How the session reaches the host: directly, or through the relay over TLS or WebSocket.
    /// </summary>
    public enum WaykDenSource
    {
        Direct,
        DenTls,
        DenWs,
    }

    public enum WaykAuthType
    {
        Password,
        Ntlm,
        GUID,
    }

    public enum WaykQualityMode
    {
        Low,
        Medium,
        High,
    }
}
