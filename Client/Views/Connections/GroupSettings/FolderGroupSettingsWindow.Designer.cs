using Client.Helpers;
using Client.Views.Controls;
using Gtk;

namespace Client.Views.Connections.GroupSettings
{
    partial class FolderGroupSettingsWindow
    {
        private readonly PasswordEntry txtPassword;

        private Business.Connection connection;

        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtUsername;

        [Builder.Object] private readonly SizeGroup grpCredentialConnectionID;
    }
}
