namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PrivateConnectionManager
    {
        /// <summary>
        /// Whether the private vault is the current data source; the editor edits the data source
        /// file, so it is not.
        /// </summary>
        public static bool IsCurrent { get; set; }
    }
}
