using System.Globalization;
using System.Resources;

namespace DesktopErrorFinder.LanguageResource
{
    /// <summary>
    /// Names of languages and language variants from this library's resources, in the current UI culture.
    /// </summary>
    public static class LocalizationProvider
    {
        private static readonly ResourceManager Resources = new ResourceManager(typeof(LocalizationProvider));

        /// <summary>
        /// The key itself where no resource names it.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            return Resources.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }
    }
}
