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

        [Fact]
        public void MatchesContainedTextIgnoringCaseOnly()
        {
            var search = new SearchVersionDescriptor();
            var connection = new Connection { MetaInformation = { Version = "Windows Server 2022" } };

            Assert.True(search.IsMatch(connection, "SERVER 20"));
            Assert.False(search.IsMatch(connection, "2019"));
            Assert.False(search.IsMatch(new Connection(), "2019"));
        }
    }
}
