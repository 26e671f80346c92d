/*
 * Edits a group connection's database settings: the constructor binds a GTK builder layout, wraps
 * the connection-string field as a password entry and loads the group details into the controls,
 * and Save copies the selected data source, data provider and connection string back into those
 * details, always returning true.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(GroupDatabaseConnectionTypeDescriptor))]
    public partial class DatabaseGroupSettings : BaseConnectionSettingsView
    {
        public DatabaseGroupSettings(Business.Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.DatabaseGroupSettings"))
        {
        }

        private DatabaseGroupSettings(Business.Connection connection, Builder builder) : base(
            builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect fills the builder-bound combo boxes, so it must run before LoadSettings
            // reads them.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            new PasswordVisibilityButton(builder.GetObject("butPasswordVisibility").Handle);
            // The connection is set first so TouchConnection receives it; LoadSettings below needs
            // this entry to exist.
            txtConnectionString = new PasswordEntry(builder.GetRawObject(nameof(txtConnectionString)), builder.GetObject("butPasswordVisibility") as Gtk.Button) { TouchConnection = this.connection };

            LoadSettings(connection);
        }

        public override bool Save()
        {
            // Without an active row the stored type stays unchanged; column 1 of the model holds
            // the enum value.
            if (cbDataSource.GetActiveIter(out TreeIter dataSourceIter))
            {
                connection.GroupDetails.DataSourceType = (ConnectionStringDataSourceType)cbDataSource.Model.GetValue(dataSourceIter, 1);
            }

            if (cbDataProvider.GetActiveIter(out TreeIter dataProviderIter))
            {
                connection.GroupDetails.DataProviderType = (ConnectionStringDataProviderType)cbDataProvider.Model.GetValue(dataProviderIter, 1);
            }

            connection.GroupDetails.ConnectionString = txtConnectionString.Password;

            return true;
        }

        private void LoadSettings(Business.Connection connection)
        {
            // The predicate preselects the enum value currently stored in the group details.
            EnumHelper.PopulateLocalized<ConnectionStringDataSourceType>(cbDataSource, value => value == connection.GroupDetails.DataSourceType);
            EnumHelper.PopulateLocalized<ConnectionStringDataProviderType>(cbDataProvider, value => value == connection.GroupDetails.DataProviderType);
            txtConnectionString.Password = connection.GroupDetails.ConnectionString;
        }
    }
}
