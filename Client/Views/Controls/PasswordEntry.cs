using System;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;

namespace Client.Views.Controls
{
    /// <summary>
    /// Wraps a builder entry that holds a password: masked until its button reveals it. A toggle
    /// button (a "hidden" check box) masks the text while it is active.
    /// </summary>
    public class PasswordEntry : Entry
    {
        public event Action<PasswordEntry> IsVisibilityChanged;

        public Connection TouchConnection { get; set; }

        public PasswordEntry(IntPtr raw, Button visibilityButton = null) : base(BuilderWidget.TakeOver(raw))
        {
            Visibility = false;
            if (visibilityButton is ToggleButton toggle)
            {
                ForceReveal(!toggle.Active);
                toggle.Toggled += (sender, args) => ForceReveal(!toggle.Active);
            }
            else if (visibilityButton != null)
            {
                visibilityButton.Clicked += (sender, args) => ForceReveal(!Visibility);
            }
        }

        public string Password
        {
            get => Text;
            set => Text = value ?? string.Empty;
        }

        public void ForceReveal(bool reveal)
        {
            Visibility = reveal;
            IsVisibilityChanged?.Invoke(this);
        }
    }
}
