using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class DataEntryConnectionTypeManager
    {
        /// <summary>
        /// The descriptor of the data entry type (kind "DataEntry" + type); the types here have no
        /// sub types.
        /// </summary>
        public static DataEntryConnectionTypeDescriptor Find(DataEntryConnectionType type, string subType)
        {
            return (DataEntryConnectionTypeDescriptor)ConnectionTypeDescriptor.Find("DataEntry" + type);
        }
    }
}
