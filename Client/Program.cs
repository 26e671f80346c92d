using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client
{
    public static class Program
    {
        /// <summary>
        /// Client &lt;data-source file&gt; &lt;entry name&gt; [--view-only]
        /// Client &lt;data-source file&gt; --new &lt;kind&gt; [&lt;group&gt;]
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2 || (args[1] == "--new" && args.Length < 3))
            {
                Console.Error.WriteLine("usage: Client <data-source file> <entry name> [--view-only]\n       Client <data-source file> --new <kind> [<group>]");
                return 2;
            }

            Application.Init();
            var editor = CreateEditor(args);
            if (editor == null)
            {
                return 1;
            }

            editor.RunEditor();
            return 0;
        }

        /// <summary>
        /// Loads the data source and opens the editor on the named entry, or on a new entry of the
        /// kind; null when there is no such entry or kind.
        /// </summary>
        public static EntryEditor CreateEditor(string[] args)
        {
            var dataSource = DataSourceManager.Load(args[0]);
            EngineCurrencyManager.CurrentUIEngine.ConnectionsCache = dataSource.Connections;

            if (args[1] != "--new")
            {
                var connection = dataSource.Connections.FirstOrDefault(entry => entry.Name == args[1]);
                if (connection == null)
                {
                    Console.Error.WriteLine($"No entry named '{args[1]}'.");
                    return null;
                }

                return new EntryEditor(connection, false, null, args.Contains("--view-only"));
            }

            var descriptor = ConnectionTypeDescriptor.Find(args[2]);
            if (descriptor == null)
            {
                Console.Error.WriteLine($"No kind named '{args[2]}'.");
                return null;
            }

            var newConnection = descriptor.CreateConnection();
            var group = args.Length > 3 ? args[3] : null;
            if (newConnection.GroupDetails.AllowAddEntryInGroup)
            {
                // A group entry is the folder of its path, named after the path's last part.
                newConnection.Group = group ?? args[2];
                newConnection.Name = newConnection.Group.Split('\\').Last();
            }
            else
            {
                newConnection.Group = group ?? string.Empty;
                // A data entry gets its name in its general view; another entry is named after its kind.
                newConnection.Name = newConnection.ConnectionType == ConnectionType.DataEntry ? string.Empty : args[2];
            }

            return new EntryEditor(newConnection, true, group, false);
        }
    }
}
