/*
 * Tests the credential editors for an AuthAnvil password server and an Azure Key Vault: what is
 * saved and reloaded, which validation message appears first when fields are missing, and which
 * fields are disabled and emptied on save. AuthAnvil tests point the editor at a local XML stub
 * kept beside the test sources. They reach it either through the entry's own fields, filled by
 * FillOwnAccount, or through the user settings when account settings are on. Validation failures
 * are captured with Message, and stored values come from Saved, which needs exactly one saved
 * connection.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Xunit;
using static Tests.Client.GtkTestHelper;

namespace Tests.Client
{
    [Collection("Gtk")]
    public class CredentialSettingsTests
    {
        /// <summary>
        /// Type names passed to Open both when creating an entry with "--new" and when reopening
        /// it.
        /// </summary>
        private const string AuthAnvil = "AuthAnvilPasswordServerCredentialResolver", Azure = "AzureKeyVaultCredentialResolver";

        /// <summary>
        /// CallerFilePath fills file with this source file's path at compile time. The stub is
        /// therefore found relative to tests/Client, two levels up and then
        /// stubs/AuthAnvil/passwordserver.xml, whatever the working directory is at run time.
        /// </summary>
        private static string SampleServer([CallerFilePath] string file = null) => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "../../stubs/AuthAnvil/passwordserver.xml"));

        /// <summary>
        /// Single throws unless exactly one connection has been saved into the current data source.
        /// </summary>
        private static CredentialsConnection Saved() => DataSourceManager.GetCurrentDataSource().Connections.Single().Credentials;

        private static void FillOwnAccount(Widget editor)
        {
            // Clearing chkUseAccountSettings is what makes these own fields count. The URL uses
            // the file scheme, so the server list is read from the stub file.
            Find<Entry>(editor, "txtServiceUrl").Text = "file://" + SampleServer();
            Find<Entry>(editor, "txtCertificate").Text = "/tmp/client.pfx";
            Find<CheckButton>(editor, "chkUseAccountSettings").Active = false;
            Find<Entry>(editor, "txtEmail").Text = "alice@example.com";
            Find<Entry>(editor, "txtPasscode").Text = "alice-pass";
        }

        [Fact]
        public void AuthAnvilCredentialIsPickedFromTheServerSavedAndLoadedAgain()
        {
            var path = NewDataSourcePath();
            var editor = Open(path, "--new", AuthAnvil);
            FillOwnAccount(editor);
            string[] listed = null;
            // The callback records the first two listed names. It leaves the selection on the
            // second row, because IterNext has already moved iter there, so OK stores that
            // credential.
            RespondToNextDialog(ResponseType.Ok, dialog =>
            {
                var list = Find<TreeView>(dialog, "lstItems");
                list.Model.GetIterFirst(out TreeIter iter);
                listed = new[] { (string)list.Model.GetValue(iter, 0), list.Model.IterNext(ref iter) ? (string)list.Model.GetValue(iter, 0) : null };
                list.Selection.SelectIter(iter);
            });
            Find<Button>(editor, "btnCredentialBrowse").Click();
            Assert.Equal(new[] { "Web server admin", "Database backup" }, listed);
            Assert.True(editor.Save());

            editor = Open(path, AuthAnvil);
            Assert.Equal(("Database backup", "alice@example.com", false), (Find<Entry>(editor, "txtCredential").Text, Find<Entry>(editor, "txtEmail").Text, Find<CheckButton>(editor, "chkUseAccountSettings").Active));
            // The stored identifier is the one the stub gives the picked credential, not its
            // displayed name.
            Assert.Equal("8d4e2a90-5c37-4f1b-a2e6-91c0b3d7e402", Saved().AuthAnvilPasswordServerPasswordGuid);

            // With the account settings, the server and the account are the user's own.
            editor = Open(NewDataSourcePath(), "--new", AuthAnvil);
            Find<Entry>(editor, "txtCertificate").Text = "/tmp/client.pfx";
            var browse = Find<Button>(editor, "btnCredentialBrowse");
            Assert.Equal(MsgResources.TheServerUrlIsRequired, Message(browse.Click));
            // Account settings are on for a new entry, so with no server URL in the user settings,
            // browsing stops with the URL message. Filling the user settings with organization 2
            // and another account then selects a view of the stub that lists a different
            // credential.
            var settings = DataSourceService.UserSettings;
            (settings.AuthAnvilPasswordServerWebUrl, settings.AuthAnvilPasswordServerOrganizationID, settings.AuthAnvilPasswordServerUsername, settings.AuthAnvilPasswordServerPassword) = (SampleServer(), 2, "bob@example.com", "bob-pass");
            RespondToNextDialog(ResponseType.Cancel, dialog =>
            {
                var list = Find<TreeView>(dialog, "lstItems");
                // The second slot becomes "more" only if a second row exists, so a null there
                // proves the list has exactly one row.
                listed = new[] { list.Model.GetIterFirst(out TreeIter iter) ? (string)list.Model.GetValue(iter, 0) : null, list.Model.IterNext(ref iter) ? "more" : null };
            });
            browse.Click();
            Assert.Equal(new[] { "Branch router", null }, listed);
            // A wrong passcode in the user settings makes browse show the stub's rejection message
            // instead of the list.
            settings.AuthAnvilPasswordServerPassword = "wrong";
            Assert.Equal("The organization, user or passcode is not valid.", Message(browse.Click));
        }

        [Fact]
        public void AuthAnvilChecksStopAtTheFirstMissingValue()
        {
            var editor = Open(NewDataSourcePath(), "--new", AuthAnvil);
            // Checks run in a fixed order and stop at the first gap. The order is: certificate;
            // server URL once own settings are used; passcode; private vault key in
            // ManageCredentials mode; and finally a credential that was picked from the list
            // rather than typed.
            Assert.Equal(MsgResources.TheCertificateFilePathIsRequired, Message(editor.Save));
            Find<CheckButton>(editor, "chkUseAccountSettings").Active = false;
            Assert.Equal(MsgResources.TheServerUrlIsRequired, Message(editor.Save));
            FillOwnAccount(editor);
            Find<Entry>(editor, "txtPasscode").Text = string.Empty;
            Assert.Equal(MsgResources.ThePasswordIsRequired, Message(editor.Save));
            Find<Entry>(editor, "txtPasscode").Text = "alice-pass";
            Select(editor, "cbCredentialsListMode", nameof(AuthAnvilPasswordServerListMode.ManageCredentials));
            // ManageCredentials enables the vault key field and makes it required.
            Assert.True(Find<Entry>(editor, "txtPrivateVaultKey").Sensitive);
            Assert.Equal(MsgResources.PrivateVaultKeyIsRequired, Message(editor.Save));
            Find<Entry>(editor, "txtPrivateVaultKey").Text = "vault-key";
            Find<Entry>(editor, "txtCredential").Text = "Typed, not picked";
            Assert.Equal(MsgResources.CredentialIsRequired, Message(editor.Save));
            // Prompting with a list removes the need for a picked credential, and the typed name
            // is not stored, leaving null.
            Find<CheckButton>(editor, "chkPromptWithList").Active = true;
            Assert.True(editor.Save());
            Assert.Equal(("vault-key", null), (Saved().AuthAnvilPasswordServerPrivateVaultKey, Saved().AuthAnvilPasswordServerCredentialName));
        }

        [Fact]
        public void AuthAnvilKeepsTheVaultKeyOnlyOutsideAccessCredentialsAndAccountSettingsResetTheOwnFields()
        {
            var path = NewDataSourcePath();
            var editor = Open(path, "--new", AuthAnvil);
            FillOwnAccount(editor);
            Find<SpinButton>(editor, "spinOrganizationId").Value = 2;
            Find<Entry>(editor, "txtPrivateVaultKey").Text = "vault-key";
            // Prompting with a list disables the vault key. Save then stores the key empty, keeps
            // organization 2, and stores no credential identifier.
            Find<CheckButton>(editor, "chkPromptWithList").Active = true;
            Assert.False(Find<Entry>(editor, "txtPrivateVaultKey").Sensitive);
            Assert.True(editor.Save());
            Assert.Equal((2, string.Empty, true, null), (Saved().AuthAnvilPasswordServerOrganizationID, Saved().AuthAnvilPasswordServerPrivateVaultKey, Saved().PromptForCredential, Saved().AuthAnvilPasswordServerPasswordGuid));

            editor = Open(path, AuthAnvil);
            // Switching to account settings disables the own fields and resets them on save:
            // organization back to 1, and username and passcode to empty strings.
            Find<CheckButton>(editor, "chkUseAccountSettings").Active = true;
            Assert.False(Find<Entry>(editor, "txtEmail").Sensitive);
            Assert.True(editor.Save());
            Assert.Equal((1, string.Empty, string.Empty, true), (Saved().AuthAnvilPasswordServerOrganizationID, Saved().AuthAnvilPasswordServerUsername, Saved().AuthAnvilPasswordServerPassword, Saved().UseMyAccountSettings));
        }

        [Fact]
        public void AzureKeyVaultOwnClientIsSavedAndLoadedAgain()
        {
            var path = NewDataSourcePath();
            var editor = Open(path, "--new", Azure);
            // With account settings off, the vault URL, client id and client secret belong to the
            // entry itself, and all of them come back on reopen.
            Find<Entry>(editor, "txtVaultUrl").Text = "https://vault.example/";
            Find<Entry>(editor, "txtClientId").Text = "app-id";
            Find<Entry>(editor, "txtClientSecret").Text = "app-secret";
            Find<Entry>(editor, "txtUsername").Text = "admin";
            Find<Entry>(editor, "txtSecret").Text = "db-password";
            Assert.True(editor.Save());

            editor = Open(path, Azure);
            Assert.Equal(("https://vault.example/", "app-id", "app-secret", "admin", "db-password"), (Find<Entry>(editor, "txtVaultUrl").Text, Find<Entry>(editor, "txtClientId").Text, Find<Entry>(editor, "txtClientSecret").Text, Find<Entry>(editor, "txtUsername").Text, Find<Entry>(editor, "txtSecret").Text));
        }

        [Fact]
        public void AzureKeyVaultChecksTheClientAndSecretAndClearsWhatIsUnusedOnSave()
        {
            var editor = Open(NewDataSourcePath(), "--new", Azure);
            // Checks run in order: client id, then client secret, then secret name. A name made
            // only of spaces counts as missing.
            Assert.Equal(MsgResources.TheClientIdIsRequired, Message(editor.Save));
            Find<Entry>(editor, "txtClientId").Text = "app-id";
            Assert.Equal(MsgResources.TheClientSecretIsRequired, Message(editor.Save));
            Find<Entry>(editor, "txtClientSecret").Text = "app-secret";
            Find<Entry>(editor, "txtSecret").Text = "  ";
            Assert.Equal(MsgResources.TheSecretIsRequired, Message(editor.Save));

            // Prompting with a list and using account settings leave the own client and the secret
            // name unused. They are disabled and saved as empty strings, with both flags stored as
            // true.
            Find<CheckButton>(editor, "chkPromptList").Active = true;
            Find<CheckButton>(editor, "chkUseAccountSettings").Active = true;
            Assert.False(Find<Entry>(editor, "txtClientId").Sensitive);
            Assert.True(editor.Save());
            Assert.Equal((string.Empty, string.Empty, string.Empty, true, true), (Saved().AzureKeyVaultClientID, Saved().AzureKeyVaultClientSecret, Saved().AzureKeyVaultSecretName, Saved().AzureKeyVaultUseMyAccountSettings, Saved().AzureKeyVaultAlwaysPromptWithList));
        }

        [Fact]
        public void AzureKeyVaultBrowseAsksForMissingAccountSettingsAndTheVaultAtItsUrl()
        {
            var path = NewDataSourcePath();
            var editor = Open(path, "--new", Azure);
            Find<CheckButton>(editor, "chkUseAccountSettings").Active = true;
            string message = null;
            // The first dialog asks for the missing account client id and secret. Its callback
            // sets up the answer to the next message dialog, which opens only after this one is
            // accepted, and keeps that dialog's text.
            RespondToNextDialog(ResponseType.Ok, dialog =>
            {
                Find<Entry>(dialog, "txtClientId").Text = "account-id";
                Find<Entry>(dialog, "txtClientSecret").Text = "account-secret";
                RespondToNextDialog(ResponseType.Ok, next => message = ((MessageDialog)next).Text);
            });
            Find<Button>(editor, "btnBrowseSecret").Click();
            // With no vault URL, browse stops with this message after taking the account values
            // from the dialog.
            Assert.Equal(MsgResources.TheUrlIsRequired, message);

            // With the URL pointing at port 1 on this machine, browse fails with a message that
            // names the address.
            Find<Entry>(editor, "txtVaultUrl").Text = "https://localhost:1/";
            Assert.Contains("localhost:1", Message(() => Find<Button>(editor, "btnBrowseSecret").Click()));

            Find<CheckButton>(editor, "chkPromptList").Active = true;
            Assert.True(editor.Save());
            // Loading the file again shows that the client id and secret typed into the dialog
            // were written to the data source's user settings.
            var settings = DataSourceManager.Load(path).UserSettings;
            Assert.Equal(("account-id", "account-secret"), (settings.AzureKeyVaultClientID, settings.AzureKeyVaultClientSecret));
        }
    }
}
