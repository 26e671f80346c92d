/*
 * Adds an entry's VNC settings to Connection: server address and password, Windows logon
 * credentials, view and input options, compression levels, and the key symbols sent for local
 * modifier keys. All are plain values whose defaults are set when the object is constructed.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class Connection
    {
        public VNCConnection VNC { get; set; } = new VNCConnection();
    }

    /// <summary>
    /// Settings of a VNC entry; the Ms* credentials are those of a Windows logon on the server.
    /// </summary>
    public class VNCConnection
    {
        public string Host { get; set; } = string.Empty;

        /// <summary>
        /// 5900 is the standard port of VNC display 0.
        /// </summary>
        public int Port { get; set; } = 5900;

        public string Password { get; set; } = string.Empty;

        public string MsUser { get; set; } = string.Empty;

        public string MsDomain { get; set; } = string.Empty;

        public string MsPassword { get; set; } = string.Empty;

        public string ProxyHost { get; set; } = string.Empty;

        public bool Scaled { get; set; }

        public bool ViewOnly { get; set; }

        public bool DisableClipboard { get; set; }

        public bool EmulateThreeButton { get; set; }

        public bool SwapMouseButtons { get; set; }

        public bool TrackMouseMovement { get; set; }

        /// <summary>
        /// Both compression levels start at 6.
        /// </summary>
        public int CustomCompressionLevel { get; set; } = 6;

        public int JPEGCompressionLevel { get; set; } = 6;

        /// <summary>
        /// Enum properties without an initializer start at their first member: Full here, Local and
        /// Tight below.
        /// </summary>
        public VNCColorDepth ScreenColorDepth { get; set; }

        public VNCCursorMode MouseCursorMode { get; set; }

        public VNCEncoding PreferredEncoding { get; set; }

        /// <summary>
        /// Each modifier starts mapped to its left-hand symbol. None is the zero value, which a
        /// zeroed value takes.
        /// </summary>
        public VNCKeySymbol AltKeySymbol { get; set; } = VNCKeySymbol.AltLeft;

        public VNCKeySymbol CtrlKeySymbol { get; set; } = VNCKeySymbol.ControlLeft;

        public VNCKeySymbol ShiftKeySymbol { get; set; } = VNCKeySymbol.ShiftLeft;

        public VNCKeySymbol WindowskeySymbol { get; set; } = VNCKeySymbol.SuperLeft;
    }

    public enum VNCColorDepth
    {
        Full,
        Colors256,
        Colors64,
        Colors8,
    }

    public enum VNCCursorMode
    {
        Local,
        Remote,
        None,
    }

    public enum VNCEncoding
    {
        Tight,
        Zrle,
        Hextile,
        Zlib,
        Rre,
        Raw,
    }

    /// <summary>
    /// The key symbol sent to the server for a local modifier key.
    /// </summary>
    public enum VNCKeySymbol
    {
        None,
        AltLeft,
        AltRight,
        ControlLeft,
        ControlRight,
        ShiftLeft,
        ShiftRight,
        SuperLeft,
        SuperRight,
        MetaLeft,
        MetaRight,
    }
}
