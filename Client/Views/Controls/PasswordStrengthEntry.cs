using System;
using System.Linq;
using Gtk;

namespace Client.Views.Controls
{
    /// <summary>
    /// Wraps a builder entry that shows the strength of a password as it is typed: a word and the
    /// bits of its estimated entropy (length times the log of the pool of its character kinds), and
    /// the entry's progress bar.
    /// </summary>
    public class PasswordStrengthEntry : Entry
    {
        private static readonly (int Bits, string Text)[] levels = { (28, "Very weak"), (36, "Weak"), (60, "Reasonable"), (128, "Strong"), (int.MaxValue, "Very strong") };

        public PasswordStrengthEntry(IntPtr raw, PasswordEntry passwordEntry) : base(BuilderWidget.TakeOver(raw))
        {
            IsEditable = false;
            CanFocus = false;
            passwordEntry.Changed += (sender, args) => Show(passwordEntry.Password);
            Show(passwordEntry.Password);
        }

        /// <summary>
        /// The estimated entropy of the password in bits.
        /// </summary>
        private static int MeasureBits(string password)
        {
            var pool = (password.Any(char.IsLower) ? 26 : 0) + (password.Any(char.IsUpper) ? 26 : 0)
                + (password.Any(char.IsDigit) ? 10 : 0) + (password.Any(c => !char.IsLetterOrDigit(c)) ? 33 : 0);
            return pool == 0 ? 0 : (int)(password.Length * Math.Log2(pool));
        }

        private void Show(string password)
        {
            var bits = MeasureBits(password);
            Text = password.Length == 0 ? string.Empty : $"{levels.First(level => bits < level.Bits).Text} ({bits} bits)";
            ProgressFraction = Math.Min(bits / 128.0, 1);
        }
    }
}
