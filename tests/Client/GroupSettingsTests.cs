/*
 * Tests the group editors: a folder's credentials, a domain group's domain, a database group's
 * connection details, and how Ok, Cancel and view-only behave. A folder created with a path such
 * as Servers\Linux is reopened by its last segment, Linux, while the stored group keeps the full
 * path.
 */
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Xunit;
using static Tests.Client.GtkTestHelper;

namespace Tests.Client
{
    [Collection("Gtk")]
    public class GroupSettingsTests
    {
        [Fact]
        public void FolderGroupCredentialsAreSavedAndLoadedAgain()
        {
            var path = NewDataSourcePath();
            var editor = Open(path, "--new", "GroupFolder", @"Servers\Linux");
            Select(editor, "cbCredentialSource", nameof(CredentialSourceMode.ConnectionCredentialVault));
            Find<Entry>(editor, "txtDomain").Text = "corp";
            Find<Entry>(editor, "txtUsername").Text = "admin";
            var password = Find<Entry>(editor, "txtPassword");
            // Accepting the generator dialog gives a 16-character password. Cancelling it leaves
            // the field holding the earlier 16 characters, so both checks see length 16.
            RespondToNextDialog(ResponseType.Ok);
            Find<Button>(editor, "butPasswordGenerator").Click();
            Assert.Equal(16, password.Text.Length);
            RespondToNextDialog(ResponseType.Cancel);
            Find<Button>(editor, "butPasswordGenerator").Click();
            Assert.Equal(16, password.Text.Length);
            // The password starts masked, and the visibility button shows it.
            Assert.False(password.Visibility);
            Find<Button>(editor, "butPasswordVisibility").Click();
            Assert.True(password.Visibility);
            password.Text = "s3cret";
            Assert.True(editor.Save());

            editor = Open(path, "Linux");
            Assert.Equal("s3cret", Find<Entry>(editor, "txtPassword").Text);
            // A view-only editor disables the credential source combo.
            Assert.False(Find<ComboBox>(Open(path, "Linux", "--view-only"), "cbCredentialSource").Sensitive);
            var connection = DataSourceManager.GetCurrentDataSource().Connections.Single();
            Assert.Equal((@"Servers\Linux", "corp", "admin"), (connection.Group, connection.HostDomain, connection.HostUserName));
        }

        [Fact]
        public void AnotherCredentialSourceDisablesTheFolderCredentialsAndEmptiesThemOnSave()
        {
            var editor = Open(NewDataSourcePath(), "--new", "GroupFolder");
            Select(editor, "cbCredentialSource", nameof(CredentialSourceMode.ConnectionCredentialVault));
            Find<Entry>(editor, "txtUsername").Text = "admin";
            Assert.True(Find<Entry>(editor, "txtUsername").Sensitive);

            // Switching the source to None disables the folder credentials. Save then stores an
            // empty username and the source's name as CredentialConnectionID.
            Select(editor, "cbCredentialSource", nameof(CredentialSourceMode.None));
            Assert.False(Find<Entry>(editor, "txtUsername").Sensitive);
            Assert.True(editor.Save());

            var connection = DataSourceManager.GetCurrentDataSource().Connections.Single();
            Assert.Equal((string.Empty, nameof(CredentialSourceMode.None)), (connection.HostUserName, connection.CredentialConnectionID));
        }

        [Fact]
        public void DomainGroupDomainIsSavedAndLoadedAgain()
        {
            var path = NewDataSourcePath();
            var editor = Open(path, "--new", "GroupDomain", "Corp");
            Find<Entry>(editor, "txtDomain").Text = "corp.example";
            Assert.True(editor.Save());

            Assert.Equal("corp.example", Find<Entry>(Open(path, "Corp"), "txtDomain").Text);
        }

        [Fact]
        public void DatabaseGroupIsSavedAndAComboWithoutSelectionKeepsTheStoredValue()
        {
            var path = NewDataSourcePath();
            var editor = Open(path, "--new", "GroupDatabase", "Db");
            Select(editor, "cbDataSource", nameof(ConnectionStringDataSourceType.PostgreSql));
            Select(editor, "cbDataProvider", nameof(ConnectionStringDataProviderType.Odbc));
            Find<Entry>(editor, "txtConnectionString").Text = "Host=db";
            Assert.True(editor.Save());

            editor = Open(path, "Db");
            // With no row selected at save time, the stored PostgreSql value is kept instead of
            // being overwritten.
            Find<ComboBox>(editor, "cbDataSource").Active = -1;
            Assert.True(editor.Save());

            var details = DataSourceManager.GetCurrentDataSource().Connections.Single().GroupDetails;
            Assert.Equal((ConnectionStringDataSourceType.PostgreSql, ConnectionStringDataProviderType.Odbc, "Host=db"), (details.DataSourceType, details.DataProviderType, details.ConnectionString));
        }

        [Fact]
        public void OkWritesTheFileCancelWritesNothingAndViewOnlyIsReadOnly()
        {
            var path = NewDataSourcePath();
            // Cancel in RunEditor writes no file, while Ok on the next editor writes it.
            RespondToNextDialog(ResponseType.Cancel);
            Open(path, "--new", "GroupDomain", "Corp").RunEditor();
            Assert.False(File.Exists(path));

            var editor = Open(path, "--new", "GroupDomain", "Corp");
            Find<Entry>(editor, "txtDomain").Text = "corp.example";
            RespondToNextDialog(ResponseType.Ok);
            editor.RunEditor();
            Assert.True(File.Exists(path));

            // View-only makes the fields read-only and puts the editor's single view into view
            // mode.
            editor = Open(path, "Corp", "--view-only");
            Assert.False(Find<Entry>(editor, "txtDomain").IsEditable);
            Assert.True(editor.Views.Single().IsViewMode);
        }
    }
}
