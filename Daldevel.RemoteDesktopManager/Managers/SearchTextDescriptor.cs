using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Finds the entries whose text, as the subclass reads it, contains the search text, case
    /// ignored.
    /// </summary>
    public abstract class SearchTextDescriptor
    {
        public SearchItemType SearchItemType { get; protected set; }

        protected abstract string GetText(Connection connection);

        public bool IsMatch(Connection connection, string text)
        {
            var value = GetText(connection);
            return value != null && value.Contains(text, StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerable<Connection> Filter(IEnumerable<Connection> connections, string text)
        {
            return connections.Where(connection => IsMatch(connection, text));
        }
    }

    public enum SearchItemType
    {
        Version,
    }
}
