using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Connections.ConnectionSettings
{
    partial class WaykConnectionSettingsView
    {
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
    }
}
