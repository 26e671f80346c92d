using System.Globalization;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Helpers
{
    /// <summary>
    /// Texts of the user interface by key (a widget's name, for instance), from the UI resources.
    /// </summary>
    public static class LocalizationManager
    {
        public static CultureInfo UICulture => CultureInfo.CurrentUICulture;

        public static TranslationSource Source { get; } = new TranslationSource();

        public class TranslationSource
        {
            /// <summary>
            /// Null when the key has no translation.
            /// </summary>
            public string GetTranslationWithNull(string key, CultureInfo culture)
            {
                return UIResources.ResourceManager.GetString(key, culture);
            }
        }
    }
}
