using AvalancheX;

namespace VELVITO.Library.Core
{
    /// <summary>
    /// The language of the signed-in user, from the configuration.
    /// </summary>
    public static class LanguageSupport
    {
        public static string GetLanguageCode()
        {
            return ApplicationContext.ConfigurationManager.GetValue("LanguageCode", "cs");
        }
    }
}
