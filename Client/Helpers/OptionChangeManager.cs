using System.Collections.Generic;
using System.Linq;
using Client.Interfaces;

namespace Client.Helpers
{
    /// <summary>
    /// Passes an option changed by one view, or by the editor itself, to the other views of the
    /// same editor.
    /// </summary>
    public static class OptionChangeManager
    {
        private static readonly Dictionary<object, IList<object>> editors = new Dictionary<object, IList<object>>();

        public static void Register(object editor, IList<object> views)
        {
            editors[editor] = views;
        }

        public static void Unregister(object editor)
        {
            editors.Remove(editor);
        }

        public static void SignalChanges(object sender, string optionName, object option)
        {
            foreach (var editor in editors.Where(editor => editor.Key == sender || editor.Value.Contains(sender)).ToList())
            {
                foreach (var view in editor.Value.OfType<IOptionChangeAware>().Where(view => view != sender))
                {
                    view.OptionChanged(optionName, option);
                }
            }
        }
    }
}
