/*
 * Holds a data entry's credit-card, cryptocurrency cold-storage and door-code settings as plain
 * properties. Strings start empty, door codes start as an empty array and the storage starts as a
 * fresh object, so a new entry reads without null checks until something assigns null.
 */
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The settings of the credit-card, crypto cold-storage and door-code data entries.
    /// </summary>
    public partial class DataEntry
    {
        public string CreditCardOwner { get; set; } = string.Empty;

        public string CreditCardType { get; set; } = string.Empty;

        public string CreditCardNumber { get; set; } = string.Empty;

        /// <summary>
        /// Card months and years are kept as text, and nothing here checks their range or format.
        /// </summary>
        public string CreditCardValidFromMonth { get; set; } = string.Empty;

        public string CreditCardValidFromYear { get; set; } = string.Empty;

        public string CreditCardExpirationMonth { get; set; } = string.Empty;

        public string CreditCardExpirationYear { get; set; } = string.Empty;

        public string CreditCardSecurity { get; set; } = string.Empty;

        public string CreditCardPin { get; set; } = string.Empty;

        /// <summary>
        /// A PIN kept outside the sensitive fields; the editor empties it on save.
        /// </summary>
        public string UnsafeCreditCardPin { get; set; } = string.Empty;

        public bool CreditCardHideSensitive { get; set; }

        public string CreditCardPassword { get; set; } = string.Empty;

        public string CreditCardVerifiedBy { get; set; } = string.Empty;

        public string CreditCardSecureCode { get; set; } = string.Empty;

        public string CreditCardIssuingBank { get; set; } = string.Empty;

        public string CreditCardCustomerServicePhone { get; set; } = string.Empty;

        public string CreditCardInternationalServicePhone { get; set; } = string.Empty;

        /// <summary>
        /// Each entry gets its own storage object, so PrivateKey is empty until it is set.
        /// </summary>
        public CryptocurrencyStorage CryptocurrencyStorage { get; set; } = new CryptocurrencyStorage();

        /// <summary>
        /// An array has a fixed length, so adding a door code means assigning a new, longer array.
        /// </summary>
        public DataEntryDoorCodeValue[] DoorCodes { get; set; } = Array.Empty<DataEntryDoorCodeValue>();

        /// <summary>
        /// Returns the same array that DoorCodes holds, not a copy, so changes to its elements show
        /// through DoorCodes too.
        /// </summary>
        public DataEntryDoorCodeValue[] GetDataEntryDoorCodeValues()
        {
            return DoorCodes;
        }
    }

    public class CryptocurrencyStorage
    {
        /// <summary>
        /// The wallet's private key in Wallet Import Format.
        /// </summary>
        public string PrivateKey { get; set; } = string.Empty;
    }

    public class DataEntryDoorCodeValue
    {
        public string DoorLocation { get; set; } = string.Empty;

        public string DoorCode { get; set; } = string.Empty;

        /// <summary>
        /// A protected code is shown masked.
        /// </summary>
        public bool IsProtected { get; set; }

        public string Note { get; set; } = string.Empty;
    }
}
