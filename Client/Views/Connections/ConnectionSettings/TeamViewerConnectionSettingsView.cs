/*
 * Edits the TeamViewer settings of a Connection. The widgets come from a Gtk builder layout, and
 * LoadSettings copies the stored ID, password, prompt flag, connection type and wait time into
 * them. Save writes them back. The password entry is paired with a reveal button and a strength
 * meter, and it is tied to the same connection. When the always-ask box is checked, its handler
 * disables the password entry and both password buttons, and Save then stores an empty password.
 */
using System;
using Gtk;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Connections.ConnectionSettings
{
    /// <summary>
    /// Marks this view as the editor for TeamViewerConnectionTypeDescriptor, so it is chosen for
    /// entries of that type.
    /// </summary>
    [EditorForTypeDescriptor(typeof(TeamViewerConnectionTypeDescriptor))]
    public class TeamViewerConnectionSettingsView : BaseConnectionSettingsView
    {
        [Builder.Object] private readonly Entry txtId;
        [Builder.Object] private readonly CheckButton chkAlwaysAskPassword;
        [Builder.Object] private readonly ComboBox cbConnectionType;
        [Builder.Object] private readonly SpinButton sbWaitTime;
        [Builder.Object] private readonly Button butShowPassword;
        [Builder.Object] private readonly Button butPasswordGen;

        private readonly PasswordEntry txtPassword;
        private readonly Connection connection;

        public TeamViewerConnectionSettingsView(Connection connection) 
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.TeamViewerConnectionSettingsView"))
        {
        }

        /// <summary>
        /// Runs the steps in order: bind the widgets, translate them, build the password wrappers,
        /// then load. LoadSettings needs txtPassword and the bound fields to exist.
        /// </summary>
        private TeamViewerConnectionSettingsView (Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            // Fills the [Builder.Object] fields and connects the handlers by name. Until this
            // runs, every widget field is still null.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            new PasswordVisibilityButton(builder.GetObject("butShowPassword").Handle);

            // Pairs the raw entry with the same butShowPassword that was wrapped just above.
            txtPassword = new PasswordEntry(builder.GetRawObject("txtPassword"), builder.GetObject("butShowPassword") as Button)
            {
                TouchConnection = this.connection
            };

            new PasswordStrengthEntry(builder.GetObject("txtPasswordStrength").Handle, txtPassword);

            LoadSettings(connection);
        }

        public override bool Save()
        {
            connection.TeamViewer.ID = txtId.Text;
            connection.TeamViewer.PromptForPassword = chkAlwaysAskPassword.Active;
            // While prompting is on, the stored password is replaced with an empty string,
            // whatever the entry holds.
            if (chkAlwaysAskPassword.Active)
            {
                connection.TeamViewer.Password = string.Empty;
            }
            else
			{
                connection.TeamViewer.Password = txtPassword.Password;
            }
            
            TreeIter connectionTypeIter;
            // If no row is active, ConnectionType keeps its previous value. Column 1 of the model
            // is read as the enum value.
            if (cbConnectionType.GetActiveIter(out connectionTypeIter))
            {
                connection.TeamViewer.ConnectionType = (TeamViewerConnectionType) cbConnectionType.Model.GetValue(connectionTypeIter, 1);
            }
            connection.TeamViewer.WaitTime = sbWaitTime.ValueAsInt;
            
            // Returns true on every path, so no input here blocks saving.
            return true;
        }

        private void LoadSettings(Connection connection)
        {
	        // The predicate matches the stored connection type, so that row becomes the selected
	        // one.
	        cbConnectionType.PopulateLocalized<TeamViewerConnectionType>( value => value == connection.TeamViewer.ConnectionType);
            sbWaitTime.Value = connection.TeamViewer.WaitTime;
            txtId.Text = this.connection.TeamViewer.ID;
            txtPassword.Password = this.connection.TeamViewer.Password;
            chkAlwaysAskPassword.Active = connection.TeamViewer.PromptForPassword;
        }

        #region Event Handlers

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true);
            // An empty or null result from the generator keeps the current password.
            this.txtPassword.Password = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Password;
        }

        private void OnAlwaysAskPassword(object sender, EventArgs args)
        {
            // The chained assignment gives all three widgets the opposite of the check box state.
            txtPassword.Sensitive = butShowPassword.Sensitive = butPasswordGen.Sensitive = !chkAlwaysAskPassword.Active;
        }

        #endregion
    }
}
