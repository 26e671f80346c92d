/*
 * Maps connections to descriptor objects, one shared instance per concrete descriptor class, and
 * creates new connections of each kind. Find(Connection) asks each descriptor whether it describes
 * the connection. The check compares ConnectionType and, for data entries, also the data-entry
 * type infos. Find(string) matches a kind against class names. Group descriptors create groups
 * that allow added entries. Data-entry descriptors add the type info that lets their own Describes
 * match the new connection.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Describes one kind of entry; the kind's name is the class name less
    /// "ConnectionTypeDescriptor".
    /// </summary>
    public abstract class ConnectionTypeDescriptor
    {
        /// <summary>
        /// Built once, on first use of the class, from every concrete subclass in this assembly.
        /// Each is created through its parameterless constructor, which every subclass must
        /// therefore have, and the instances are shared by all callers.
        /// </summary>
        private static readonly ConnectionTypeDescriptor[] all = typeof(ConnectionTypeDescriptor).Assembly.GetTypes()
            .Where(type => type.IsSubclassOf(typeof(ConnectionTypeDescriptor)) && !type.IsAbstract)
            .Select(type => (ConnectionTypeDescriptor)Activator.CreateInstance(type)).ToArray();

        public abstract ConnectionType ConnectionType { get; }

        public static ConnectionTypeDescriptor Find(Connection connection)
        {
            // Returns the first match or null. GetTypes gives no set order, so a connection that
            // several descriptors describe may match any of them.
            return all.FirstOrDefault(descriptor => descriptor.Describes(connection));
        }

        public static ConnectionTypeDescriptor Find(string kind)
        {
            // The match is case-sensitive: "VNC" finds VNCConnectionTypeDescriptor and
            // "DataEntryCreditCard" finds DataEntryCreditCardConnectionTypeDescriptor. A null kind
            // becomes "ConnectionTypeDescriptor", which no concrete class is named, so the result
            // is null.
            return all.FirstOrDefault(descriptor => descriptor.GetType().Name == kind + nameof(ConnectionTypeDescriptor));
        }

        public virtual bool Describes(Connection connection)
        {
            return connection.ConnectionType == ConnectionType;
        }

        public virtual Connection CreateConnection()
        {
            return new Connection { ConnectionType = ConnectionType };
        }
    }

    public abstract class GroupConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public override Connection CreateConnection()
        {
            var connection = base.CreateConnection();
            // New groups allow adding entries, whereas GroupDetails defaults this to false.
            connection.GroupDetails.AllowAddEntryInGroup = true;
            return connection;
        }
    }

    public abstract class DataEntryConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public override ConnectionType ConnectionType => ConnectionType.DataEntry;

        public abstract DataEntryConnectionType DataEntryConnectionType { get; }

        /// <summary>
        /// Whether an entry of this type can be shown in an external window; none of the types
        /// here can by default.
        /// </summary>
        public bool SupportExternal { get; set; }

        public override bool Describes(Connection connection)
        {
            // Both checks are needed. A DataEntry connection whose infos lack this type is not
            // described; for example, one with only DoorCode is not described by the credit-card
            // descriptor.
            return base.Describes(connection) && connection.DataEntry.ConnectionTypeInfos.Any(typeInfo => typeInfo.DataEntryConnectionType == DataEntryConnectionType);
        }

        public override Connection CreateConnection()
        {
            var connection = base.CreateConnection();
            // Without this info, Describes would reject the new connection and Find would not map
            // it back to this descriptor.
            connection.DataEntry.ConnectionTypeInfos.Add(new DataEntryConnectionTypeInfo { DataEntryConnectionType = DataEntryConnectionType });
            return connection;
        }
    }

    public class GroupFolderConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public override ConnectionType ConnectionType => ConnectionType.GroupFolder;
    }

    public class GroupDomainConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public override ConnectionType ConnectionType => ConnectionType.GroupDomain;
    }

    public class GroupDatabaseConnectionTypeDescriptor : GroupConnectionTypeDescriptor
    {
        public override ConnectionType ConnectionType => ConnectionType.GroupDatabase;
    }

    public class DataEntryCreditCardConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public override DataEntryConnectionType DataEntryConnectionType => DataEntryConnectionType.CreditCard;
    }

    public class DataEntryCryptoColdStorageConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public override DataEntryConnectionType DataEntryConnectionType => DataEntryConnectionType.CryptoColdStorage;
    }

    public class DataEntryDoorCodeConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        public override DataEntryConnectionType DataEntryConnectionType => DataEntryConnectionType.DoorCode;
    }

    public class TeamViewerConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public override ConnectionType ConnectionType => ConnectionType.TeamViewer;
    }

    public class VNCConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public override ConnectionType ConnectionType => ConnectionType.VNC;
    }

    public class WaykConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public override ConnectionType ConnectionType => ConnectionType.Wayk;
    }

    public class AuthAnvilPasswordServerCredentialResolverConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public override ConnectionType ConnectionType => ConnectionType.AuthAnvilPasswordServerCredentialResolver;
    }

    public class AzureKeyVaultCredentialResolverConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public override ConnectionType ConnectionType => ConnectionType.AzureKeyVaultCredentialResolver;
    }
}
