using System.IO;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Data;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Loads and saves the data source file, a plain XML file of entries.
    /// </summary>
    public static class DataSourceManager
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(DataSource));
        private static DataSource current = new DataSource();
        private static string currentPath;

        public static DataSource GetCurrentDataSource()
        {
            return current;
        }

        /// <summary>
        /// A missing file loads as an empty data source, written on the first save.
        /// </summary>
        public static DataSource Load(string path)
        {
            currentPath = path;
            if (!File.Exists(path))
            {
                return current = new DataSource();
            }

            using (var stream = File.OpenRead(path))
            {
                return current = (DataSource)serializer.Deserialize(stream);
            }
        }

        public static void Save()
        {
            using (var stream = File.Create(currentPath))
            {
                serializer.Serialize(stream, current);
            }
        }
    }
}
