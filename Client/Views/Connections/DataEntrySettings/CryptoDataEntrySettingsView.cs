/*
 * Edits the private key of a cryptocurrency cold-storage data entry through one PasswordEntry with
 * a reveal button. The constructor loads the stored key into the entry. Save writes it back only
 * if it passes the wallet import format check.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections.DataEntrySettings
{
	[EditorForTypeDescriptor(typeof(DataEntryCryptoColdStorageConnectionTypeDescriptor))]
	public class CryptoDataEntrySettingsView : BaseConnectionSettingsView
	{
		#region Private Property

		private readonly PasswordEntry txtWalletCode;
		private readonly Connection dataEntryConnection;

		#endregion

		#region Constructors

		public CryptoDataEntrySettingsView(Connection dataEntryConnection) : this(dataEntryConnection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.CryptoDataEntrySettingsView"))
		{
		}

		private CryptoDataEntrySettingsView(Connection dataEntryConnection, Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);

			BuilderHelper.Translate(this);

			this.dataEntryConnection = dataEntryConnection;
			new PasswordVisibilityButton(builder.GetObject("butVisibility").Handle);
            // The wrapped reveal button is looked up again and paired with the entry, and
            // TouchConnection hands the entry the same connection whose key is edited.
            this.txtWalletCode = new PasswordEntry(builder.GetRawObject("txtWalletCode"), builder.GetObject("butVisibility") as Button) { TouchConnection = dataEntryConnection };
			this.txtWalletCode.Password = dataEntryConnection.DataEntry.CryptocurrencyStorage.PrivateKey;
		}
		#endregion

		#region Override Method

		public override bool Save()
		{
			// A key that fails IsWIFKey shows an error and returns false, leaving the stored
			// PrivateKey untouched.
			if (!CryptocurrencyManager.IsWIFKey(this.txtWalletCode.Password))
			{
				UIManager.ShowErrorMessage(MsgResources.PrivateKeyMustBeInWalletImportFormat);
				return false;
			}

			dataEntryConnection.DataEntry.CryptocurrencyStorage.PrivateKey = this.txtWalletCode.Password;

			return true;
		}

		#endregion
	}
}
