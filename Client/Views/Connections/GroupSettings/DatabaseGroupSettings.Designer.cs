using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Gtk;

namespace Client.Views.Connections.GroupSettings
{
    public partial class DatabaseGroupSettings
    {
        [Builder.Object] private readonly ComboBox cbDataSource;
        [Builder.Object] private readonly ComboBox cbDataProvider;

        private readonly PasswordEntry          txtConnectionString;
        private readonly Business.Connection connection;
    }
}
