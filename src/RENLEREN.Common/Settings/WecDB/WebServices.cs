/*
 * Defines settings objects for application-wide and per-user options, split into Web and Win
 * variants that share base classes, plus a static provider that hands out one instance of each.
 * The app settings carry three web service addresses with property-grid metadata.
 * WecDBWinUserSettings adds import options, a command history and a recent user name. Each
 * provider property creates its object on first read and merges stored values into it through
 * MergeFile. SaveUserSettings writes back only the user settings that have been loaded.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Web.Configuration;

using WecDB = RENLEREN.Common.Settings.WecDB;
namespace RENLEREN.Common.Settings.WecDB
{
    #region Criação dos SettingsProviders
    public abstract class WecDBBaseAppSettings : CommonAppSettings
    {
        /// <summary>
        /// DisplayName, Category, Description and Browsable control how the property appears in a
        /// PropertyGrid. DefaultValue does not set the value, so the constructor assigns it.
        /// </summary>
        [DisplayName("Url de WSAdm.Authentication")]
        [DefaultValue("http://services.example/wsadm/Authentication.asmx")]
        [Category("Web Services")]
        [Browsable(true)]
        [Description("Endereço do Web Service responsável pela autenticação remota. Utilizado por desenvoldores e consultores RENLEREN.")]
        public string WSAdm_AuthenticationUrl { get; set; }

        [DefaultValue("http://services.example/wsadm/Distribution.asmx")]
        [Description("Endereço do Web Service responsável pela distribuição de conteúdo, tais como os avisos da página inicial do site, disponibilizado pela RENLEREN.")]
        [Category("Web Services")]
        [Browsable(true)]
        [DisplayName("Url de WSAdm.Distribution")]
        public string WSAdm_DistributionUrl { get; set; }

        [DisplayName("Url de WSAdm.Maintenance")]
        [DefaultValue("http://services.example/wsadm/Maintenance.asmx")]
        [Browsable(true)]
        [Description("Endereço do Web Service com diversos recursos de manutenção do sistema. Utilizado por desenvoldores e consultores RENLEREN.")]
        [Category("Web Services")]
        public string WSAdm_Maintenance { get; set; }


        /// <summary>
        /// Assigns the same addresses as the DefaultValue attributes, so a new object starts with
        /// them. XmlSerializer leaves out any that still equal their default when saving.
        /// </summary>
        public WecDBBaseAppSettings() : base()
        {

            // WSAdm
            WSAdm_AuthenticationUrl = "http://services.example/wsadm/Authentication.asmx";
            WSAdm_DistributionUrl = "http://services.example/wsadm/Distribution.asmx";
            WSAdm_Maintenance = "http://services.example/wsadm/Maintenance.asmx";
        }
    }

    public abstract class WecDBBaseUserSettings : CommonUserSettings
    {
        protected WecDBBaseUserSettings()
        {
        }
    }

    public class WecDBWinUserSettings : WecDBBaseUserSettings
    {
        private WecDBAdvancedXmlImportSettings _advancedXmlImport;
        private List<string> _SqlCommandHistory;

        [Browsable(false)]
        public WecDBAdvancedXmlImportSettings AdvancedXmlImport
        {
            // Created on first read, so callers and the serializer never get null; assigning null
            // only resets it to a new default object at the next read.
            get
            {
                if (_advancedXmlImport == null)
                    _advancedXmlImport = new WecDBAdvancedXmlImportSettings();
                return _advancedXmlImport;
            }
            set
            {
                _advancedXmlImport = value;
            }
        }

        /// <summary>
        /// Serialized as a SqlCommandHistory element holding one SqlCommand element per entry; the
        /// getter supplies an empty list when none is set.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("SqlCommand")]
        [Browsable(false)]
        [System.Xml.Serialization.XmlArray("SqlCommandHistory")]
        public List<string> SqlCommandHistory
        {
            get
            {
                if (_SqlCommandHistory == null)
                    _SqlCommandHistory = new List<string>();
                return _SqlCommandHistory;
            }
            set
            {
                _SqlCommandHistory = value;
            }
        }

        [Browsable(false)]
        public string RecentUserName { get; set; }

        public WecDBWinUserSettings()
            : base()
        {
        }
    }

    public class WecDBAdvancedXmlImportSettings
    {
        /// <summary>
        /// Starting values are both import flags false, ReplaceActionConsulta 1 and the other two
        /// replace actions 2; Directory stays null until set.
        /// </summary>
        public WecDBAdvancedXmlImportSettings()
        {
            this.ImportBrowseDinamico = false;
            this.ImportFormDinamico = false;
            this.ReplaceActionConsulta = 1;
            this.ReplaceActionBrowseDinamico = 2;
            this.ReplaceActionFormDinamico = 2;
        }
        public string Directory { get; set; }
        public bool ImportBrowseDinamico { get; set; }
        public bool ImportFormDinamico { get; set; }
        public int ReplaceActionConsulta { get; set; }
        public int ReplaceActionBrowseDinamico { get; set; }
        public int ReplaceActionFormDinamico { get; set; }
    }

    public class WecDBWebUserSettings : WecDBBaseUserSettings
    {
        public WecDBWebUserSettings()
            : base()
        {
        }
    }

    public class WecDBWebAppSettings : WecDBBaseAppSettings
    {
        public WecDBWebAppSettings()
            : base()
        {
        }
    }

    public class WecDBWinAppSettings : WecDBBaseAppSettings
    {
        public WecDBWinAppSettings()
            : base()
        {
        }
    }

    /// <summary>
    /// Each of the four settings objects is loaded on first access, and the same instance is
    /// returned afterwards; nothing here reloads it.
    /// </summary>
    public static class WecDBSettingProvider
    {
        private static WecDBWebAppSettings _webAppSettings;
        private static WecDBWebUserSettings _webUserSettings;
        private static WecDBWinAppSettings _winAppSettings;
        private static WecDBWinUserSettings _winUserSettings;

        public static WecDBWebAppSettings WebAppSettings
        {
            get
            {
                if (_webAppSettings == null)
                    LoadWebAppSettings();
                return _webAppSettings;
            }
        }

        public static WecDBWebUserSettings WebUserSettings
        {
            get
            {
                if (_webUserSettings == null)
                    LoadWebUserSettings();
                return _webUserSettings;
            }
        }

        public static WecDBWinAppSettings WinAppSettings
        {
            get
            {
                if (_winAppSettings == null)
                    LoadWinAppSettings();
                return _winAppSettings;
            }
        }

        public static WecDBWinUserSettings WinUserSettings
        {
            get
            {
                if (_winUserSettings == null)
                    LoadWinUserSettings();
                return _winUserSettings;
            }
        }

        /// <summary>
        /// Creates the object with its constructor defaults, then MergeFile from the base class
        /// overlays stored values; the other three loaders do the same for their types.
        /// </summary>
        private static void LoadWinAppSettings()
        {
            if (_winAppSettings == null)
                _winAppSettings = new WecDBWinAppSettings();

            _winAppSettings.MergeFile();
        }

        private static void LoadWinUserSettings()
        {
            if (_winUserSettings == null)
                _winUserSettings = new WecDBWinUserSettings();

            _winUserSettings.MergeFile();
        }

        private static void LoadWebAppSettings()
        {
            if (_webAppSettings == null)
                _webAppSettings = new WecDBWebAppSettings();

            _webAppSettings.MergeFile();
        }

        private static void LoadWebUserSettings()
        {
            if (_webUserSettings == null)
                _webUserSettings = new WecDBWebUserSettings();

            _webUserSettings.MergeFile();
        }

        /// <summary>
        /// Salva as configurações olobais do usuário
        /// </summary>
        public static void SaveUserSettings()
        {
            // App settings are not saved here, and a user settings object that was never read is
            // skipped rather than created.
            if (_webUserSettings != null)
                _webUserSettings.SaveFile();
            if (_winUserSettings != null)
                _winUserSettings.SaveFile();
        }
    }
    #endregion
}
