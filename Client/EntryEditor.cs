/*
 * Builds a modal Gtk dialog that edits one connection in place, then runs it. The constructor
 * picks the settings views from the connection's type descriptor. It adds a credential-source
 * combo when some view listens for option changes, and it chooses the buttons by view-only mode.
 * RunEditor keeps the dialog open while OK is pressed and Save fails. Save has every view write
 * into the connection, then stores the data source. The views are registered with
 * OptionChangeManager in the constructor and unregistered only at the end of RunEditor, which also
 * disposes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Connections;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client
{
    /// <summary>
    /// The entry editor: one dialog with the settings views of the entry's type.
    /// </summary>
    public class EntryEditor : Dialog
    {
        /// <summary>
        /// The credential combo writes into this object as soon as its selection changes, before
        /// any Save runs.
        /// </summary>
        private readonly Connection connection;
        /// <summary>
        /// Only when this is true does a successful Save add the connection to the current data
        /// source.
        /// </summary>
        private readonly bool isNew;

        public List<BaseConnectionSettingsView> Views { get; } = new List<BaseConnectionSettingsView>();

        static EntryEditor()
        {
            // Glade list stores hold .NET objects in "GtkSharpValue" columns, a type that GtkSharp
            // registers only on first use, so it is registered before any view is built.
            _ = (GLib.GType)typeof(object);
        }

        public EntryEditor(Connection connection, bool isNew, string selectedGroup, bool viewOnly)
        {
            this.connection = connection;
            this.isNew = isNew;
            Title = string.IsNullOrEmpty(connection.Name) ? connection.ConnectionType.ToString() : connection.Name;
            Modal = true;

            // This is null when no descriptor describes the connection, and the filter below then
            // throws, so the connection must match a descriptor.
            var descriptor = ConnectionTypeDescriptor.Find(connection);
            if (descriptor is DataEntryConnectionTypeDescriptor)
            {
                // Data entries get the general view first, ahead of every type-specific view.
                Views.Add(new Views.Connections.DataEntrySettings.DataEntryGeneralSettingsView(connection, selectedGroup));
            }

            // Takes every type in this assembly marked for exactly this descriptor's runtime type.
            // Assembly.GetTypes promises no order, so the order of these views is not fixed.
            foreach (var type in typeof(EntryEditor).Assembly.GetTypes().Where(type => type.GetCustomAttribute<EditorForTypeDescriptorAttribute>()?.DescriptorType == descriptor.GetType()))
            {
                // Each marked type must derive from BaseConnectionSettingsView and have a public
                // constructor that takes the Connection; otherwise this throws.
                Views.Add((BaseConnectionSettingsView)Activator.CreateInstance(type, connection));
            }

            // Registration happens before the first SignalChanges call below, which names this
            // editor as sender.
            OptionChangeManager.Register(this, Views.Cast<object>().ToList());
            if (Views.OfType<IOptionChangeAware>().Any())
            {
                var credentialSource = new ComboBox { Name = "cbCredentialSource", Sensitive = !viewOnly };
                // An empty or unknown id leaves current at None, the enum's zero value.
                Enum.TryParse(connection.CredentialConnectionID, out CredentialSourceMode current);
                credentialSource.PopulateLocalized<CredentialSourceMode>(value => value == current);
                credentialSource.Changed += (sender, args) => SignalCredentialSource(credentialSource);
                var credentialBox = new Box(Orientation.Horizontal, 6);
                credentialBox.PackStart(new Label("Credentials"), false, false, 0);
                credentialBox.PackStart(credentialSource, true, true, 0);
                ContentArea.PackStart(credentialBox, false, false, 6);
                // The Changed handler is wired before this call, which pushes the initial mode.
                // When a row is active, the call also writes that mode's name back, so an empty id
                // is replaced even if the user changes nothing.
                SignalCredentialSource(credentialSource);
            }

            foreach (var view in Views)
            {
                ContentArea.PackStart(view, true, true, 6);
                if (viewOnly)
                {
                    view.SetViewOnly();
                }
            }

            if (viewOnly)
            {
                // Read-only mode offers only Close, so RunEditor never sees Ok and never saves.
                AddButton("Close", ResponseType.Close);
            }
            else
            {
                AddButton(UIResources.lblCancel, ResponseType.Cancel);
                AddButton("OK", ResponseType.Ok);
            }
        }

        private void SignalCredentialSource(ComboBox comboBox)
        {
            if (comboBox.GetActiveIter(out TreeIter iter))
            {
                // Column 1 of the combo's model must hold the CredentialSourceMode value. With no
                // active row, nothing is written or signalled.
                var mode = (CredentialSourceMode)comboBox.Model.GetValue(iter, 1);
                connection.CredentialConnectionID = mode.ToString();
                OptionChangeManager.SignalChanges(this, nameof(Connection.CredentialConnectionID), mode);
            }
        }

        /// <summary>
        /// Saves every view into the entry; only when all succeed is the entry added (if new) and
        /// the data source file written.
        /// </summary>
        public bool Save()
        {
            var saved = true;
            foreach (var view in Views)
            {
                // view.Save() comes first so that every view saves even after another has failed.
                // For example, results true, false, true leave saved false, and all three views
                // have run.
                saved = view.Save() && saved;
            }

            if (!saved)
            {
                // Any failure stops here: the entry is not added and the file is not written.
                return false;
            }

            var dataSource = DataSourceManager.GetCurrentDataSource();
            // The Contains check keeps a repeated Save from adding the same connection twice.
            if (isNew && !dataSource.Connections.Contains(connection))
            {
                dataSource.Connections.Add(connection);
            }

            DataSourceManager.Save();
            return true;
        }

        /// <summary>
        /// Runs the dialog until it is closed, or OK saved the entry.
        /// </summary>
        public void RunEditor()
        {
            ShowAll();
            // Any response other than Ok, such as Cancel, Close or closing the window, ends the
            // loop without saving. Ok followed by a failed Save runs the dialog again.
            while (Run() == (int)ResponseType.Ok && !Save())
            {
            }

            OptionChangeManager.Unregister(this);
            // After this the editor is disposed and cannot be run again.
            Dispose();
        }
    }
}
