/*
 * Tests the data-entry editor: its general fields, folder locking and display options, and the
 * credit card, crypto cold storage and door code kinds. Entries are created on a fresh data-source
 * path and reopened by name. The stored entry is read back through Entry, which picks the single
 * data-entry connection, so a group folder saved in the same file does not get in the way. Door
 * code tests need a shown editor, add codes through the add popover, and destroy the editor at the
 * end.
 */
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Xunit;
using static Tests.Client.GtkTestHelper;

namespace Tests.Client
{
    [Collection("Gtk")]
    public class DataEntrySettingsTests
    {
        private const string WIF = "5HueCGU8rMjxEXxiPuD5BDku4MkFqeZyd4dZ1jvhTVqvbTLvyTJ";

        /// <summary>
        /// Filters by ConnectionType because one test also saves a group folder into the same file.
        /// Single still throws if no data entry, or more than one, was saved.
        /// </summary>
        private static Connection Entry => DataSourceManager.GetCurrentDataSource().Connections.Single(entry => entry.ConnectionType == ConnectionType.DataEntry);

        /// <summary>
        /// Returns the text in column 0 of the combo's active row, or null when no row is selected.
        /// </summary>
        private static string Active(Widget root, string comboName)
        {
            var combo = Find<ComboBox>(root, comboName);
            return combo.GetActiveIter(out TreeIter iter) ? (string)combo.Model.GetValue(iter, 0) : null;
        }

        // A view's popover belongs to the editor's window.
        private static Popover Popover(Window editor, string name) => editor.AllChildren.OfType<Popover>().Single(popover => popover.Name == name);

        /// <summary>
        /// Opens the add popover from butAdd, fills in location, code and hidden flag, and clicks
        /// create. The popover is returned so a caller can inspect it when create is refused.
        /// </summary>
        private static Popover AddCode(Window editor, string location, string code, bool hidden)
        {
            Find<Button>(editor, "butAdd").Click();
            var popover = Popover(editor, "popAdd");
            Find<Entry>(popover, "txtLocation").Text = location;
            Find<Entry>(popover, "txtCode").Text = code;
            Find<CheckButton>(popover, "chkIsHidden").Active = hidden;
            Find<Button>(popover, "butCreate").Click();
            return popover;
        }

        [Fact]
        public void GeneralFieldsAreSavedAndLoadedAgain()
        {
            var path = NewDataSourcePath();
            // The Home folder is saved first so that the data entry's folder list can offer it.
            Assert.True(Open(path, "--new", "GroupFolder", "Home").Save());
            var editor = Open(path, "--new", "DataEntryDoorCode");
            Find<Entry>(editor, "txtName").Text = "Office";
            Select(editor, "cbDisplayMonitor", nameof(DisplayMonitor.Secondary));
            Assert.True(editor.Save());

            // The folder is chosen in a second session, on the now existing entry, to show that a
            // folder change is stored too.
            editor = Open(path, "Office");
            Select(editor, "cbFolderList", "Home");
            Assert.True(editor.Save());

            editor = Open(path, "Office");
            Assert.Equal(("Office", "Home", nameof(DisplayMonitor.Secondary)), (Find<Entry>(editor, "txtName").Text, Active(editor, "cbFolderList"), Active(editor, "cbDisplayMonitor")));
            // Neither value was set, so Embedded display and encryption on are what a new entry
            // gets.
            Assert.Equal((ConnectionDisplayMode.Embedded, true), (Entry.DisplayMode, Entry.Encrypt));
        }

        [Fact]
        public void TheNameIsRequiredAndANewEntryInAGroupIsLockedToIt()
        {
            var path = NewDataSourcePath();
            // The fourth argument creates the entry inside the given group, and the folder list is
            // then fixed to that group and disabled.
            var editor = Open(path, "--new", "DataEntryCreditCard", @"Bank\Cards");
            Assert.Equal(@"Bank\Cards", Active(editor, "cbFolderList"));
            Assert.False(Find<ComboBox>(editor, "cbFolderList").Sensitive);
            Assert.Equal(MsgResources.TheDataEntryNameIsRequired, Message(editor.Save));
            // A refused save writes nothing, so the data-source file does not exist yet.
            Assert.False(System.IO.File.Exists(path));

            Find<Entry>(editor, "txtName").Text = "Visa";
            Assert.True(editor.Save());
            Assert.Equal(@"Bank\Cards", Entry.Group);
        }

        [Fact]
        public void ExternalIsOfferedOnlyWhenTheTypeSupportsItAndTurnsTheMonitorOff()
        {
            var path = NewDataSourcePath();
            // Without external support, the display mode combo holds a single choice.
            Assert.Equal(1, Find<ComboBox>(Open(path, "--new", "DataEntryDoorCode"), "cbDisplayMode").Model.IterNChildren());

            // Every later editor shares this descriptor, so the flag is reset in finally even when
            // an assertion fails, which leaves the other tests with the default.
            var descriptor = DataEntryConnectionTypeManager.Find(DataEntryConnectionType.DoorCode, string.Empty);
            descriptor.SupportExternal = true;
            try
            {
                var editor = Open(path, "--new", "DataEntryDoorCode");
                // External display disables the monitor combo, and Embedded enables it again.
                Select(editor, "cbDisplayMode", nameof(ConnectionDisplayMode.External));
                Assert.False(Find<ComboBox>(editor, "cbDisplayMonitor").Sensitive);
                Select(editor, "cbDisplayMode", nameof(ConnectionDisplayMode.Embedded));
                Assert.True(Find<ComboBox>(editor, "cbDisplayMonitor").Sensitive);
            }
            finally
            {
                descriptor.SupportExternal = false;
            }
        }

        [Fact]
        public void CreditCardIsSavedAndLoadedAgainAndClearedWithoutItsTypeInfo()
        {
            var path = NewDataSourcePath();
            var editor = Open(path, "--new", "DataEntryCreditCard");
            var fields = new[] { "txtName", "txtCardNumber", "txtExpirationMonth", "txtExpirationYear", "txtBank" };
            var values = new[] { "Visa", "4111 1111", "12", "29", "Bank" };
            // Zip pairs each field name with the value at the same position, for example
            // txtCardNumber with "4111 1111".
            fields.Zip(values).ToList().ForEach(field => Find<Entry>(editor, field.First).Text = field.Second);
            // The card type combo has its own entry, so a free-text type is kept exactly as typed.
            Find<ComboBox>(editor, "cbCardType").Entry.Text = "My bank card";
            Assert.True(editor.Save());

            editor = Open(path, "Visa");
            Assert.Equal(values, fields.Select(field => Find<Entry>(editor, field).Text));
            Assert.Equal("My bank card", Find<ComboBox>(editor, "cbCardType").Entry.Text);
            var (month, year) = (Find<Entry>(editor, "txtExpirationMonth"), Find<Entry>(editor, "txtExpirationYear"));
            // One button toggles both expiration fields: the first click shows them, and the
            // second masks them again.
            Find<Button>(editor, "butVisibilityExpiration").Click();
            Assert.True(month.Visibility && year.Visibility);
            Find<Button>(editor, "butVisibilityExpiration").Click();
            Assert.False(month.Visibility || year.Visibility);

            // No credit-card type info: the card fields are cleared, the bank is kept.
            Entry.DataEntry.ConnectionTypeInfos.Clear();
            Assert.True(editor.Save());
            Assert.Equal((string.Empty, "Bank"), (Entry.DataEntry.CreditCardNumber, Entry.DataEntry.CreditCardIssuingBank));
        }

        [Fact]
        public void TheCryptoKeyIsSavedOnlyInWalletImportFormat()
        {
            var path = NewDataSourcePath();
            var editor = Open(path, "--new", "DataEntryCryptoColdStorage");
            Find<Entry>(editor, "txtName").Text = "Wallet";
            // With no key typed, the save fails the format check, so an empty key is refused too.
            Assert.Equal(MsgResources.PrivateKeyMustBeInWalletImportFormat, Message(editor.Save));
            Find<Entry>(editor, "txtWalletCode").Text = WIF;
            Assert.True(editor.Save());

            editor = Open(path, "Wallet");
            var key = Find<Entry>(editor, "txtWalletCode");
            Assert.Equal(WIF, key.Text);
            // One character changed: bad checksum.
            key.Text = WIF.Replace('V', 'W');
            // The message from the failed save is ignored. What matters is that the stored key
            // still holds the valid one. Replace swaps every 'V' in the string.
            Message(editor.Save);
            Assert.Equal(WIF, Entry.DataEntry.CryptocurrencyStorage.PrivateKey);
        }

        [Fact]
        public void DoorCodesAreAddedEditedDeletedAndViewedReadOnly()
        {
            var path = NewDataSourcePath();
            // Popovers need a shown editor.
            var editor = Open(path, "--new", "DataEntryDoorCode");
            editor.ShowAll();
            Find<Entry>(editor, "txtName").Text = "Office";
            AddCode(editor, "Front", "1234", false);
            AddCode(editor, "Back", "9999", false);
            // Delete and edit act on the selected code. The saved result shows that "Back" was
            // removed and "Front" was changed, and closing the edit popover applies the new code
            // and hidden flag.
            Find<Button>(editor, "butDelete").Click();
            Find<Button>(editor, "butEdit").Click();
            var popover = Popover(editor, "popEdit");
            Find<Entry>(popover, "txtCodeEdit").Text = "4321";
            Find<CheckButton>(popover, "chkIsHiddenEdit").Active = true;
            Find<Button>(popover, "butClose").Click();
            Assert.True(editor.Save());
            editor.Destroy();

            // Reopened view-only, the editor still offers View. View opens the edit popover with
            // the code shown but the location not editable.
            editor = Open(path, "Office", "--view-only");
            editor.ShowAll();
            var code = Entry.DataEntry.DoorCodes.Single();
            Assert.Equal(("Front", "4321", true), (code.DoorLocation, code.DoorCode, code.IsProtected));
            var view = Find<Button>(editor, "butView");
            Assert.True(view.Visible && view.Sensitive);
            view.Click();
            popover = Popover(editor, "popEdit");
            Assert.Equal(("4321", false), (Find<Entry>(popover, "txtCodeEdit").Text, Find<Entry>(popover, "txtLocationEdit").IsEditable));
            editor.Destroy();
        }

        [Fact]
        public void ADoorCodeNeedsLocationAndCodeAndAHiddenOneIsMasked()
        {
            var editor = Open(NewDataSourcePath(), "--new", "DataEntryDoorCode");
            editor.ShowAll();
            Popover popover = null;
            // An empty code makes create fail with this message. popover is assigned inside the
            // lambda so it can be checked afterwards, and the hidden flag has already masked the
            // code entry.
            Assert.Equal(MsgResources.PleaseEnterTheNameAndValue, Message(() => popover = AddCode(editor, "Front", string.Empty, true)));
            Assert.False(Find<Entry>(popover, "txtCode").Visibility);

            Find<Entry>(popover, "txtCode").Text = "1234";
            Find<Button>(popover, "butCreate").Click();
            var store = Find<TreeView>(editor, "tvCodes").Model;
            store.GetIterFirst(out TreeIter iter);
            // A hidden code is listed in column 1 as a fixed mask of six dots, not one dot per
            // digit: "1234" appears as six dots.
            Assert.Equal("••••••", store.GetValue(iter, 1));
            editor.Destroy();
        }
    }
}
