using System;
using Gtk;

namespace Client.Views.Controls
{
    /// <summary>
    /// Wraps a builder button that reveals or hides a password; its icon shows which it will do.
    /// </summary>
    public class PasswordVisibilityButton : Button
    {
        private bool revealed;

        public PasswordVisibilityButton(IntPtr raw) : base(BuilderWidget.TakeOver(raw))
        {
            Image = Gtk.Image.NewFromIconName("view-reveal-symbolic", IconSize.Button);
            Clicked += (sender, args) =>
            {
                revealed = !revealed;
                Image = Gtk.Image.NewFromIconName(revealed ? "view-conceal-symbolic" : "view-reveal-symbolic", IconSize.Button);
            };
        }
    }
}
