/*
 * Edits the host credentials (domain, username and password) kept on a folder group connection.
 * The constructor binds the builder layout, wraps the password field with a visibility toggle and
 * loads the stored values. When CredentialConnectionID changes, OptionChanged enables the
 * credential widgets only for the connection credential vault mode. Save blanks any disabled
 * entries before copying the fields to the connection.
 */
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(GroupFolderConnectionTypeDescriptor))]
    public partial class FolderGroupSettingsWindow : BaseConnectionSettingsView, IOptionChangeAware
    {
        public FolderGroupSettingsWindow(Business.Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.FolderGroupSettingsWindow"))
        {
        }

        private FolderGroupSettingsWindow(Business.Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            new PasswordVisibilityButton(builder.GetObject("butPasswordVisibility").Handle);
            // The connection is set before this so TouchConnection receives it.
            txtPassword = new PasswordEntry(builder.GetRawObject(nameof(txtPassword)), builder.GetObject("butPasswordVisibility") as Gtk.Button) { TouchConnection = this.connection };

            LoadSettings(connection);
        }

        public override bool Save()
        {
            // Disabled fields are cleared first so Save stores empty values for them rather than
            // what was loaded; this depends on OptionChanged having set sensitivity.
            foreach (Widget widget in grpCredentialConnectionID.Widgets)
            {
                if (widget is Entry entry)
                {
                    entry.Text = entry.Sensitive ? entry.Text : string.Empty;
                }
            }

            connection.HostDomain = txtDomain.Text;
            connection.HostUserName = txtUsername.Text;
            // Read from the password entry, which the loop above has emptied when it is disabled.
            connection.HostPassword = txtPassword.Password;

            return true;
        }

        public void OptionChanged(string optionName, object option)
        {
            switch (optionName)
            {
                case nameof(Business.Connection.CredentialConnectionID):
                    // Options that are not a CredentialSourceMode are ignored; the widgets are
                    // enabled only for ConnectionCredentialVault and disabled for any other mode.
                    if (option is CredentialSourceMode mode)
                    {
                        foreach (var widget in grpCredentialConnectionID.Widgets) widget.Sensitive = mode == CredentialSourceMode.ConnectionCredentialVault;
                    }
                    break;
            }
        }

        private void LoadSettings(Business.Connection connection)
        {
            txtUsername.Text = connection.HostUserName;
            txtPassword.Password = connection.HostPassword;
            txtDomain.Text = connection.HostDomain;
        }

        private void ShowPasswordGenerator(object sender, System.EventArgs args)
        {
            string generatedPassword = UIManager.ShowPasswordGenerator(true);
            // A null or empty result from the generator leaves the current password in place.
            txtPassword.Password = !string.IsNullOrEmpty(generatedPassword) ? generatedPassword : txtPassword.Password;
        }
    }
}
