/*
 * Adds data-entry settings to Connection: a list of type infos, each naming a
 * DataEntryConnectionType. Descriptors test these infos to tell which data-entry kind a connection
 * is.
 */
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class Connection
    {
        public DataEntry DataEntry { get; set; } = new DataEntry();
    }

    /// <summary>
    /// Settings of a data entry; its type is held in ConnectionTypeInfos.
    /// </summary>
    public partial class DataEntry
    {
        /// <summary>
        /// A descriptor matches when any item carries its type, so several items can make several
        /// descriptors match one connection.
        /// </summary>
        public List<DataEntryConnectionTypeInfo> ConnectionTypeInfos { get; set; } = new List<DataEntryConnectionTypeInfo>();
    }

    public class DataEntryConnectionTypeInfo
    {
        /// <summary>
        /// If left unset, the type is CreditCard, the enum's zero value.
        /// </summary>
        public DataEntryConnectionType DataEntryConnectionType { get; set; }

        public string SubConnectionType { get; set; } = string.Empty;
    }

    public enum DataEntryConnectionType
    {
        CreditCard,
        CryptoColdStorage,
        DoorCode,
    }
}
