/*
 * Edits an entry's Azure Key Vault credential settings through a form loaded from a builder
 * resource. The private constructor binds the widgets, wraps the client secret entry, then calls
 * LoadSettings to copy connection.Credentials into the form. Save runs its checks in order and
 * returns false at the first failure without writing anything; otherwise it blanks the fields that
 * do not apply and writes all seven values back. OnBrowseSecret takes the client id and secret
 * from the shared user settings or from the form, then fills the secret name from a picker. The
 * toggle handlers only enable or disable the widgets in a size group.
 */
using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Client.Helpers;
using Client.Views.Controls;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// Settings editor for entries that resolve their login from Azure Key Vault; validation,
    /// clearing and saving all happen in Save.
    /// </summary>
    [EditorForTypeDescriptor(typeof(AzureKeyVaultCredentialResolverConnectionTypeDescriptor))]
    public class AzureKeyVaultCredentialSettingsView : BaseConnectionSettingsView
    {
        #region Builder Widgets

        [Gtk.Builder.Object] private readonly Gtk.Entry txtVaultUrl;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkUseAccountSettings;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtClientId;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtUsername;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtSecret;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkPromptList;
        /// <summary>
        /// Holds the client detail widgets, which OnUseAccountSettings disables while shared
        /// account settings are on.
        /// </summary>
        [Gtk.Builder.Object] private readonly Gtk.SizeGroup sgAccountSettings;
        /// <summary>
        /// Holds the secret name widgets, which OnPromptWithListToggle disables while prompting
        /// with a list.
        /// </summary>
        [Gtk.Builder.Object] private readonly Gtk.SizeGroup sgSecret;
        /// <summary>
        /// Not bound by the builder; the constructor assigns it after Autoconnect, so it is null
        /// until then.
        /// </summary>
        private readonly PasswordEntry txtClientSecret;

        #endregion Builder Widgets

        /// <summary>
        /// Its Credentials object is read once by LoadSettings and written only by a successful
        /// Save.
        /// </summary>
        private readonly Connection connection;

        /// <summary>
        /// The resource name matches this class; the private constructor binds the loaded tree to
        /// this view.
        /// </summary>
        public AzureKeyVaultCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.AzureKeyVaultCredentialSettingsView"))
        {
        }

        public override bool Save()
        {
            // The client id and secret are required only when shared account settings are off.
            if (!this.chkUseAccountSettings.Active && String.IsNullOrEmpty(this.txtClientId.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheClientIdIsRequired, null, null);
                return false;
            }

            if (!this.chkUseAccountSettings.Active && String.IsNullOrEmpty(this.txtClientSecret.Password))
            {
                UIManager.ShowErrorMessage(MsgResources.TheClientSecretIsRequired, null, null);
                return false;
            }

            // Whitespace-only secret names are rejected here, while the id and secret checks only
            // reject empty text.
            if (!this.chkPromptList.Active && String.IsNullOrWhiteSpace(this.txtSecret.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.TheSecretIsRequired, null, null);
                return false;
            }

            // Unused fields are blanked in the widgets before copying, so the saved credentials
            // hold no stale secret name or client details.
            if (this.chkPromptList.Active)
            {
                this.txtSecret.Text = String.Empty;
            }

            if (this.chkUseAccountSettings.Active)
            {
                this.txtClientId.Text = String.Empty;
                this.txtClientSecret.Password = String.Empty;
            }

            // Save never checks the vault URL, so an empty URL is stored as typed; only
            // OnBrowseSecret requires one.
            this.connection.Credentials.AzureKeyVaultUrl = this.txtVaultUrl.Text;
            this.connection.Credentials.AzureKeyVaultUseMyAccountSettings = this.chkUseAccountSettings.Active;
            // With shared settings on, this and the next line store empty strings because of the
            // blanking above.
            this.connection.Credentials.AzureKeyVaultClientID = this.txtClientId.Text;
            this.connection.Credentials.AzureKeyVaultClientSecret = this.txtClientSecret.Password;
            // The username is stored without any check, even when empty.
            this.connection.Credentials.AzureKeyVaultUsername = this.txtUsername.Text;
            this.connection.Credentials.AzureKeyVaultSecretName = this.txtSecret.Text;
            this.connection.Credentials.AzureKeyVaultAlwaysPromptWithList = this.chkPromptList.Active;

            return true;
        }

        private void LoadSettings()
        {
            this.txtVaultUrl.Text = this.connection.Credentials.AzureKeyVaultUrl;
            this.chkUseAccountSettings.Active = this.connection.Credentials.AzureKeyVaultUseMyAccountSettings;
            this.txtClientId.Text = this.connection.Credentials.AzureKeyVaultClientID;
            this.txtClientSecret.Password = this.connection.Credentials.AzureKeyVaultClientSecret;
            this.txtUsername.Text = this.connection.Credentials.AzureKeyVaultUsername;
            this.txtSecret.Text = this.connection.Credentials.AzureKeyVaultSecretName;
            this.chkPromptList.Active = this.connection.Credentials.AzureKeyVaultAlwaysPromptWithList;
        }

        private void OnBrowseSecret(object sender, System.EventArgs args)
        {
            // The client id and secret start empty and are filled by exactly one of the two
            // branches below.
            string url = this.txtVaultUrl.Text, clientId= string.Empty, clientSecret= string.Empty;

            if (this.chkUseAccountSettings.Active)
            {
                // When the shared account settings lack a client id or secret, the user is asked
                // to fill them in; cancelling that dialog ends the browse.
                if (String.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientID) || String.IsNullOrEmpty(DataSourceService.UserSettings.AzureKeyVaultClientSecret))
                {
                    if (!UIService.ShowAzureKeyVaultMyAccountSettings())
                    {
                        return;
                    }
                }

                // These are read after the optional dialog, so they reflect UserSettings as it
                // stands once that dialog closes.
                clientId = DataSourceService.UserSettings.AzureKeyVaultClientID;
                clientSecret = DataSourceService.UserSettings.AzureKeyVaultClientSecret;
            }
            else
            {
                // With shared settings off, the unsaved form values are used, so a browse can run
                // before Save.
                clientId = this.txtClientId.Text;
                clientSecret = this.txtClientSecret.Password;

            }

            // The URL is checked only after the credential source is settled; with shared settings
            // and an empty URL, the settings dialog may appear before this error.
            if (String.IsNullOrEmpty(url))
            {
                UIManager.ShowErrorMessage(MsgResources.TheUrlIsRequired, null, null);
                return;
            }

            if (String.IsNullOrEmpty(clientId))
            {
                UIManager.ShowErrorMessage(MsgResources.TheClientIdIsRequired, null, null);
                return;
            }

            if (String.IsNullOrEmpty(clientSecret))
            {
                UIManager.ShowErrorMessage(MsgResources.TheClientSecretIsRequired, null, null);
                return;
            }

            // The URL and resolved client details go only to the picker; nothing here writes them
            // into the connection.
            var result = UIService.ShowSelectAzureKeyVaultEntry(url, clientId, clientSecret);

            // A cancelled picker or an empty selection leaves the secret name unchanged.
            if (result.Canceled || result.SelectedItem == null)
            {
                return;
            }

            // The selected item's Id becomes the secret name, which reaches the connection only
            // when Save succeeds.
            this.txtSecret.Text = result.SelectedItem.Id;
        }

        private void OnUseAccountSettings(object sender, System.EventArgs args)
        {
            this.sgAccountSettings.Widgets.ForEach(widget =>
            {
                // For example, checking the box sets every widget in the group to Sensitive =
                // false, and unchecking sets it back to true.
                widget.Sensitive = !this.chkUseAccountSettings.Active;
            });
        }

        private void OnPromptWithListToggle(object sender, System.EventArgs args)
        {
            this.sgSecret.Widgets.ForEach(widget =>
            {
                // Prompting with a list makes a fixed secret name pointless, so its widgets are
                // disabled while the box is checked.
                widget.Sensitive = !this.chkPromptList.Active;
            });
        }

        /// <summary>
        /// Autoconnect binds the widget fields before the client secret entry is wrapped and before
        /// LoadSettings fills the form.
        /// </summary>
        private AzureKeyVaultCredentialSettingsView(Connection connection, Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            new PasswordVisibilityButton(builder.GetRawObject("butVisibility"));
            // It shares the visibility button created just above and sets TouchConnection to the
            // connection being edited.
            this.txtClientSecret = new PasswordEntry(builder.GetRawObject("txtClientSecret"), builder.GetObject("butVisibility") as Gtk.Button) { TouchConnection = this.connection };

            // LoadSettings runs last because it writes into txtClientSecret, which is only
            // assigned on the line above.
            this.LoadSettings();
        }
    }
}
