/*
 * Edits the credit-card fields of a data entry connection in a GTK form built from a builder
 * resource. The constructor binds the builder widgets and wraps the secret fields in PasswordEntry
 * controls with reveal buttons. It then copies the stored values into the form through
 * LoadSettings. Save later copies the form back onto connection.DataEntry, or blanks the card
 * fields when the entry has no credit-card type info.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Daldevel.Utils;
using Newtonsoft.Json.Linq;

namespace Client.Views.Connections.DataEntrySettings
{
	[EditorForTypeDescriptor(typeof(DataEntryCreditCardConnectionTypeDescriptor))]
	public class CreditCardEntrySettingsView : BaseConnectionSettingsView
	{
		#region Private Property

		/// <summary>
		/// Names offered in the card-type drop-down; Save stores the combo's entry text, so a typed
		/// name outside this list is kept as written.
		/// </summary>
		private static readonly string[] CREDIT_CARD_TYPES = new string[] 
		{
			"American Express",
			"Diner's Club",
			"Discover",
			"JCB",
			"MasterCard",
			"Visa",
		}; 

		/// <summary>
		/// Secret fields are PasswordEntry wrappers built in the constructor rather than bound by
		/// the builder, so each can carry a reveal button and the connection.
		/// </summary>
		private readonly PasswordEntry txtCardNumber;
		private readonly PasswordEntry txtValidFromMonth;
		private readonly PasswordEntry txtValidFromYear;
		private readonly PasswordEntry txtExpirationMonth;
		private readonly PasswordEntry txtExpirationYear;
		private readonly PasswordEntry txtCVC;
		private readonly PasswordEntry txtPIN;
		private readonly PasswordEntry txtPassword;
		private readonly PasswordEntry txtVerifiedBy;
		private readonly PasswordEntry txtSecureCode;

		/// <summary>
		/// The same connection is read by LoadSettings, written by Save and handed to the
		/// PasswordEntry controls as TouchConnection.
		/// </summary>
		private readonly Connection connection;

		#endregion

		#region Builder Widgets
		/// <summary>
		/// Fields marked this way are filled by builder.Autoconnect in the constructor and stay
		/// null until that call runs.
		/// </summary>
		[Gtk.Builder.Object]
		private readonly Entry txtCardOwner;
		[Gtk.Builder.Object]
		private readonly ComboBox cbCardType;
		[Gtk.Builder.Object]
		private readonly ListStore cardTypeStore;
		[Gtk.Builder.Object]
		private readonly Label lblValidFrom;
		[Gtk.Builder.Object]
		private readonly Label lblExpiration;
		[Gtk.Builder.Object]
		private readonly Entry txtBank;
		[Gtk.Builder.Object]
		private readonly Entry txtCustomerServicePhone;
		[Gtk.Builder.Object]
		private readonly Entry txtInternationalServicePhone;
		[Gtk.Builder.Object]
		private readonly SizeGroup sgVisibility;
		#endregion

		#region Constructors

		public CreditCardEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.CreditCardEntrySettingsView"))
		{
		}

		private CreditCardEntrySettingsView(Connection connection, Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			// Must run first, because lblValidFrom, cardTypeStore and the other builder fields
			// used below are null until then.
			builder.Autoconnect(this);

			BuilderHelper.Translate(this);
			this.connection = connection;

			// Each reveal button is wrapped here and the wrapper is not kept; the same buttons are
			// looked up again below and handed to the matching PasswordEntry.
			new PasswordVisibilityButton(builder.GetObject("butVisibilityCardNumber").Handle);
			new PasswordVisibilityButton(builder.GetObject("butVisibilityValid").Handle);
			new PasswordVisibilityButton(builder.GetObject("butVisibilityExpiration").Handle);
			new PasswordVisibilityButton(builder.GetObject("butVisibilityValidation").Handle);
			new PasswordVisibilityButton(builder.GetObject("butVisibilityPin").Handle);
			new PasswordVisibilityButton(builder.GetObject("butVisibilityPassword").Handle);
			new PasswordVisibilityButton(builder.GetObject("butVisibilityVerifiedBy").Handle);
			new PasswordVisibilityButton(builder.GetObject("butVisibilitySecureCode").Handle);

			txtCardNumber = new PasswordEntry(builder.GetRawObject("txtCardNumber"), builder.GetObject("butVisibilityCardNumber") as Button) { TouchConnection = connection };
			txtValidFromMonth = new PasswordEntry(builder.GetRawObject("txtValidFromMonth"), builder.GetObject("butVisibilityValid") as Button) { TouchConnection = connection };
			// Year entries get no reveal button or TouchConnection; their visibility is driven by
			// the month entry through the handlers below.
			txtValidFromYear = new PasswordEntry(builder.GetRawObject("txtValidFromYear"));
			txtExpirationMonth = new PasswordEntry(builder.GetRawObject("txtExpirationMonth"), builder.GetObject("butVisibilityExpiration") as Button) { TouchConnection = connection };
			txtExpirationYear = new PasswordEntry(builder.GetRawObject("txtExpirationYear"));
			txtCVC = new PasswordEntry(builder.GetRawObject("txtCVC"), builder.GetObject("butVisibilityValidation") as Button) { TouchConnection = connection };
			txtPIN = new PasswordEntry(builder.GetRawObject("txtPIN"), builder.GetObject("butVisibilityPin") as Button) { TouchConnection = connection };
			txtPassword = new PasswordEntry(builder.GetRawObject("txtPassword"), builder.GetObject("butVisibilityPassword") as Button) { TouchConnection = connection };
			txtVerifiedBy = new PasswordEntry(builder.GetRawObject("txtVerifiedBy"), builder.GetObject("butVisibilityVerifiedBy") as Button) { TouchConnection = connection };
			txtSecureCode = new PasswordEntry(builder.GetRawObject("txtSecureCode"), builder.GetObject("butVisibilitySecureCode") as Button) { TouchConnection = connection };

			// Appends the localized date-format hint in parentheses to both date labels.
			lblValidFrom.Text += $" ({UIResources.lblCreditCardDateFormat})";
			lblExpiration.Text += $" ({UIResources.lblCreditCardDateFormat})";

			// Revealing or hiding a month entry forces its paired year entry to the same
			// visibility, so one button controls both halves of the date.
			txtValidFromMonth.IsVisibilityChanged += o =>
				txtValidFromYear.ForceReveal(txtValidFromMonth.Visibility);

			txtExpirationMonth.IsVisibilityChanged += o =>
				txtExpirationYear.ForceReveal(txtExpirationMonth.Visibility);

			// Stored values are loaded before the Changed handlers are attached, so filling the
			// date entries here does not call OnDateChanged.
			LoadSettings();

			txtValidFromMonth.Changed += OnDateChanged;
			txtValidFromYear.Changed += OnDateChanged;
			txtExpirationMonth.Changed += OnDateChanged;
			txtExpirationYear.Changed += OnDateChanged;
		}
		#endregion

		#region Override Method

		/// <summary>
		/// Clears the unsafe PIN copy and sets the hide-sensitive flag before either branch, and
		/// both branches return true.
		/// </summary>
		public override bool Save()
		{
			connection.DataEntry.UnsafeCreditCardPin = string.Empty;
			connection.DataEntry.CreditCardHideSensitive = true;

			// With no CreditCard entry among the type infos the form is ignored, and the owner,
			// number, security code, expiration month and year, type and PIN are stored as empty
			// strings.
			if (connection.DataEntry.ConnectionTypeInfos.FirstOrDefault(typeInfo => typeInfo.DataEntryConnectionType == DataEntryConnectionType.CreditCard) == null)
			{
				connection.DataEntry.CreditCardOwner = string.Empty;
				connection.DataEntry.CreditCardNumber = string.Empty;
				connection.DataEntry.CreditCardSecurity = string.Empty;
				connection.DataEntry.CreditCardExpirationMonth = string.Empty;
				connection.DataEntry.CreditCardExpirationYear = string.Empty;
				connection.DataEntry.CreditCardType = string.Empty;
				connection.DataEntry.CreditCardPin = string.Empty;

				return true;
			}

			connection.DataEntry.CreditCardOwner = txtCardOwner.Text;
			// The type comes from the combo's entry text, not from a selected row, so free text is
			// saved exactly as typed.
			connection.DataEntry.CreditCardType = cbCardType.Entry.Buffer.Text;
			connection.DataEntry.CreditCardNumber = txtCardNumber.Password;
			connection.DataEntry.CreditCardValidFromMonth = txtValidFromMonth.Password;
			connection.DataEntry.CreditCardValidFromYear = txtValidFromYear.Password;
			connection.DataEntry.CreditCardExpirationMonth = txtExpirationMonth.Password;
			connection.DataEntry.CreditCardExpirationYear = txtExpirationYear.Password;
			connection.DataEntry.CreditCardSecurity = txtCVC.Password;
			connection.DataEntry.CreditCardPin = txtPIN.Password;
			connection.DataEntry.CreditCardPassword = txtPassword.Password;
			connection.DataEntry.CreditCardVerifiedBy = txtVerifiedBy.Password;
			connection.DataEntry.CreditCardSecureCode = txtSecureCode.Password;
			connection.DataEntry.CreditCardIssuingBank = txtBank.Text;
			connection.DataEntry.CreditCardCustomerServicePhone = txtCustomerServicePhone.Text;
			connection.DataEntry.CreditCardInternationalServicePhone = txtInternationalServicePhone.Text;

			return true;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Fills the card-type list, then copies each stored DataEntry value into its widget; it
		/// relies on the PasswordEntry fields, which the constructor creates before calling it.
		/// </summary>
		private void LoadSettings()
		{
			// Rows are appended to the store, not replaced, so each call adds the full list again.
			CreditCardEntrySettingsView.CREDIT_CARD_TYPES.ForEach(value => cardTypeStore.AppendValues(value));

			txtCardOwner.Text = connection.DataEntry.CreditCardOwner;
			// Setting the entry text directly shows a stored type even when it is not one of the
			// listed names.
			cbCardType.Entry.Buffer.Text = connection.DataEntry.CreditCardType;
			txtCardNumber.Password = connection.DataEntry.CreditCardNumber;
			txtValidFromMonth.Password = connection.DataEntry.CreditCardValidFromMonth;
			txtValidFromYear.Password = connection.DataEntry.CreditCardValidFromYear;
			txtExpirationMonth.Password = connection.DataEntry.CreditCardExpirationMonth;
			txtExpirationYear.Password = connection.DataEntry.CreditCardExpirationYear;
			txtCVC.Password = connection.DataEntry.CreditCardSecurity;
			txtPIN.Password = connection.DataEntry.CreditCardPin;
			txtPassword.Password = connection.DataEntry.CreditCardPassword;
			txtVerifiedBy.Password = connection.DataEntry.CreditCardVerifiedBy;
			txtSecureCode.Password = connection.DataEntry.CreditCardSecureCode;
			txtBank.Text = connection.DataEntry.CreditCardIssuingBank;
			txtCustomerServicePhone.Text = connection.DataEntry.CreditCardCustomerServicePhone;
			txtInternationalServicePhone.Text = connection.DataEntry.CreditCardInternationalServicePhone;
		}

		#endregion

		#region Events

		private void OnDateChanged(object sender, EventArgs args)
		{
		}

		#endregion
	}
}
