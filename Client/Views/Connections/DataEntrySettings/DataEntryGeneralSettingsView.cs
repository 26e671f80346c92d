/*
 * Edits settings shared by data entries: name, folder, display mode and display monitor. The
 * constructor fills the folder list from the current connections cache. It also lists the display
 * modes the entry's type infos allow and the monitor choices, preselecting the connection's
 * current values. Save checks the name and writes the chosen rows back onto the connection, and
 * OnDisplayModeChanged keeps the monitor combo in step with the mode.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;
using Daldevel.Utils;

namespace Client.Views.Connections.DataEntrySettings
{
	public class DataEntryGeneralSettingsView : BaseConnectionSettingsView
	{
		#region Constants

		/// <summary>
		/// Save casts the value found in column COLUMN_ENUM of the display and monitor stores to
		/// the matching enum type.
		/// </summary>
		private const int COLUMN_TEXT = 0;
		private const int COLUMN_ENUM = 1;

		#endregion

		#region Builder Widgets

		private Connection Connection { get; }
		[Gtk.Builder.Object]
		private readonly ComboBox cbFolderList;
		[Gtk.Builder.Object]
		private readonly ComboBox cbDisplayMode;
		[Gtk.Builder.Object]
		private readonly ComboBox cbDisplayMonitor;
		[Gtk.Builder.Object]
		private readonly ListStore folderStore;
		[Gtk.Builder.Object]
		private readonly ListStore displayStore;
		[Gtk.Builder.Object]
		private readonly ListStore monitorStore;
		[Gtk.Builder.Object]
		private readonly Entry txtName;
		[Gtk.Builder.Object]
		private readonly Image imgConnectionImage;

		#endregion

		#region Constructors

		public DataEntryGeneralSettingsView(Connection connection, string selectedGroup = null) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.DataEntryGeneralSettingsView"), selectedGroup)
		{
		}

		private DataEntryGeneralSettingsView(Connection connection, Gtk.Builder builder, string selectedGroup = null) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);

			BuilderHelper.Translate(this);

			Connection = connection;

			imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
			txtName.Text = connection.Name;

			LoadGroups(connection, selectedGroup);
			FillDisplayMode();

			EnumHelper.PopulateLocalized<DisplayMonitor>(this.cbDisplayMonitor, value => value == Connection.DisplayMonitor);
		}

		#endregion

		#region Override methods
		public override bool Save()
		{
			// Set before any check, so Encrypt stays true on the connection even when Save returns
			// false.
			Connection.Encrypt = true;

			if (string.IsNullOrEmpty(txtName.Text))
			{
				UIManager.ShowErrorMessage(MsgResources.TheDataEntryNameIsRequired);
				return false;
			}

			Connection.Name = txtName.Text;

			// Each combo needs an active row; if one has none, Save returns false with no message
			// and the fields after it are left unchanged.
			if (!cbDisplayMode.GetActiveIter(out TreeIter displayIter))
				return false;
			Connection.DisplayMode = (ConnectionDisplayMode)this.displayStore.GetValue(displayIter, COLUMN_ENUM);

			if (!cbDisplayMonitor.GetActiveIter(out TreeIter monitorIter))
				return false;
			Connection.DisplayMonitor = (DisplayMonitor)this.monitorStore.GetValue(monitorIter, COLUMN_ENUM);

			if (!cbFolderList.GetActiveIter(out TreeIter folderIter))
				return false;
			var group = cbFolderList.Model.GetValue(folderIter, 0) as string;
			// An empty string means the root folder, which is the blank row added in LoadGroups.
			Connection.Group = group;

			return true;
		}
		#endregion

		#region Methods
		/// <summary>
		/// A new entry (empty name) opened with a preselected group gets only that group, and the
		/// combo is locked. Otherwise the groups of cached connections that allow adding entries
		/// are listed once each, followed by a blank root row.
		/// </summary>
		private void LoadGroups(Connection connection, string selectedGroup)
		{
			if (selectedGroup != null && connection.Name == string.Empty)
			{
				cbFolderList.SetActiveIter(folderStore.AppendValues(selectedGroup));
				cbFolderList.Sensitive = false;
				return;
			}
			var connections = PrivateConnectionManager.IsCurrent ? EngineCurrencyManager.PrivateVaultEngine.ConnectionsCache : EngineCurrencyManager.CurrentUIEngine.ConnectionsCache;
			var connectionList = new List<Connection>();
			foreach (var conn in connections)
			{
				if (conn.GroupDetails.AllowAddEntryInGroup)
				{
					connectionList.Add(conn);
				}
			}
			foreach (var group in connectionList.Select(conn => conn.Group).Distinct().ToArray())
			{
				// Groups ending with the entry's own name are skipped; with an empty name every
				// group ends with it, so only the blank row is listed.
				if (!group.EndsWith(connection.Name))
				{
					var iter = folderStore.AppendValues(group);
					// If the connection's group matches none of the appended rows or the blank
					// row, this method activates no row.
					if (group == connection.Group)
					{
						cbFolderList.SetActiveIter(iter);
					}
				}
			}
			var empty = folderStore.AppendValues(string.Empty);
			if (connection.Group == string.Empty)
			{
				cbFolderList.SetActiveIter(empty);
			}
		}

		private void FillDisplayMode()
		{
			// Tab and Window are never offered, and External only when some type info's descriptor
			// has SupportExternal; with two type infos where only the second supports it, External
			// is still offered.
			var exclude = new List<ConnectionDisplayMode> { ConnectionDisplayMode.Tab, ConnectionDisplayMode.Window };
			var supportExternal = false;
			foreach (var typeInfo in Connection.DataEntry.ConnectionTypeInfos)
			{
				if (DataEntryConnectionTypeManager.Find(typeInfo.DataEntryConnectionType, typeInfo.SubConnectionType).SupportExternal)
				{
					supportExternal = true;
					break;
				}
			}
			if (!supportExternal)
			{
				exclude.Add(ConnectionDisplayMode.External);
			}
			EnumHelper.PopulateLocalized<ConnectionDisplayMode>(cbDisplayMode, value => value == Connection.DisplayMode, exclude.ToArray());
		}

		#endregion

		#region Events

		private void OnBrowseFolder(object sender, EventArgs args)
		{
		}

		private void OnDisplayModeChanged(object sender, EventArgs args)
		{
			if (!cbDisplayMode.GetActiveIter(out TreeIter iter))
				return;
			// A monitor only applies when the display mode is not External.
			cbDisplayMonitor.Sensitive = (ConnectionDisplayMode)this.displayStore.GetValue(iter, COLUMN_ENUM) != ConnectionDisplayMode.External;
		}
		#endregion
	}
}
