/*
 * Adds group settings, host credentials and the chosen credential source to Connection, plus the
 * enums they use. All are plain data with empty-string or zero defaults. The editor stores
 * CredentialConnectionID as CredentialSourceMode.ToString(), for example
 * "ConnectionCredentialVault". The empty default fails to parse, so the editor treats it as None.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class Connection
    {
        public GroupDetails GroupDetails { get; set; } = new GroupDetails();

        public string HostDomain { get; set; } = string.Empty;

        public string HostUserName { get; set; } = string.Empty;

        public string HostPassword { get; set; } = string.Empty;

        /// <summary>
        /// The name of the credential source mode chosen in the editor.
        /// </summary>
        public string CredentialConnectionID { get; set; } = string.Empty;
    }

    /// <summary>
    /// Settings of a group entry.
    /// </summary>
    public class GroupDetails
    {
        /// <summary>
        /// False by default; group descriptors set it to true when they create a new group.
        /// </summary>
        public bool AllowAddEntryInGroup { get; set; }

        public string Domain { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to SqlServer, and the provider below defaults to SqlClient, each the enum's
        /// zero value.
        /// </summary>
        public ConnectionStringDataSourceType DataSourceType { get; set; }

        public ConnectionStringDataProviderType DataProviderType { get; set; }

        public string ConnectionString { get; set; } = string.Empty;
    }

    public enum ConnectionStringDataSourceType
    {
        SqlServer,
        MySql,
        PostgreSql,
        SQLite,
        Oracle,
    }

    public enum ConnectionStringDataProviderType
    {
        SqlClient,
        OleDb,
        Odbc,
    }

    public enum CredentialSourceMode
    {
        None,
        ConnectionCredentialVault,
    }
}
