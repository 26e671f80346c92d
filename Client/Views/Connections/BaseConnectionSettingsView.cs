using System;
using Client.Views.Controls;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// A settings view of the entry editor: a widget over the builder's MainWidget.
    /// </summary>
    public abstract class BaseConnectionSettingsView : Container
    {
        protected BaseConnectionSettingsView(IntPtr raw) : base(BuilderWidget.TakeOver(raw))
        {
        }

        public bool IsViewMode { get; private set; }

        /// <summary>
        /// Writes the widgets into the entry; false when the entry must not be saved.
        /// </summary>
        public abstract bool Save();

        /// <summary>
        /// Makes the view read-only: entries and text views are not editable, other inputs are
        /// disabled.
        /// </summary>
        public virtual void SetViewOnly()
        {
            IsViewMode = true;
            SetViewOnly(this);
        }

        private static void SetViewOnly(Widget widget)
        {
            switch (widget)
            {
                case SpinButton _:
                case Button _:
                case ComboBox _:
                case TreeView _:
                    widget.Sensitive = false;
                    return;
                case Entry entry:
                    entry.IsEditable = false;
                    return;
                case TextView textView:
                    textView.Editable = false;
                    return;
                case Container container:
                    foreach (var child in container.Children)
                    {
                        SetViewOnly(child);
                    }
                    return;
            }
        }
    }

    /// <summary>
    /// Names the type descriptor of the entries that the view edits.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EditorForTypeDescriptorAttribute : Attribute
    {
        public EditorForTypeDescriptorAttribute(Type descriptorType)
        {
            DescriptorType = descriptorType;
        }

        public Type DescriptorType { get; }
    }
}
