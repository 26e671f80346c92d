using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Gtk;

namespace Client.Views.Connections.GroupSettings
{
    partial class DomaineGroupSettingsView
    {
        private Business.Connection connection;

        [Builder.Object] private readonly Entry txtDomain;
    }
}
