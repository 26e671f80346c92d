using System;
using Daldevel.RemoteDesktopManager.Managers;

// Prints the name and version of each entry of a data source file whose version contains a text.
if (args.Length < 2)
{
    Console.Error.WriteLine("usage: <data-source file> <text>");
    return 1;
}

var dataSource = DataSourceManager.Load(args[0]);
foreach (var connection in new SearchVersionDescriptor().Filter(dataSource.Connections, args[1]))
{
    Console.WriteLine($"{connection.Name}\t{connection.MetaInformation.Version}");
}

return 0;
