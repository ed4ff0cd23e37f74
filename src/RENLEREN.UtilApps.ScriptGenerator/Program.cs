/*
 * Entry point that makes sure the per-user settings folder exists, points Settings at settings.xml
 * inside it and loads it before starting the form.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace RENLEREN.UtilApps.ScriptGenerator
{
    static class Program
    {
        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var settingsFolder = Path.Combine(Environment.GetFolderPath(
              Environment.SpecialFolder.ApplicationData),
              "RENLEREN", "ScriptGenerator");
            // The folder must exist before settings can be saved there. CreateDirectory does
            // nothing when it already exists.
            Directory.CreateDirectory(settingsFolder);
            Settings.FileName = Path.Combine(settingsFolder,
                "settings.xml");
            // Settings are loaded before the form is built, so its Shown handler reads the stored
            // values.
            Settings.Load();
            Application.Run(new GeradorScriptUpgrade());
        }
    }
}
