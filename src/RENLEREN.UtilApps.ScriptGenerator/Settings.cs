using System.IO;
using RENLEREN.Common;

namespace RENLEREN.UtilApps.ScriptGenerator
{
    /// <summary>
    /// Configurações da janela (origem, codificação, opções), gravadas em XML no arquivo FileName.
    /// </summary>
    public class Settings : SerializableBaseType<Settings>
    {
        public enum SourceTypes
        {
            File,
            Directory
        }

        public static string FileName { get; set; }

        public static Settings Current { get; private set; } = new Settings();

        public SourceTypes Source { get; set; }
        public string SourceEncoding { get; set; }
        public string SourcePath { get; set; }
        public bool JoinOnly { get; set; }
        public bool SearchAllDirectories { get; set; }

        /// <summary>
        /// Lê as configurações de FileName; se o arquivo não existir ou não puder ser lido, usa as configurações padrão.
        /// </summary>
        public static void Load()
        {
            // Current is always replaced and never left null: a missing file or a failed read both
            // fall back to a fresh Settings.
            Settings settings;
            Current = File.Exists(FileName) && LoadFromFile(FileName, out settings) ? settings : new Settings();
        }

        /// <summary>
        /// Writes to the static FileName, so FileName has to be set before Save, and before Load as
        /// well.
        /// </summary>
        public void Save()
        {
            SaveToFile(FileName);
        }
    }
}
