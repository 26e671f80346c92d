using System;
using System.Linq;
using Gtk;

namespace Client.Helpers
{
    public static class EnumHelper
    {
        /// <summary>
        /// Fills the combo with the values of the enum, less the excluded ones: the text in column 0,
        /// the value in column 1. The row that the predicate picks is selected.
        /// </summary>
        public static void PopulateLocalized<T>(this ComboBox comboBox, Func<T, bool> isSelected, params T[] exclude) where T : struct, Enum
        {
            PopulateLocalizedFromList(comboBox, Enum.GetValues<T>().Except(exclude).ToArray(), isSelected);
        }

        public static void PopulateLocalizedFromList<T>(this ComboBox comboBox, T[] values, Func<T, bool> isSelected) where T : struct, Enum
        {
            if (!(comboBox.Model is ListStore store))
            {
                comboBox.Model = store = new ListStore(typeof(string), typeof(int));
            }

            if (comboBox.Cells.Length == 0)
            {
                var cell = new CellRendererText();
                comboBox.PackStart(cell, true);
                comboBox.AddAttribute(cell, "text", 0);
            }

            store.Clear();
            foreach (var value in values)
            {
                var text = LocalizationManager.Source.GetTranslationWithNull(typeof(T).Name + value, LocalizationManager.UICulture) ?? value.ToString();
                var iter = store.AppendValues(text, Convert.ToInt32(value));
                if (isSelected(value))
                {
                    comboBox.SetActiveIter(iter);
                }
            }
        }
    }
}
