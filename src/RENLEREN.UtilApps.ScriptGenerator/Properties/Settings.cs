/*
 * Keeps one per-user setting, LastDirectory, through ApplicationSettingsBase; Default returns a
 * single synchronized instance, and the value is stored under the key "LastDirectory" with an
 * empty string as its default.
 */
using System.Configuration;

namespace RENLEREN.UtilApps.ScriptGenerator.Properties
{
    /// <summary>
    /// Configurações do usuário (último diretório usado nas caixas de diálogo "...").
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LastDirectory
        {
            get { return (string)this["LastDirectory"]; }
            set { this["LastDirectory"] = value; }
        }
    }
}
