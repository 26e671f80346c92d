/*
 * Drives the TeamViewer, VNC and Wayk connection editors through their widgets, saves them, and
 * checks both the reopened editor and the stored connection. Each test starts from a fresh
 * data-source path and opens an editor with "--new" and a type name. It fills widgets found by
 * name and calls Save. Reopening the same path without "--new" loads the stored entry back into
 * the editor. A dialog that a button opens is answered by a response set up before that button is
 * clicked, and stored values are read through Saved.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;
using Xunit;
using static Tests.Client.GtkTestHelper;

namespace Tests.Client
{
    /// <summary>
    /// Belongs to the "Gtk" xUnit collection, so these tests run one after another rather than in
    /// parallel with the other editor test classes in that collection.
    /// </summary>
    [Collection("Gtk")]
    public class ConnectionSettingsTests
    {
        /// <summary>
        /// Single throws if the current data source holds no connection or more than one, so each
        /// test saves exactly one entry into a fresh path before reading it.
        /// </summary>
        private static Connection Saved => DataSourceManager.GetCurrentDataSource().Connections.Single();

        /// <summary>
        /// The answer must be set up before the click, because the click is what opens the port
        /// dialog. The callback puts port into sbPort; with the default of 0, only the response
        /// decides the outcome, as in the Accept case below.
        /// </summary>
        private static void ChoosePort(Widget editor, string button, ResponseType response, int port = 0)
        {
            RespondToNextDialog(response, dialog => Find<SpinButton>(dialog, "sbPort").Value = port);
            Find<Button>(editor, button).Click();
        }

        [Fact]
        public void TeamViewerIsSavedAndLoadedAgainWithThePasswordStrengthShown()
        {
            var path = NewDataSourcePath();
            var editor = Open(path, "--new", "TeamViewer");
            Find<Entry>(editor, "txtId").Text = "123 456 789";
            var strength = Find<Entry>(editor, "txtPasswordStrength");
            Find<Entry>(editor, "txtPassword").Text = "abc";
            // The strength entry follows every password change. "abc" rates as very weak, while
            // the mixed-case password with digits and symbols rates as strong and fills a larger
            // share of the progress bar.
            Assert.StartsWith("Very weak", strength.Text);
            var weak = strength.ProgressFraction;
            Find<Entry>(editor, "txtPassword").Text = "Abc-123-Xyz!";
            Assert.StartsWith("Strong", strength.Text);
            Assert.True(strength.ProgressFraction > weak);
            Select(editor, "cbConnectionType", nameof(TeamViewerConnectionType.FileTransfer));
            Find<SpinButton>(editor, "sbWaitTime").Value = 30;
            Assert.True(editor.Save());

            // Opened without "--new", the editor loads the stored entry, so the id and password
            // shown come from the saved file rather than the earlier editor.
            editor = Open(path, "TeamViewer");
            Assert.Equal(("123 456 789", "Abc-123-Xyz!"), (Find<Entry>(editor, "txtId").Text, Find<Entry>(editor, "txtPassword").Text));
            Assert.Equal((TeamViewerConnectionType.FileTransfer, 30), (Saved.TeamViewer.ConnectionType, Saved.TeamViewer.WaitTime));
        }

        [Fact]
        public void APromptedTeamViewerPasswordIsStoredEmpty()
        {
            var editor = Open(NewDataSourcePath(), "--new", "TeamViewer");
            Find<Entry>(editor, "txtPassword").Text = "secret";
            // Turning on always-ask disables the password entry, and save then stores an empty
            // password even though one was typed.
            Find<CheckButton>(editor, "chkAlwaysAskPassword").Active = true;
            Assert.False(Find<Entry>(editor, "txtPassword").Sensitive);
            Assert.True(editor.Save());
            Assert.Equal((true, string.Empty), (Saved.TeamViewer.PromptForPassword, Saved.TeamViewer.Password));
        }

        [Fact]
        public void VncIsSavedAndLoadedAgain()
        {
            var path = NewDataSourcePath();
            var editor = Open(path, "--new", "VNC");
            // Answers the host browser with the first listed row; the test expects that row to
            // fill in "localhost".
            RespondToNextDialog(ResponseType.Ok, dialog => Find<TreeView>(dialog, "lstItems").Selection.SelectPath(new TreePath("0")));
            Find<Button>(editor, "btnBrowseHost").Click();
            Assert.Equal("localhost", Find<Entry>(editor, "txtHost").Text);
            // Apply with 5901 sets a non-default port, which the reopened editor shows as the
            // button label "5901" and the model stores as the number 5901.
            ChoosePort(editor, "btnPort", ResponseType.Apply, 5901);
            // The generator dialog is accepted with its own settings, which yield a 16-character
            // password.
            RespondToNextDialog(ResponseType.Ok);
            Find<Button>(editor, "btnVNCPasswordGenerator").Click();
            var vncPassword = Find<Entry>(editor, "txtVNCPassword").Text;
            Assert.Equal(16, vncPassword.Length);
            Find<Entry>(editor, "txtUsername").Text = "admin";
            Find<Entry>(editor, "txtPassword").Text = "pw";
            Find<CheckButton>(editor, "chkViewOnly").Active = true;
            Select(editor, "cbPreferredEncoding", nameof(VNCEncoding.Zrle));
            Select(editor, "cbAlt", nameof(VNCKeySymbol.AltRight));
            Find<SpinButton>(editor, "sbJPEGCompressionLevel").Value = 8;
            Assert.True(editor.Save());

            editor = Open(path, "VNC");
            Assert.Equal(("5901", vncPassword, "pw"), (Find<Button>(editor, "btnPort").Label, Find<Entry>(editor, "txtVNCPassword").Text, Find<Entry>(editor, "txtPassword").Text));
            var vnc = Saved.VNC;
            // CtrlKeySymbol is never touched, so ControlLeft is the value a new VNC entry starts
            // with.
            Assert.Equal(("localhost", 5901, "admin", true, VNCEncoding.Zrle, VNCKeySymbol.AltRight, VNCKeySymbol.ControlLeft, 8),
                (vnc.Host, vnc.Port, vnc.MsUser, vnc.ViewOnly, vnc.PreferredEncoding, vnc.AltKeySymbol, vnc.CtrlKeySymbol, vnc.JPEGCompressionLevel));
        }

        [Fact]
        public void VncCredentialsDisabledByTheCredentialSourceAreStoredEmpty()
        {
            var editor = Open(NewDataSourcePath(), "--new", "VNC");
            Find<Entry>(editor, "txtUsername").Text = "admin";
            Find<Entry>(editor, "txtVNCPassword").Text = "pw";
            // Choosing the vault as credential source disables the username, and save stores an
            // empty username and password even though both were typed.
            Select(editor, "cbCredentialSource", nameof(CredentialSourceMode.ConnectionCredentialVault));
            Assert.False(Find<Entry>(editor, "txtUsername").Sensitive);
            Assert.True(editor.Save());
            Assert.Equal((string.Empty, string.Empty), (Saved.VNC.MsUser, Saved.VNC.Password));
        }

        [Fact]
        public void ThePortLabelFollowsTheDefault()
        {
            var editor = Open(NewDataSourcePath(), "--new", "VNC");
            var port = Find<Button>(editor, "btnPort");
            // A new VNC entry shows "Default" on the port button until a port is chosen.
            Assert.Equal("Default", port.Label);
            // The generator picks a port other than the default, so the label changes to a number.
            Find<Button>(editor, "btnPortGenerator").Click();
            Assert.NotEqual("Default", port.Label);
            // Accept resets the port to the default. Cancel leaves it unchanged even with 6000 in
            // the spin button. Apply with 5900 still reads "Default" because that is the default
            // port. An emptied spin button on Apply also keeps the default, so 5900 is what gets
            // saved.
            ChoosePort(editor, "btnPort", ResponseType.Accept);
            Assert.Equal("Default", port.Label);
            ChoosePort(editor, "btnPort", ResponseType.Cancel, 6000);
            Assert.Equal("Default", port.Label);
            ChoosePort(editor, "btnPort", ResponseType.Apply, 5900);
            Assert.Equal("Default", port.Label);
            RespondToNextDialog(ResponseType.Apply, dialog => Find<SpinButton>(dialog, "sbPort").Text = string.Empty);
            port.Click();
            Assert.Equal("Default", port.Label);
            Assert.True(editor.Save());
            Assert.Equal(5900, Saved.VNC.Port);
        }

        [Fact]
        public void WaykIsSavedAndLoadedAgain()
        {
            var path = NewDataSourcePath();
            var editor = Open(path, "--new", "Wayk");
            // The Wayk editor names its port button butPort rather than btnPort, which is why
            // ChoosePort takes the button name.
            Assert.Equal("Default", Find<Button>(editor, "butPort").Label);
            Find<Entry>(editor, "txtHost").Text = "wayk.local";
            ChoosePort(editor, "butPort", ResponseType.Apply, 4489);
            Select(editor, "cbWaykDenSource", nameof(WaykDenSource.DenTls));
            Select(editor, "cbAuthType", nameof(WaykAuthType.Ntlm));
            Select(editor, "cbQualityMode", nameof(WaykQualityMode.High));
            Find<Entry>(editor, "txtUsername").Text = "admin";
            Find<Entry>(editor, "txtPassword").Text = "pw";
            Assert.True(editor.Save());

            editor = Open(path, "Wayk");
            Assert.Equal(("wayk.local", "4489", "admin", "pw"), (Find<Entry>(editor, "txtHost").Text, Find<Button>(editor, "butPort").Label, Find<Entry>(editor, "txtUsername").Text, Find<Entry>(editor, "txtPassword").Text));
            var wayk = Saved.Wayk;
            Assert.Equal((4489, WaykDenSource.DenTls, WaykAuthType.Ntlm, WaykQualityMode.High), (wayk.Port, wayk.WaykDenSource, wayk.PreferredAuthType, wayk.QualityMode));
        }

        [Fact]
        public void WaykNeedsEachComboSetsTheRelayAndEnablesCredentialsByAuthType()
        {
            var editor = Open(NewDataSourcePath(), "--new", "Wayk");
            // Active -1 leaves a combo with no row selected, which makes Save fail. The earlier
            // selection is restored before the next combo, so only one combo is ever missing at a
            // time.
            foreach (var combo in new[] { "cbWaykDenSource", "cbAuthType", "cbQualityMode" })
            {
                var active = Find<ComboBox>(editor, combo).Active;
                Find<ComboBox>(editor, combo).Active = -1;
                Assert.False(editor.Save(), combo);
                Find<ComboBox>(editor, combo).Active = active;
            }

            // DenWs and DenTls both turn the relay on, and Direct turns it off. Each case is saved
            // and read back from the stored model.
            foreach (var (source, relay) in new[] { (WaykDenSource.DenWs, true), (WaykDenSource.Direct, false), (WaykDenSource.DenTls, true) })
            {
                Select(editor, "cbWaykDenSource", source.ToString());
                Assert.True(editor.Save());
                Assert.Equal(relay, Saved.Wayk.UseWaykDen);
            }

            var (user, password) = (Find<Entry>(editor, "txtUsername"), Find<Entry>(editor, "txtPassword"));
            // Ntlm enables both username and password, Password enables only the password, and
            // GUID enables neither.
            foreach (var (type, userOn, passwordOn) in new[] { (WaykAuthType.Ntlm, true, true), (WaykAuthType.Password, false, true), (WaykAuthType.GUID, false, false) })
            {
                Select(editor, "cbAuthType", type.ToString());
                Assert.Equal((userOn, passwordOn), (user.Sensitive, password.Sensitive));
            }
        }
    }
}
