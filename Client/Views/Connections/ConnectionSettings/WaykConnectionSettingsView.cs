/*
 * Edits the Wayk settings of a Connection: host, port, user, password and three enum choices.
 * LoadSettings fills the combos and fields. Save writes the text values first, then stops with
 * false at the first combo that has no active row. The port is kept in a field that the select and
 * generate handlers update, with 0 shown as the translated default label. Changing the
 * authentication type enables the username only for Ntlm and disables the password group for GUID.
 * Host edits are broadcast through OptionChangeManager.
 */
using System;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;

namespace Client.Views.Connections.ConnectionSettings
{
    [EditorForTypeDescriptor(typeof(WaykConnectionTypeDescriptor))]
    public partial class WaykConnectionSettingsView : BaseConnectionSettingsView
    {
        /// <summary>
        /// 0 is treated as the default. LoadSettings keeps the button's existing label for it, and
        /// the handlers restore the translated label.
        /// </summary>
        private const int DEFAULT_PORT = 0;

        [Builder.Object] private readonly Entry txtHost;
        [Builder.Object] private readonly Button butPort;
        [Builder.Object] private readonly ComboBox cbWaykDenSource;
        [Builder.Object] private readonly ListStore waykDenSourceStore;
        [Builder.Object] private readonly ComboBox cbAuthType;
        [Builder.Object] private readonly ListStore authTypeStore;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtFriendlyName;
        [Builder.Object] private readonly ComboBox cbQualityMode;
        [Builder.Object] private readonly ListStore qualityModeStore;
        [Builder.Object] private readonly SizeGroup sgPassword;

        private readonly PasswordEntry txtPassword;
        private readonly Connection connection;

        /// <summary>
        /// The port Save writes. It starts at 0 until LoadSettings reads the stored one.
        /// </summary>
        private int port = DEFAULT_PORT;

        /// <summary>
        /// Reads the active row's column 1 from authTypeStore. Falls back to Password when no row
        /// is active.
        /// </summary>
        private WaykAuthType CurrentPreferredAuthType
        {
            get
            {
                TreeIter authTypeIter;
                if (cbAuthType.GetActiveIter(out authTypeIter))
                {
                    return (WaykAuthType) authTypeStore.GetValue(authTypeIter, 1);
                }
                
                return WaykAuthType.Password;
            }
        }

        public WaykConnectionSettingsView(Connection connection)
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.WaykConnectionSettingsView"))
        {
        }

        /// <summary>
        /// Binds the widgets and builds the password wrapper before LoadSettings, which uses both.
        /// </summary>
        private WaykConnectionSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;

            new PasswordVisibilityButton(builder.GetObject("butRevealPassword").Handle);

            // Pairs the password with the same butRevealPassword that was wrapped above.
            txtPassword = new PasswordEntry(builder.GetRawObject("txtPassword"), builder.GetObject("butRevealPassword") as Button)
            {
                TouchConnection = this.connection
            };

            LoadSettings(connection);
        }

        /// <summary>
        /// Selects the stored values in the three combos and shows the host, the port (its number
        /// unless it is the default, whose label comes from the translation), the user and the
        /// password.
        /// </summary>
        private void LoadSettings(Connection connection)
        {
            cbWaykDenSource.PopulateLocalized<WaykDenSource>(value => value == connection.Wayk.WaykDenSource);
            cbAuthType.PopulateLocalized<WaykAuthType>(value => value == connection.Wayk.PreferredAuthType);
            cbQualityMode.PopulateLocalized<WaykQualityMode>(value => value == connection.Wayk.QualityMode);

            txtHost.Text = connection.Wayk.Host;
            port = connection.Wayk.Port;
            if (port != DEFAULT_PORT)
            {
                butPort.Label = port.ToString();
            }

            txtUsername.Text = connection.Wayk.Username;
            txtPassword.Password = connection.Wayk.Password;
        }

        /// <summary>
        /// Writes host, port, user and password unconditionally. After that, a false return means a
        /// combo had no active row, and the earlier assignments have already been applied.
        /// </summary>
        public override bool Save()
		{
            connection.Wayk.Host = txtHost.Text;
            connection.Wayk.Port = port;
            connection.Wayk.Username = txtUsername.Text;
            connection.Wayk.Password = txtPassword.Password;

            TreeIter denIter;

            if (!cbWaykDenSource.GetActiveIter(out denIter))
            {
                return false;
            }
            // Reads the enum from column 1 of the combo's backing store.
            connection.Wayk.WaykDenSource = (WaykDenSource)waykDenSourceStore.GetValue(denIter, 1);

            TreeIter authTypeIter;
            if (!cbAuthType.GetActiveIter(out authTypeIter))
            {
                return false;
            }
            connection.Wayk.PreferredAuthType = (WaykAuthType)authTypeStore.GetValue(authTypeIter, 1);

            TreeIter qualityIter;
            if (!cbQualityMode.GetActiveIter(out qualityIter))
            {
                return false;
            }

            connection.Wayk.QualityMode = (WaykQualityMode)qualityModeStore.GetValue(qualityIter, 1);
            
            // DenTls and DenWs both set UseWaykDen true, and Direct sets it false. Any other
            // source leaves UseWaykDen and DenAddress unchanged.
            if (connection.Wayk.WaykDenSource == WaykDenSource.DenTls || connection.Wayk.WaykDenSource == WaykDenSource.DenWs)
            {
                connection.Wayk.UseWaykDen = true;
                connection.Wayk.DenAddress = "wss://den.wayk.net";
            }
            else if (connection.Wayk.WaykDenSource == WaykDenSource.Direct)
            {
                connection.Wayk.UseWaykDen = false;
                connection.Wayk.DenAddress = "wss://den.wayk.net";
            }
				
            return true;
        }

        #region Event Handlers

        /// <summary>
        /// Apply takes the chosen port and shows its number unless it is 0. Accept resets to the
        /// window's default. Other responses change nothing, and the window is destroyed in every
        /// case.
        /// </summary>
        private void OnSelectPort(object sender, EventArgs args)
        {
            var portWindow = new PortSelectionWindow(DEFAULT_PORT, port);
            // Read before Run so that both branches can restore the default label.
            var defaultLabel = LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture);

            var response = portWindow.Run();
            if (response == (int) ResponseType.Apply)
            {
                port = portWindow.Port;
                butPort.Label = port == DEFAULT_PORT ? defaultLabel : port.ToString();
            }
            else if (response == (int) ResponseType.Accept)
            {
                port = portWindow.DefaultPort;
                butPort.Label = defaultLabel;
            }
            portWindow.Destroy();
        }

        private void OnPortGenerator(object sender, EventArgs args)
        {
            // A result of -1 keeps the current port. For example, port 0 with a result of 4489
            // shows "4489".
            var randomPort = UIManager.GeneratePort(new[] {port});
            port = randomPort == -1 ? port : randomPort;
            butPort.Label = port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(butPort.Name, LocalizationManager.UICulture) : port.ToString();
        }

        private void OnPreferredAuthTypeChange(object sender, EventArgs args)
        {
            // Ntlm is the only type that enables the username. For GUID, the password group is
            // disabled too, while Password leaves the username disabled and the password group
            // editable.
            txtUsername.Sensitive = CurrentPreferredAuthType == WaykAuthType.Ntlm;
            sgPassword.Widgets.ForEach(widget => { widget.Sensitive = CurrentPreferredAuthType != WaykAuthType.GUID; });
        }

        private void OnPasswordGenerator(object sender, EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true);
            // An empty or null result from the generator keeps the current password.
            this.txtPassword.Password = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Password;
        }
        
        private void OnHostChanged(object sender, EventArgs args)
        {
            // Sends the current host text under the option name "Host" on each change.
            OptionChangeManager.SignalChanges(this, "Host", txtHost.Text);
        }

        #endregion
    }
}
