namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// File extensions offered by the file choosers.
    /// </summary>
    public static class FilterConsts
    {
        public static readonly string[] CERTIFICATE_FILTER = { "pfx", "p12", "cer", "crt", "pem" };
    }
}
