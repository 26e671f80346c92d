using Daldevel.RemoteDesktopManager.Business.SettingsData;
using System;
using RemoteDesktopManager.AddOn;
using Daldevel.RemoteDesktopManager.Resources.Data;
using Daldevel.Server.ApiWrapper.Model;
using ScriptPermission = Daldevel.RemoteDesktopManager.Business.ScriptPermission;

#if DEBUG
using Daldevel.RemoteDesktopManager.Business;
using PasswordManagerAccess;
using Daldevel.Cloud.ApiWrapper.Model;
#endif

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchVersionDescriptor : SearchTextDescriptor
    {
        public SearchVersionDescriptor()
            : base()
        {
            this.SearchItemType = SearchItemType.Version;
        }

        protected override string GetText(Business.Connection connection)
        {
            return connection.MetaInformation.Version;
        }
    }
}
