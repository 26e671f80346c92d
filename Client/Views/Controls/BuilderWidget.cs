using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Client.Views.Controls
{
    /// <summary>
    /// Lets a view or control wrap a widget of the builder. GtkSharp's wrapper takes over a
    /// reference that it does not get from the builder, and a widget that already has a wrapper
    /// would then be held by two toggle references, which GLib refuses; so the new wrapper gets
    /// its own reference, and the earlier wrapper hands its reference back and is no longer
    /// finalized (it still works on the widget while the new wrapper holds it).
    /// </summary>
    public static class BuilderWidget
    {
        private static readonly FieldInfo toggleRef = typeof(GLib.Object).GetField("tref", BindingFlags.NonPublic | BindingFlags.Instance);

        [DllImport("libgobject-2.0.so.0")]
        private static extern IntPtr g_object_ref(IntPtr handle);

        public static IntPtr TakeOver(IntPtr raw)
        {
            g_object_ref(raw);
            var earlier = GLib.Object.TryGetObject(raw);
            if (earlier != null)
            {
                var reference = toggleRef.GetValue(earlier);
                toggleRef.SetValue(earlier, null);
                GC.SuppressFinalize(earlier);
                reference.GetType().GetMethod("Dispose").Invoke(reference, null);
            }

            return raw;
        }
    }
}
