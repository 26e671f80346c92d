using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AuthAnvil.PasswordServer;
using Azure.Identity;
using Azure.Security.KeyVault.Secrets;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// Dialogs of the program's services that the views call.
    /// </summary>
    public static class UIService
    {
        public static int GeneratePort(int[] exclude)
        {
            return UIManager.GeneratePort(exclude);
        }

        /// <summary>
        /// Lets the user pick one of the machine's known host names (from /etc/hosts); null when
        /// none is picked.
        /// </summary>
        public static string SelectHost()
        {
            var hosts = File.ReadLines("/etc/hosts").SelectMany(line => line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Skip(1)).Distinct().ToArray();
            var index = ShowSelectList(hosts);
            return index >= 0 ? hosts[index] : null;
        }

        /// <summary>
        /// Shows the error over the current modal window; every message here is modal, whatever
        /// the flag.
        /// </summary>
        public static void ShowErrorMessage(string message, bool modal)
        {
            UIManager.ShowErrorMessage(message);
        }

        /// <summary>
        /// Asks the password server for the credentials that the settings may list and lets the
        /// user pick one; the settings' own pick comes back when none is picked or the server
        /// refuses.
        /// </summary>
        public static CredentialEntry ShowSelectAuthAnvilEntry(CredentialsConnection credentials)
        {
            var entry = new CredentialEntry();
            entry.CredentialDynamicParameter.Value = credentials.AuthAnvilPasswordServerPasswordGuid;
            entry.CredentialDynamicParameter.Description = credentials.AuthAnvilPasswordServerCredentialName ?? string.Empty;

            // With the account settings, the server and the account are the user's own.
            var settings = DataSourceService.UserSettings;
            var (url, organizationId, user, passcode) = credentials.UseMyAccountSettings
                ? (settings.AuthAnvilPasswordServerWebUrl, settings.AuthAnvilPasswordServerOrganizationID, settings.AuthAnvilPasswordServerUsername, settings.AuthAnvilPasswordServerPassword)
                : (credentials.AuthAnvilPasswordServerWebUrl, credentials.AuthAnvilPasswordServerOrganizationID, credentials.AuthAnvilPasswordServerUsername, credentials.AuthAnvilPasswordServerPassword);
            if (string.IsNullOrEmpty(url))
            {
                UIManager.ShowErrorMessage(MsgResources.TheServerUrlIsRequired);
                return entry;
            }

            try
            {
                var found = new PasswordServerClient(url).GetCredentials(organizationId, user, passcode, credentials.AuthAnvilPasswordServerListMode.ToString());
                var index = ShowSelectList(found.Select(credential => credential.Name));
                if (index >= 0)
                {
                    entry.CredentialDynamicParameter.Value = found[index].Id;
                    entry.CredentialDynamicParameter.Description = found[index].Name;
                }
            }
            catch (Exception exception)
            {
                UIManager.ShowErrorMessage(exception.Message);
            }

            return entry;
        }

        /// <summary>
        /// Edits the key vault client of the user's account settings; false when cancelled.
        /// </summary>
        public static bool ShowAzureKeyVaultMyAccountSettings()
        {
            var settings = DataSourceService.UserSettings;
            var dialog = new Dialog(string.Empty, UIManager.GetCurrentModalWindow(), DialogFlags.Modal, UIResources.lblCancel, ResponseType.Cancel, "OK", ResponseType.Ok);
            var clientId = new Entry(settings.AzureKeyVaultClientID) { Name = "txtClientId" };
            var clientSecret = new Entry(settings.AzureKeyVaultClientSecret) { Name = "txtClientSecret", Visibility = false };
            dialog.ContentArea.PackStart(new Label("Client ID") { Xalign = 0 }, false, false, 3);
            dialog.ContentArea.PackStart(clientId, false, false, 3);
            dialog.ContentArea.PackStart(new Label("Client secret") { Xalign = 0 }, false, false, 3);
            dialog.ContentArea.PackStart(clientSecret, false, false, 3);
            dialog.ShowAll();

            var saved = dialog.Run() == (int)ResponseType.Ok;
            if (saved)
            {
                settings.AzureKeyVaultClientID = clientId.Text;
                settings.AzureKeyVaultClientSecret = clientSecret.Text;
            }

            dialog.Dispose();
            return saved;
        }

        /// <summary>
        /// Lists the secrets of the vault at the URL, signed in as the client, and lets the user
        /// pick one.
        /// </summary>
        public static AzureKeyVaultSelectionResult ShowSelectAzureKeyVaultEntry(string url, string clientId, string clientSecret)
        {
            // The vault's authentication challenge names the tenant, which the credential may use.
            var credential = new ClientSecretCredential("organizations", clientId, clientSecret, new ClientSecretCredentialOptions { AdditionallyAllowedTenants = { "*" } });
            var result = new AzureKeyVaultSelectionResult { Canceled = true };
            try
            {
                var names = new SecretClient(new Uri(url), credential).GetPropertiesOfSecrets().Select(secret => secret.Name).ToArray();
                var index = ShowSelectList(names);
                if (index >= 0)
                {
                    result = new AzureKeyVaultSelectionResult { SelectedItem = new AzureKeyVaultSecretItem { Id = names[index] } };
                }
            }
            catch (Exception exception)
            {
                UIManager.ShowErrorMessage(exception.Message);
            }

            return result;
        }

        /// <summary>
        /// Lets the user pick one of the names; its index, or -1 when none was picked.
        /// </summary>
        private static int ShowSelectList(IEnumerable<string> names)
        {
            var dialog = new Dialog(string.Empty, UIManager.GetCurrentModalWindow(), DialogFlags.Modal, UIResources.lblCancel, ResponseType.Cancel, "OK", ResponseType.Ok);
            dialog.SetDefaultSize(320, 240);
            var store = new ListStore(typeof(string));
            names.ForEach(name => store.AppendValues(name));
            var list = new TreeView(store) { Name = "lstItems", HeadersVisible = false };
            list.AppendColumn(string.Empty, new CellRendererText(), "text", 0);
            var scrolled = new ScrolledWindow();
            scrolled.Add(list);
            dialog.ContentArea.PackStart(scrolled, true, true, 6);
            dialog.ShowAll();

            var index = dialog.Run() == (int)ResponseType.Ok && list.Selection.GetSelected(out TreeIter iter) ? store.GetPath(iter).Indices[0] : -1;
            dialog.Dispose();
            return index;
        }
    }
}
