/*
 * Edits how a connection resolves its credentials from a remote credential server, in a Gtk form
 * loaded from a builder resource. The constructor binds the widgets, wraps the two secret fields
 * and fills everything from the connection's Credentials object. Save validates the form and then
 * copies widget state back into that same object. The credential browse button commits the form
 * into a throwaway CredentialsConnection, lets the user pick an entry, and keeps that entry's
 * identifier in the guid field so that Save writes it later. The toggle and combo handlers enable
 * or disable groups of widgets according to the checkboxes and the selected list mode.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using System;
using Client.Helpers;
using Client.Views.Controls;

namespace Client.Views.Connections.CredentialSettings
{
    /// <summary>
    /// Registers this view as the editor for connections whose type descriptor is the listed
    /// credential resolver descriptor.
    /// </summary>
    [EditorForTypeDescriptor(typeof(AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor))]
    public class AuthAnvilCredentialSettingsView : BaseConnectionSettingsView
    {
        #region Builder Widgets

        /// <summary>
        /// Fields marked with Gtk.Builder.Object are assigned by builder.Autoconnect, matched by
        /// field name, and stay null until it runs.
        /// </summary>
        [Gtk.Builder.Object] private readonly Gtk.Entry txtServiceUrl;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtCertificate;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkUseAccountSettings;
        [Gtk.Builder.Object] private readonly Gtk.SpinButton spinOrganizationId;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtEmail;
        [Gtk.Builder.Object] private readonly Gtk.ComboBox cbCredentialsListMode;
        [Gtk.Builder.Object] private readonly Gtk.ListStore storeCredentialsListMode;
        [Gtk.Builder.Object] private readonly Gtk.SizeGroup sgAccountSettings;
        [Gtk.Builder.Object] private readonly Gtk.SizeGroup sgPrivateVaultKey;
        /// <summary>
        /// These two wrappers are not builder objects; the constructor builds them from the raw
        /// widgets.
        /// </summary>
        private readonly PasswordEntry txtPasscode;
        private readonly PasswordEntry txtPrivateVaultKey;
        [Gtk.Builder.Object] private readonly Gtk.Entry txtCredential;
        [Gtk.Builder.Object] private readonly Gtk.CheckButton chkPromptWithList;
        [Gtk.Builder.Object] private readonly Gtk.SizeGroup sgPromptWithList;

        #endregion Builder Widgets

        private readonly Connection connection;
        /// <summary>
        /// Identifier of the chosen credential entry; txtCredential only shows its description, so
        /// this field is the value that is validated and saved.
        /// </summary>
        private string guid;

        public AuthAnvilCredentialSettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.CredentialSettings.AuthAnvilCredentialSettingsView"))
        {
        }
        
        /// <summary>
        /// The base view wraps the native handle of the builder's MainWidget, so the builder file
        /// must define an object with that name.
        /// </summary>
        private AuthAnvilCredentialSettingsView(Connection connection, Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect and translation must run before any field is read; LoadSettings at the
            // end depends on every widget already being bound.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;
            new PasswordVisibilityButton(builder.GetRawObject("butPasscodeVisibility"));
            new PasswordVisibilityButton(builder.GetRawObject("butKeyVisibility"));
            // Each PasswordEntry is paired with the visibility button created just above, and
            // TouchConnection ties it to this connection.
            this.txtPasscode = new PasswordEntry(builder.GetRawObject("txtPasscode"), builder.GetObject("butPasscodeVisibility") as Gtk.Button) { TouchConnection = this.connection };
            this.txtPrivateVaultKey = new PasswordEntry(builder.GetRawObject("txtPrivateVaultKey"), builder.GetObject("butKeyVisibility") as Gtk.Button) { TouchConnection = this.connection };
            this.LoadSettings();
        }

        /// <summary>
        /// On failed validation the connection is left unchanged and false is returned, so the
        /// caller can keep the editor open.
        /// </summary>
        public override bool Save()
        {
            if (!this.ValidateSettings())
            {
                return false;
            }

            this.CommitIntoConnection(this.connection.Credentials);

            return true;
        }

        private void LoadSettings()
        {
            this.txtServiceUrl.Text = this.connection.Credentials.AuthAnvilPasswordServerWebUrl;
            this.txtCertificate.Text = this.connection.Credentials.AuthAnvilPasswordServerCertificatePath;
            // The account-settings box starts checked when no per-connection username is stored,
            // e.g. null or an empty string.
            this.chkUseAccountSettings.Active = String.IsNullOrEmpty(this.connection.Credentials.AuthAnvilPasswordServerUsername);
            this.spinOrganizationId.Value = this.connection.Credentials.AuthAnvilPasswordServerOrganizationID;
            this.txtEmail.Text = this.connection.Credentials.AuthAnvilPasswordServerUsername;
            this.txtPasscode.Password = this.connection.Credentials.AuthAnvilPasswordServerPassword;
            this.txtPrivateVaultKey.Password = this.connection.Credentials.AuthAnvilPasswordServerPrivateVaultKey;
            // A stored null name is shown as an empty entry.
            this.txtCredential.Text = this.connection.Credentials.AuthAnvilPasswordServerCredentialName ?? string.Empty;
            // Copying the stored identifier lets an unchanged selection survive Save without the
            // user browsing again.
            this.guid = this.connection.Credentials.AuthAnvilPasswordServerPasswordGuid;
            this.chkPromptWithList.Active = this.connection.Credentials.PromptForCredential;

            // Fills the combo with localized enum values and makes active the item equal to the
            // stored list mode.
            this.cbCredentialsListMode.PopulateLocalized<AuthAnvilPasswordServerListMode>(value => value == this.connection.Credentials.AuthAnvilPasswordServerListMode);
        }

        /// <summary>
        /// Writes widget state into the given object; a null target is ignored. It serves both
        /// Save, with the real credentials, and OnCredentialBrowse, with a temporary object.
        /// </summary>
        private void CommitIntoConnection(CredentialsConnection credentialsConnection)
        {
            if (credentialsConnection == null)
            {
                return;
            }

            credentialsConnection.AuthAnvilPasswordServerWebUrl = this.txtServiceUrl.Text;
            credentialsConnection.AuthAnvilPasswordServerCertificatePath = this.txtCertificate.Text;

            credentialsConnection.UseMyAccountSettings = this.chkUseAccountSettings.Active;

            // With account settings off, the per-connection login is copied. The vault key is kept
            // only for list modes other than AccessCredentials; with AccessCredentials it is
            // stored as an empty string.
            if (!credentialsConnection.UseMyAccountSettings)
            {
                credentialsConnection.AuthAnvilPasswordServerOrganizationID = this.spinOrganizationId.ValueAsInt;
                credentialsConnection.AuthAnvilPasswordServerUsername = this.txtEmail.Text;
                credentialsConnection.AuthAnvilPasswordServerPassword = this.txtPasscode.Password;

                // If no combo row is active, the list mode keeps whatever value the target already
                // holds, and that value then decides the vault key below.
                if (this.cbCredentialsListMode.GetActiveIter(out var iter))
                {
                    // Column 1 of the combo's store holds the enum value behind each localized
                    // label.
                    credentialsConnection.AuthAnvilPasswordServerListMode = (AuthAnvilPasswordServerListMode)this.storeCredentialsListMode.GetValue(iter, 1);
                }

                credentialsConnection.AuthAnvilPasswordServerPrivateVaultKey = credentialsConnection.AuthAnvilPasswordServerListMode != AuthAnvilPasswordServerListMode.AccessCredentials ? this.txtPrivateVaultKey.Password : string.Empty;
            }
            else
            {
                // Using account settings resets the per-connection values: organization 1, empty
                // login and key, and the AccessCredentials list mode.
                credentialsConnection.AuthAnvilPasswordServerOrganizationID = 1;
                credentialsConnection.AuthAnvilPasswordServerUsername = string.Empty;
                credentialsConnection.AuthAnvilPasswordServerPassword = string.Empty;
                credentialsConnection.AuthAnvilPasswordServerPrivateVaultKey = string.Empty;
                credentialsConnection.AuthAnvilPasswordServerListMode = AuthAnvilPasswordServerListMode.AccessCredentials;
            }

            credentialsConnection.PromptForCredential = this.chkPromptWithList.Active;
            credentialsConnection.AuthAnvilPasswordServerCredentialName = this.txtCredential.Text;
            credentialsConnection.AuthAnvilPasswordServerPasswordGuid = this.guid;

            // When the user is always prompted from a list, the name and identifier written above
            // are cleared to null, so no fixed entry is stored.
            if (credentialsConnection.PromptForCredential)
            {
                credentialsConnection.AuthAnvilPasswordServerCredentialName = null;
                credentialsConnection.AuthAnvilPasswordServerPasswordGuid = null;
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and only the first failure is shown as an error message.
        /// With partial set, the final requirement of a chosen credential is skipped, so browsing
        /// can start before anything has been picked.
        /// </summary>
        private bool ValidateSettings(bool partial = false)
        {
            if (!this.chkUseAccountSettings.Active && String.IsNullOrEmpty(this.txtServiceUrl.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheServerUrlIsRequired, false);
                return false;
            }

            // The certificate path is required even when account settings are used.
            if (String.IsNullOrEmpty(this.txtCertificate.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheCertificateFilePathIsRequired, false);
                return false;
            }

            if (!this.chkUseAccountSettings.Active && String.IsNullOrEmpty(this.txtEmail.Text))
            {
                UIService.ShowErrorMessage(MsgResources.TheUserNameIsRequired, false);
                return false;
            }

            if (!this.chkUseAccountSettings.Active && String.IsNullOrEmpty(this.txtPasscode.Password))
            {
                UIService.ShowErrorMessage(MsgResources.ThePasswordIsRequired, false);
                return false;
            }

            // The vault key is required only with account settings off and an active list mode
            // other than AccessCredentials; with no active row the check is skipped.
            if (!this.chkUseAccountSettings.Active && this.cbCredentialsListMode.GetActiveIter(out var iter) && (AuthAnvilPasswordServerListMode)this.storeCredentialsListMode.GetValue(iter, 1) != AuthAnvilPasswordServerListMode.AccessCredentials && String.IsNullOrEmpty(this.txtPrivateVaultKey.Password))
            {
                UIService.ShowErrorMessage(MsgResources.PrivateVaultKeyIsRequired, false);
                return false;
            }

            if (partial)
            {
                return true;
            }

            // Full validation needs a chosen credential identifier unless prompting from a list is
            // enabled.
            if (!this.chkPromptWithList.Active && String.IsNullOrEmpty(this.guid))
            {
                UIService.ShowErrorMessage(MsgResources.CredentialIsRequired, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens a file chooser in the user's profile folder, filtered to the certificate
        /// extensions, with each extension ext becoming the pattern "*.ext".
        /// </summary>
        private void OnCertificateBrowse(object sender, EventArgs args)
        {
            var dialog = new Gtk.FileChooserDialog(String.Empty, UIManager.GetCurrentModalWindow(), Gtk.FileChooserAction.Open, UIResources.lblCancel, Gtk.ResponseType.Cancel, UIResources.lblOpen, Gtk.ResponseType.Accept)
            {
                Filter = new Gtk.FileFilter()
            };
            dialog.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            Array.ForEach(FilterConsts.CERTIFICATE_FILTER, ext =>
            {
                dialog.Filter.AddPattern("*." + ext);
            });

            // The path is replaced only on Accept; the dialog is destroyed whatever the response.
            if (dialog.Run() == (int)Gtk.ResponseType.Accept)
            {
                this.txtCertificate.Text = dialog.Filename;
            }

            dialog.Destroy();
        }

        /// <summary>
        /// Runs partial validation, then commits into a fresh CredentialsConnection so the real
        /// connection is not changed before Save. The picked entry's value becomes guid and its
        /// description fills the text box.
        /// </summary>
        private void OnCredentialBrowse(object sender, EventArgs args)
        {
            if (!this.ValidateSettings(true))
            {
                return;
            }

            var temp = new CredentialsConnection();
            this.CommitIntoConnection(temp);

            var entry = UIService.ShowSelectAuthAnvilEntry(temp);
            this.guid = entry.CredentialDynamicParameter.Value;
            this.txtCredential.Text = entry.CredentialDynamicParameter.Description;
        }

        /// <summary>
        /// Only runs full validation, which shows an error message when a check fails.
        /// </summary>
        private void OnCredentialRefresh(object sender, EventArgs args)
        {
            this.ValidateSettings();
        }

        private void OnValidate(object sender, EventArgs args)
        {
        }

        private void OnPasscodeGenerator(object sender, EventArgs args)
        {
            // An empty or null result from the generator leaves the current passcode untouched.
            var generatedPassword = UIManager.ShowPasswordGenerator(true, null);

            if (!String.IsNullOrEmpty(generatedPassword))
            {
                this.txtPasscode.Password = generatedPassword;
            }
        }

        private void OnKeyGenerator(object sender, EventArgs args)
        {
            // Same as the passcode generator, but fills the private vault key.
            var generatedPassword = UIManager.ShowPasswordGenerator(true, null);

            if (!String.IsNullOrEmpty(generatedPassword))
            {
                this.txtPrivateVaultKey.Password = generatedPassword;
            }
        }

        /// <summary>
        /// Returns early without changes when no list mode is active. Otherwise it enables the
        /// vault key widgets only for modes other than AccessCredentials, and only while account
        /// settings are off.
        /// </summary>
        private void OnCredentialListModeChange(object sender, EventArgs args)
        {
            if (!this.cbCredentialsListMode.GetActiveIter(out var iter))
            {
                return;
            }

            this.sgPrivateVaultKey.Widgets.ForEach(widget =>
            {
                widget.Sensitive = (AuthAnvilPasswordServerListMode)this.storeCredentialsListMode.GetValue(iter, 1) != AuthAnvilPasswordServerListMode.AccessCredentials && !this.chkUseAccountSettings.Active;
            });
        }

        /// <summary>
        /// Disables the per-connection account widgets while account settings are used, then
        /// re-evaluates the vault key widgets, because their state depends on both controls.
        /// </summary>
        private void OnUseAccountSettingsToggle(object sender, EventArgs args)
        {
            this.sgAccountSettings.Widgets.ForEach(widget =>
            {
                widget.Sensitive = !this.chkUseAccountSettings.Active;
            });

            this.OnCredentialListModeChange(null, EventArgs.Empty);
        }

        /// <summary>
        /// While always prompting from a list is checked, the widgets in the prompt-with-list size
        /// group are disabled.
        /// </summary>
        private void OnAlwaysPromptWithListToggle(object sender, EventArgs args)
        {
            this.sgPromptWithList.Widgets.ForEach(widget =>
            {
                widget.Sensitive = !this.chkPromptWithList.Active;
            });
        }
    }
}
