using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class Connection
    {
        public ConnectionDisplayMode DisplayMode { get; set; }

        public DisplayMonitor DisplayMonitor { get; set; }

        /// <summary>
        /// Whether the entry's settings are stored encrypted.
        /// </summary>
        public bool Encrypt { get; set; }

        /// <summary>
        /// The entry's image (PNG or another format that GDK loads); empty when it has none.
        /// </summary>
        public byte[] LargeImage { get; set; } = Array.Empty<byte>();
    }

    /// <summary>
    /// Where an entry is shown; a data entry is shown embedded unless its type supports External.
    /// </summary>
    public enum ConnectionDisplayMode
    {
        Embedded,
        Tab,
        Window,
        External,
    }

    public enum DisplayMonitor
    {
        Default,
        Primary,
        Secondary,
    }
}
