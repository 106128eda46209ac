using System.Globalization;
using AvalancheX;

namespace VELVITO.Library.Core
{
    /// <summary>
    /// The language of the current user: its code from the UI culture, its id from the configuration ("IDLanguage").
    /// </summary>
    public static class LanguageSupport
    {
        public static string GetLanguageCode() => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        public static int GetIDLanguage() => ApplicationContext.ConfigurationManager.GetValue<int>("IDLanguage", int.MinValue);
    }
}
