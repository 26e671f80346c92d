using System;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client.Views.Connections.ConnectionSettings
{
    partial class VNCConnectionSettingsView
    {
        /// <summary>
        /// Binds the widgets, wraps the two password entries with their reveal buttons, then loads
        /// the entry; the four key combos offer every key symbol.
        /// </summary>
        private VNCConnectionSettingsView(Connection connection, Builder builder)
            : base(builder.GetObject("MainWidget").Handle)
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.connection = connection;
            availableVNCKeys = Enum.GetValues<VNCKeySymbol>();

            new PasswordVisibilityButton(builder.GetObject("btnVNCPasswordVisibility").Handle);
            txtVNCPassword = new PasswordEntry(builder.GetRawObject("txtVNCPassword"), builder.GetObject("btnVNCPasswordVisibility") as Button) { TouchConnection = this.connection };
            new PasswordVisibilityButton(builder.GetObject("btnPasswordVisibility").Handle);
            txtPassword = new PasswordEntry(builder.GetRawObject("txtPassword"), builder.GetObject("btnPasswordVisibility") as Button) { TouchConnection = this.connection };

            LoadSettings(connection);
        }
    }
}
