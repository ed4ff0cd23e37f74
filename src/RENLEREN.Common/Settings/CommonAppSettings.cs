/*
 * Holds application-wide settings, the data provider name with default Npgsql, in an XML file in
 * the application directory.
 */
using System.IO;
namespace RENLEREN.Common.Settings {
    public class CommonAppSettings : BaseObject {
        public const string FileName = "LocalApplicationSettings.xml";
        public string ProviderName { get; set; }
        [System.ComponentModel.Browsable(false)]
        public static string Path {
            get {
                return System.IO.Path.Combine(Ambiente.AppDirectory, FileName);
            }
        }
        /// <summary>
        /// The first construction writes the defaults when the file is missing; MergeFile then
        /// passes this instance and the file to Serializacao.Merge.
        /// </summary>
        public CommonAppSettings() {
            ProviderName = "Npgsql";
            if (!File.Exists(CommonAppSettings.Path)) {
                SaveFile();
            }
        }
        public void SaveFile() {
            Serializacao.SerializeAndSave(this, Path);
        }
        public void MergeFile() {
            if (File.Exists(Path)) {
                Serializacao.Merge(this, Path);
            }
        }
    }
}
