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
    }
}
