/*
 * Exposes three on/off switches, each read from the configuration on every access, with false when
 * the key is missing.
 */
using AvalancheX;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Modes of the installation, read from the configuration.
    /// </summary>
    public static class Settings
    {
        public static bool BELSADEXMode => ApplicationContext.ConfigurationManager.GetValue<bool>("BELSADEXMode", false);

        public static bool GPDMode => ApplicationContext.ConfigurationManager.GetValue<bool>("GPDMode", false);

        public static bool TyreServiceMode => ApplicationContext.ConfigurationManager.GetValue<bool>("TyreServiceMode", false);
    }
}
