using System.IO;
using System.Text.RegularExpressions;
using Gtk;

namespace Client.Helpers
{
    public static class BuilderHelper
    {
        /// <summary>
        /// Loads the embedded glade resource of that name; each widget's name is its builder id.
        /// </summary>
        public static Builder CreateBuilder(string resourceName)
        {
            string xml;
            using (var stream = typeof(BuilderHelper).Assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                xml = reader.ReadToEnd();
            }

            var builder = new Builder();
            builder.AddFromString(xml);
            foreach (Match match in Regex.Matches(xml, "<object class=\"[^\"]+\" id=\"([^\"]+)\""))
            {
                if (builder.GetObject(match.Groups[1].Value) is Widget widget)
                {
                    widget.Name = match.Groups[1].Value;
                }
            }

            return builder;
        }

        /// <summary>
        /// Sets the label of the widget and of each widget below it whose name has a translation.
        /// </summary>
        public static void Translate(Widget widget)
        {
            var text = LocalizationManager.Source.GetTranslationWithNull(widget.Name, LocalizationManager.UICulture);
            if (text != null)
            {
                switch (widget)
                {
                    case Label label:
                        label.Text = text;
                        break;
                    case Button button:
                        button.Label = text;
                        break;
                }
            }

            if (widget is Container container)
            {
                foreach (var child in container.Children)
                {
                    Translate(child);
                }
            }
        }
    }
}
