/*
 * Edits the domain of a group connection: the constructor binds the builder layout and copies the
 * group's stored domain into the text entry, and Save writes the entry's text back into the group
 * details, always returning true.
 */
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections.GroupSettings
{
    [EditorForTypeDescriptor(typeof(GroupDomainConnectionTypeDescriptor))]
    public partial class DomaineGroupSettingsView : BaseConnectionSettingsView
    {
        public DomaineGroupSettingsView(Business.Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.DomaineGroupSettingsView"))
        {
        }

        private DomaineGroupSettingsView(Business.Connection connection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
        {
            // Autoconnect fills txtDomain, so it must precede LoadSettings.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.connection = connection;

            LoadSettings(connection);
        }

        public override bool Save()
        {
            // Whatever the entry holds, including an empty string, is stored as is.
            connection.GroupDetails.Domain = txtDomain.Text;
            return true;
        }

        private void LoadSettings(Business.Connection connection)
        {
            txtDomain.Text = connection.GroupDetails.Domain;
        }
    }
}
