using System;
using System.IO;
using System.Linq;
using Gtk;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Client
{
    [CollectionDefinition("Gtk", DisableParallelization = true)]
    public class GtkCollection : ICollectionFixture<GtkFixture>
    {
    }

    public class GtkFixture
    {
        public GtkFixture()
        {
            Application.Init();
        }
    }

    /// <summary>
    /// Opens the entry editor as the program does, and finds its widgets by builder id.
    /// </summary>
    public static class GtkTestHelper
    {
        public static string NewDataSourcePath()
        {
            var path = Path.GetTempFileName();
            File.Delete(path);
            return path;
        }

        public static global::Client.EntryEditor Open(params string[] args)
        {
            return global::Client.Program.CreateEditor(args);
        }

        public static T Find<T>(Widget root, string name) where T : Widget
        {
            if (root is T found && root.Name == name)
            {
                return found;
            }

            return (root as Container)?.Children.Select(child => Find<T>(child, name)).FirstOrDefault(child => child != null);
        }

        public static void Select(Widget root, string comboName, string text)
        {
            var combo = Find<ComboBox>(root, comboName);
            combo.Model.GetIterFirst(out TreeIter iter);
            while ((string)combo.Model.GetValue(iter, 0) != text)
            {
                Assert.True(combo.Model.IterNext(ref iter), text);
            }

            combo.SetActiveIter(iter);
        }

        /// <summary>
        /// Answers the next dialog that is shown (a message before the editor) with the response,
        /// within a few seconds; gives the dialog to the callback first.
        /// </summary>
        public static void RespondToNextDialog(ResponseType response, Action<Dialog> onShown = null)
        {
            var tries = 0;
            GLib.Timeout.Add(50, () =>
            {
                var dialogs = Window.ListToplevels().OfType<Dialog>().Where(window => window.Visible).ToList();
                var dialog = dialogs.FirstOrDefault(window => !(window is global::Client.EntryEditor)) ?? dialogs.FirstOrDefault();
                if (dialog == null)
                {
                    return ++tries < 100;
                }

                onShown?.Invoke(dialog);
                dialog.Respond(response);
                return false;
            });
        }

        /// <summary>
        /// The text of the message that the action shows.
        /// </summary>
        public static string Message(System.Action action)
        {
            string text = null;
            RespondToNextDialog(ResponseType.Ok, dialog => text = ((MessageDialog)dialog).Text);
            action();
            return text;
        }

        /// <summary>
        /// The text of the message that a refused save (or click) shows.
        /// </summary>
        public static string Message(Func<bool> action)
        {
            return Message(() => Assert.False(action()));
        }
    }
}
