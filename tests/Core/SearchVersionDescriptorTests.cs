/*
 * Saves connections into a data source loaded from a missing temporary file, reloads it from disk
 * and checks that filtering by the version text "ubuntu" keeps only the connection whose version
 * is "Ubuntu 22.04". The match therefore ignores case, and a null version is left out.
 */
using System.IO;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Xunit;

namespace Tests.Core
{
    public class SearchVersionDescriptorTests
    {
        [Fact]
        public void FindsTheEntriesOfASavedDataSourceByVersion()
        {
            var path = Path.GetTempFileName();
            // Deleting the file makes Load start from nothing.
            File.Delete(path);
            var dataSource = DataSourceManager.Load(path);
            Assert.Empty(dataSource.Connections);
            foreach (var (name, version) in new[] { ("a", "Ubuntu 22.04"), ("b", "Debian 12"), ("c", null) })
            {
                dataSource.Connections.Add(new Connection { Name = name, MetaInformation = { Version = version } });
            }
            DataSourceManager.Save();

            var found = new SearchVersionDescriptor().Filter(DataSourceManager.Load(path).Connections, "ubuntu");

            Assert.Equal(new[] { "a" }, found.Select(connection => connection.Name));
            File.Delete(path);
        }
    }
}
