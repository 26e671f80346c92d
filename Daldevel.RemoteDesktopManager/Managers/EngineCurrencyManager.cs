using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The engines whose connection caches the views read; the editor fills the current one from
    /// the data source.
    /// </summary>
    public static class EngineCurrencyManager
    {
        public static Engine CurrentUIEngine { get; } = new Engine();

        public static Engine PrivateVaultEngine { get; } = new Engine();
    }

    public class Engine
    {
        public List<Connection> ConnectionsCache { get; set; } = new List<Connection>();
    }
}
