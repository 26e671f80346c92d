using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Data
{
    /// <summary>
    /// The content of a data source file.
    /// </summary>
    public class DataSource
    {
        public List<Connection> Connections { get; set; } = new List<Connection>();

        /// <summary>
        /// Whether sensitive properties must be resolved by the data source; the hide setting of
        /// door codes is then fixed.
        /// </summary>
        public bool MustResolveSensitiveProperties { get; set; }

        public UserSettings UserSettings { get; set; } = new UserSettings();
    }
}
