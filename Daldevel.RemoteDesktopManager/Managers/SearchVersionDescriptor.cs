using System;
using RemoteDesktopManager.AddOn;

#if DEBUG
using Daldevel.RemoteDesktopManager.Business;
#endif

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class SearchVersionDescriptor : SearchTextDescriptor
    {
        public SearchVersionDescriptor()
        {
            this.SearchItemType = SearchItemType.Version;
        }

        protected override string GetText(Business.Connection connection)
        {
            return connection.MetaInformation.Version;
        }
    }
}
