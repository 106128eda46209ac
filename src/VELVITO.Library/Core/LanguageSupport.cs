using AvalancheX;

namespace VELVITO.Library.Core
{
    /// <summary>
    /// The user's language, read from the configuration.
    /// </summary>
    public static class LanguageSupport
    {
        public static int GetIDLanguage() => ApplicationContext.ConfigurationManager.GetValue<int>("IDLanguage", 1);
    }
}
