/*
 * Edits the VNC settings of a Connection. The constructor binds the builder layout and pairs the
 * VNC password and the account password with reveal buttons. LoadSettings copies the stored values
 * into the widgets, and Save writes them back after first blanking any insensitive username,
 * domain or password widget. The port is kept in a field, not in a text box. The select and
 * generate handlers change it and show either its number or the translated default label on the
 * button. OptionChanged enables the credential group only when the credential source is None, and
 * host edits are broadcast through OptionChangeManager.
 */
using System;
using Gtk;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Windows;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Views.Connections.ConnectionSettings
{
    [EditorForTypeDescriptor(typeof(VNCConnectionTypeDescriptor))]
    public partial class VNCConnectionSettingsView : BaseConnectionSettingsView, IOptionChangeAware
    {
        /// <summary>
        /// The port shown by the translated button label rather than by its number. It is also
        /// passed to PortSelectionWindow as its default.
        /// </summary>
        private const int DEFAULT_PORT = 5900;

        [Builder.Object] private readonly Button btnPort; 
        [Builder.Object] private readonly Entry txtHost;
        [Builder.Object] private readonly Entry txtUsername;
        [Builder.Object] private readonly Entry txtDomain;
        [Builder.Object] private readonly Entry txtProxy;
        [Builder.Object] private readonly CheckButton chkScaled;
        [Builder.Object] private readonly CheckButton chkViewOnly;
        [Builder.Object] private readonly CheckButton chkDisableClipboard;
        [Builder.Object] private readonly CheckButton chkEmulateThreeButton;
        [Builder.Object] private readonly CheckButton chkSwapMouseButtons;
        [Builder.Object] private readonly CheckButton chkTrackMouseMovement;
        [Builder.Object] private readonly ComboBox cbPreferredEncoding;
        [Builder.Object] private readonly ComboBox cbColorDepth;
        [Builder.Object] private readonly ComboBox cbMouseCursor;
        [Builder.Object] private readonly ComboBox cbRenderingEngine;
        [Builder.Object] private readonly ComboBox cbAlt;
        [Builder.Object] private readonly ComboBox cbControl;
        [Builder.Object] private readonly ComboBox cbShift;
        [Builder.Object] private readonly ComboBox cbWindows;
        [Builder.Object] private readonly ComboBox cbCommand;
        [Builder.Object] private readonly SpinButton sbCustomCompressionLevel;
        [Builder.Object] private readonly SpinButton sbJPEGCompressionLevel;
        [Builder.Object] private readonly SizeGroup grpCredentialConnectionID;

        private readonly PasswordEntry txtVNCPassword;
        private readonly PasswordEntry txtPassword;
        /// <summary>
        /// Filled once with every VNCKeySymbol value and shared by the four modifier-key combos.
        /// </summary>
        private readonly VNCKeySymbol[] availableVNCKeys;
        private readonly Connection connection;

        /// <summary>
        /// Holds the port that Save writes. Load, the port window and the generator all keep it in
        /// step with btnPort's label.
        /// </summary>
        private int port = DEFAULT_PORT;

        public VNCConnectionSettingsView(Connection connection) 
            : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.VNCConnectionSettingsView"))
        {     
        }

        /// <summary>
        /// Binds the widgets, wraps the two password entries with their reveal buttons, then loads
        /// the entry; the four key combos offer every key symbol.
        /// </summary>
        private VNCConnectionSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            availableVNCKeys = Enum.GetValues<VNCKeySymbol>();

            new PasswordVisibilityButton(builder.GetObject("btnVNCPasswordVisibility").Handle);
            txtVNCPassword = new PasswordEntry(builder.GetRawObject("txtVNCPassword"), builder.GetObject("btnVNCPasswordVisibility") as Button) { TouchConnection = this.connection };
            new PasswordVisibilityButton(builder.GetObject("btnPasswordVisibility").Handle);
            txtPassword = new PasswordEntry(builder.GetRawObject("txtPassword"), builder.GetObject("btnPasswordVisibility") as Button) { TouchConnection = this.connection };

            LoadSettings(connection);
        }

        /// <summary>
        /// Reacts only to "CredentialConnectionID" with a CredentialSourceMode value. Any other
        /// name or value type is ignored.
        /// </summary>
        public void OptionChanged(string optionName, object option)
        {
            if (optionName == "CredentialConnectionID")
            {
                if (option is CredentialSourceMode value)
                {
                    foreach (var widget in grpCredentialConnectionID.Widgets)
                    {
                        // Widgets in the group stay editable only for None. Any other mode greys
                        // them out, and Save then blanks the insensitive ones.
                        widget.Sensitive = value == CredentialSourceMode.None;
                    }
                }
            }
        }

        public override bool Save()
        {
            // Clears text that the user can't currently edit, so disabled credentials are not
            // saved. This also empties the widgets themselves, not just the stored values.
            txtDomain.Text = txtDomain.Sensitive ? txtDomain.Text : string.Empty;
            txtUsername.Text = txtUsername.Sensitive ? txtUsername.Text : string.Empty;
            txtPassword.Password = txtPassword.Sensitive ? txtPassword.Password : string.Empty;
            txtVNCPassword.Password = txtVNCPassword.Sensitive ? txtVNCPassword.Password : string.Empty;

            connection.VNC.Host = txtHost.Text;
            // Taken from the port field. The button label is only a display of it.
            connection.VNC.Port = port;
            connection.VNC.Password = txtVNCPassword.Password;
            connection.VNC.MsUser = txtUsername.Text;
            connection.VNC.MsDomain = txtDomain.Text;
            connection.VNC.MsPassword = txtPassword.Password;
            connection.VNC.Scaled = chkScaled.Active;
            connection.VNC.ViewOnly = chkViewOnly.Active;
            connection.VNC.DisableClipboard = chkDisableClipboard.Active;
            connection.VNC.EmulateThreeButton = chkEmulateThreeButton.Active;
            connection.VNC.SwapMouseButtons = chkSwapMouseButtons.Active;
            connection.VNC.TrackMouseMovement = chkTrackMouseMovement.Active;
            connection.VNC.CustomCompressionLevel = sbCustomCompressionLevel.ValueAsInt;
            connection.VNC.JPEGCompressionLevel = sbJPEGCompressionLevel.ValueAsInt;
            connection.VNC.ProxyHost = txtProxy.Text;

            TreeIter iter;
            // Each combo is written only when it has an active row. Otherwise the stored value is
            // left as it was. Column 1 is read as the enum value.
            if (cbColorDepth.GetActiveIter(out iter))
            {
                connection.VNC.ScreenColorDepth = (VNCColorDepth) cbColorDepth.Model.GetValue(iter, 1);
            }

            if (cbMouseCursor.GetActiveIter(out iter))
            {
                connection.VNC.MouseCursorMode = (VNCCursorMode) cbMouseCursor.Model.GetValue(iter, 1);
            }

            if (cbPreferredEncoding.GetActiveIter(out iter))
            {
                connection.VNC.PreferredEncoding = (VNCEncoding) cbPreferredEncoding.Model.GetValue(iter, 1);
            }

            if (cbAlt.GetActiveIter(out iter))
            {
                connection.VNC.AltKeySymbol = (VNCKeySymbol) cbAlt.Model.GetValue(iter, 1);
            }

            if (cbControl.GetActiveIter(out iter))
            {
                connection.VNC.CtrlKeySymbol = (VNCKeySymbol) cbControl.Model.GetValue(iter, 1);
            }

            if (cbShift.GetActiveIter(out iter))
            {
                connection.VNC.ShiftKeySymbol = (VNCKeySymbol) cbShift.Model.GetValue(iter, 1);
            }

            if (cbWindows.GetActiveIter(out iter))
            {
                connection.VNC.WindowskeySymbol = (VNCKeySymbol) cbWindows.Model.GetValue(iter, 1);
            }

            return true;
        }

        #region Event handlers

        private void BrowseHosts(object sender, EventArgs args)
        {
            // Changes the host only when a non-empty host comes back. A cancelled or empty choice
            // leaves txtHost unchanged.
            var host = UIService.SelectHost();
            if (!string.IsNullOrEmpty(host))
            {
                txtHost.Text = host;
            }
        }

        #endregion

        /// <summary>
        /// The predicates select the stored value in each combo. The modifier-key combos list
        /// availableVNCKeys rather than being filled from the enum type directly.
        /// </summary>
        private void LoadSettings(Connection connection)
        {
	        cbColorDepth.PopulateLocalized<VNCColorDepth>( value => value == connection.VNC.ScreenColorDepth);
	        cbMouseCursor.PopulateLocalized<VNCCursorMode>( value => value == connection.VNC.MouseCursorMode);
	        cbPreferredEncoding.PopulateLocalized<VNCEncoding>( value => value == connection.VNC.PreferredEncoding);
	        cbAlt.PopulateLocalizedFromList(availableVNCKeys, value => value == connection.VNC.AltKeySymbol);
	        cbControl.PopulateLocalizedFromList(availableVNCKeys, value => value == connection.VNC.CtrlKeySymbol);
	        cbShift.PopulateLocalizedFromList(availableVNCKeys, value => value == connection.VNC.ShiftKeySymbol);
	        cbWindows.PopulateLocalizedFromList(availableVNCKeys, value => value == connection.VNC.WindowskeySymbol);

            txtHost.Text = connection.VNC.Host;
            // A default port leaves the button with the label it already has. For example, 5901
            // shows "5901", while 5900 keeps the existing text.
            if (connection.VNC.Port != DEFAULT_PORT) btnPort.Label = connection.VNC.Port.ToString();
            port = connection.VNC.Port;

            txtVNCPassword.Password = connection.VNC.Password;
            txtUsername.Text = connection.VNC.MsUser;
            txtDomain.Text = connection.VNC.MsDomain;
            txtPassword.Password = connection.VNC.MsPassword;
            chkScaled.Active = connection.VNC.Scaled;
            chkViewOnly.Active = connection.VNC.ViewOnly;
            chkDisableClipboard.Active = connection.VNC.DisableClipboard;
            chkEmulateThreeButton.Active = connection.VNC.EmulateThreeButton;
            chkSwapMouseButtons.Active = connection.VNC.SwapMouseButtons;
            chkTrackMouseMovement.Active = connection.VNC.TrackMouseMovement;
            sbCustomCompressionLevel.Value = connection.VNC.CustomCompressionLevel;
            sbJPEGCompressionLevel.Value = connection.VNC.JPEGCompressionLevel;
            txtProxy.Text = connection.VNC.ProxyHost;
        }

        #region Event handlers

        private void PortGenerator(object sender, EventArgs args)
        {
            // A result of -1 keeps the current port. For example, with port 5900 a result of 6123
            // sets the label to "6123".
            var randomPort = UIService.GeneratePort(new int[] { port });
            port = randomPort == -1 ? port : randomPort;
            // Back on 5900, the label is looked up again from the translation keyed by the
            // button's name.
            btnPort.Label = port == DEFAULT_PORT ? LocalizationManager.Source.GetTranslationWithNull(btnPort.Name, LocalizationManager.UICulture) : port.ToString();
        }

        private void SelectPort(object sender, EventArgs args)
        {
            var portWindow = new PortSelectionWindow(DEFAULT_PORT, port);
            // Read before Run so that either response branch can restore the default label.
            var defaultLabel = LocalizationManager.Source.GetTranslationWithNull(btnPort.Name, LocalizationManager.UICulture);

            var response = portWindow.Run();
            // Apply takes the chosen port and shows its number unless it is 5900. Accept resets to
            // the window's default. Any other response leaves the port unchanged.
            if (response == (int) ResponseType.Apply)
            {
                port = portWindow.Port;
                btnPort.Label = port == DEFAULT_PORT ? defaultLabel : port.ToString();
            }
            else if (response == (int) ResponseType.Accept)
            {
                port = portWindow.DefaultPort;
                btnPort.Label = defaultLabel;
            }
            // Runs after every response, including cancel.
            portWindow.Destroy();
        }

        private void ShowPasswordGenerator(object sender, EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true);
            // An empty or null result from the generator keeps the account password.
            this.txtPassword.Password = !string.IsNullOrEmpty(password) ? password : this.txtPassword.Password;
        }

        private void ShowPasswordGeneratorVNC(object sender, EventArgs args)
        {
            var password = UIManager.ShowPasswordGenerator(true);
            // Same rule as above, applied to the VNC password instead.
            this.txtVNCPassword.Password = !string.IsNullOrEmpty(password) ? password : this.txtVNCPassword.Password;
        }

        #endregion

        #region Signal handlers

        private void OnHostChanged(object sender, EventArgs args)
        {
            // Sends the current host text under the option name "Host" on every change.
            OptionChangeManager.SignalChanges(this, "Host", txtHost.Text);
        }

        #endregion
    }
}
