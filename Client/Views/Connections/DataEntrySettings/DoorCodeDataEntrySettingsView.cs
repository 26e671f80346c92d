/*
 * Edits the list of door codes on a data entry through a tree view backed by a list store and two
 * popovers, one for adding and one for editing. Each row holds the location, the text shown for
 * the code and the DataEntryDoorCodeValue itself. The add and edit handlers change those objects
 * and rows, and Save rebuilds DoorCodes from the rows in order. In view-only mode the edit popover
 * opens from the View button with read-only fields, and closing it only hides it.
 */
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Collections.Generic;

namespace Client.Views.Connections.DataEntrySettings
{
	[EditorForTypeDescriptor(typeof(DataEntryDoorCodeConnectionTypeDescriptor))]
	public class DoorCodeDataEntrySettingsView : BaseConnectionSettingsView
	{
		#region Constants

		/// <summary>
		/// Store column layout: location text, the code as displayed, and the value object that
		/// Save and the handlers read back.
		/// </summary>
		private const int MODEL_LOCATION_COLUMN_ID = 0;
		private const int MODEL_CODE_COLUMN_ID = 1;
		private const int MODEL_OBJECT_COLUMN_ID = 2;

		/// <summary>
		/// Shown in the code column instead of the real code whenever IsProtected is set.
		/// </summary>
		private const string HIDDEN_VALUE = "••••••";

		#endregion

		#region Builder Widgets

		[Gtk.Builder.Object]
		private readonly TreeView tvCodes;
		[Gtk.Builder.Object]
		private readonly ListStore storeCodes;
		[Gtk.Builder.Object]
		private readonly Button butEdit;
		[Gtk.Builder.Object]
		private readonly Button butDelete;
		[Gtk.Builder.Object]
		private readonly Button butView;

		[Gtk.Builder.Object]
		private readonly Popover popAdd;
		[Gtk.Builder.Object]
		private readonly Entry txtLocation;
		[Gtk.Builder.Object]
		private readonly CheckButton chkIsHidden;
		[Gtk.Builder.Object]
		private readonly TextView txtNote;
		private readonly PasswordEntry txtCode;

		[Gtk.Builder.Object]
		private readonly Popover popEdit;
		[Gtk.Builder.Object]
		private readonly Entry txtLocationEdit;
		[Gtk.Builder.Object]
		private readonly CheckButton chkIsHiddenEdit;
		[Gtk.Builder.Object]
		private readonly TextView txtNoteEdit;
		private readonly PasswordEntry txtCodeEdit;

		private readonly Connection connection;
		#endregion

		#region Constructors

		public DoorCodeDataEntrySettingsView(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.DoorCodeDataEntrySettingsView"))
		{
		}

		private DoorCodeDataEntrySettingsView(Connection connection, Gtk.Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);

			BuilderHelper.Translate(this);
			BuilderHelper.Translate(popAdd);
			BuilderHelper.Translate(popEdit);


			this.connection = connection;

			// The hide check buttons serve as the reveal toggles of the two code entries.
			this.txtCode = new PasswordEntry(builder.GetRawObject("txtCode"), this.chkIsHidden) { TouchConnection = connection };
			this.txtCodeEdit = new PasswordEntry(builder.GetRawObject("txtCodeEdit"), this.chkIsHiddenEdit) { TouchConnection = connection };

			// Both hide check buttons are disabled when the data source must resolve sensitive
			// properties.
			this.chkIsHidden.Sensitive = this.chkIsHiddenEdit.Sensitive = !DataSourceManager.GetCurrentDataSource().MustResolveSensitiveProperties;

			LoadSettings();
			SelectFirstValue();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Value object of the selected row, or null when nothing is selected.
		/// </summary>
		private DataEntryDoorCodeValue SelectedCode
		{
			get
			{
				if (!this.tvCodes.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
					return null;

				return model.GetValue(iter, MODEL_OBJECT_COLUMN_ID) as DataEntryDoorCodeValue;
			}
		}
		#endregion

		#region Override Method

		public override bool Save()
		{
			// Each row's object is collected in display order and replaces DoorCodes as a new
			// array; an empty store stores an empty array.
			List<DataEntryDoorCodeValue> list = new List<DataEntryDoorCodeValue>();

			if (this.storeCodes.GetIterFirst(out TreeIter iter))
			{
				do
				{
					list.Add(this.storeCodes.GetValue(iter, MODEL_OBJECT_COLUMN_ID) as DataEntryDoorCodeValue);
				}
				while (this.storeCodes.IterNext(ref iter));
			}

			connection.DataEntry.DoorCodes = list.ToArray();

			return true;
		}

		public override void SetViewOnly()
		{
			base.SetViewOnly();

			//Popup Edit behavior
			popEdit.RelativeTo = this.butView;
			txtLocationEdit.IsEditable = false;
			txtCodeEdit.IsEditable = false;
			txtNoteEdit.Editable = false;

			//Enable View Button replace Edit
			this.butView.Visible = true;
			this.butView.Sensitive = true;

			//Keep tvCode enabled
			tvCodes.Sensitive = true;
		}
		#endregion

		#region Methods
		private void LoadSettings()
		{
			foreach (var code in connection.DataEntry.GetDataEntryDoorCodeValues())
			{
				this.storeCodes.AppendValues(code.DoorLocation, (code.IsProtected ? HIDDEN_VALUE : code.DoorCode), code);
			}
		}

		private void SelectFirstValue()
		{
			if (this.tvCodes.Model.GetIterFirst(out TreeIter iter))
			{
				this.tvCodes.Selection.SelectIter(iter);
			}
		}

		private void OnAdd(object sender, EventArgs args)
		{
			this.txtLocation.Text = string.Empty;
			this.txtCode.Password = string.Empty;
			// New codes start hidden.
			this.chkIsHidden.Active = true;
			this.txtNote.Buffer.Text = string.Empty;
			this.popAdd.Show();
			this.txtLocation.GrabFocus();
		}

		private void OnEdit(object sender, EventArgs args)
		{
			var code = this.SelectedCode;
			if (code == null)
				return;

			this.txtLocationEdit.Text = code.DoorLocation;
			this.txtCodeEdit.Password = code.DoorCode;
			// When the data source must resolve sensitive properties, the check is forced on
			// whatever the code's own flag is.
			this.chkIsHiddenEdit.Active = DataSourceManager.GetCurrentDataSource().MustResolveSensitiveProperties || code.IsProtected;
			this.txtNoteEdit.Buffer.Text = code.Note;
			this.popEdit.Show();
			this.txtLocationEdit.GrabFocus();
		}

		private void OnRemove(object sender, EventArgs e)
		{
			if (!this.tvCodes.Selection.GetSelected(out TreeIter iter))
				return;

			this.storeCodes.Remove(ref iter);

			// Selects the first remaining row, or nothing when the list is now empty.
			this.SelectFirstValue();
		}

		private void OnCancel(object sender, EventArgs args)
		{
			this.popAdd.Hide();
		}

		private void OnCreate(object sender, EventArgs args)
		{
			// Location and code must both be non-empty; otherwise a validation message shows and
			// the popover stays open.
			if (string.IsNullOrEmpty(this.txtLocation.Text) || string.IsNullOrEmpty(this.txtCode.Password))
			{
				UIManager.ShowValidationMessage(MsgResources.PleaseEnterTheNameAndValue);
				return;
			}

			var code = new DataEntryDoorCodeValue();
			code.DoorLocation = this.txtLocation.Text;
			code.DoorCode = this.txtCode.Password;
			code.IsProtected = this.chkIsHidden.Active;
			code.Note = this.txtNote.Buffer.Text;

			var iter = this.storeCodes.AppendValues(code.DoorLocation, (code.IsProtected ? HIDDEN_VALUE : code.DoorCode), code);

			this.tvCodes.Selection.SelectIter(iter);
			this.popAdd.Hide();
		}

		private void OnClose(object sender, EventArgs args)
		{
			if (this.IsViewMode)
			{
				this.popEdit.Hide();
				return;
			}

			if (string.IsNullOrEmpty(this.txtLocationEdit.Text) || string.IsNullOrEmpty(this.txtCodeEdit.Password))
			{
				UIManager.ShowValidationMessage(MsgResources.PleaseEnterTheNameAndValue);
				return;
			}

			if (!this.tvCodes.Selection.GetSelected(out TreeIter iter))
				return;

			// The stored object is changed in place, then the row is rewritten so the location and
			// the masked or plain code columns follow the new values.
			if (!(this.storeCodes.GetValue(iter, MODEL_OBJECT_COLUMN_ID) is DataEntryDoorCodeValue code))
				return;

			code.DoorLocation = this.txtLocationEdit.Text;
			code.DoorCode = this.txtCodeEdit.Password;
			code.IsProtected = this.chkIsHiddenEdit.Active;
			code.Note = this.txtNoteEdit.Buffer.Text;

			this.storeCodes.SetValues(iter, code.DoorLocation, (code.IsProtected ? HIDDEN_VALUE : code.DoorCode), code);

			this.tvCodes.Selection.SelectIter(iter);

			this.popEdit.Hide();
		}

		private void OnSelectionChanged(object sender, EventArgs args)
		{
			if (!this.IsViewMode)
			{
				// In view mode Edit and Delete are left as they are; otherwise they are enabled
				// only while a row is selected.
				this.butEdit.Sensitive = this.butDelete.Sensitive = this.SelectedCode != null;
			}
		}
		#endregion
	}
}
