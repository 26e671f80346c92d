using Daldevel.RemoteDesktopManager.Data;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataSourceService
    {
        /// <summary>
        /// The account settings of the current data source.
        /// </summary>
        public static UserSettings UserSettings => DataSourceManager.GetCurrentDataSource().UserSettings;
    }
}
