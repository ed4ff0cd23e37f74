/*
 * Describes a table, a query, a connection string name and pairs of table and query column names,
 * kept as XML. Path is the application directory, optionally extended by the
 * SecuritySettingsDirectory app setting. Load deserializes that file or, when it is missing,
 * returns a fresh instance whose Found is false; unlike the other settings, nothing creates the
 * file.
 */
using System.Collections.Generic;
using System.IO;
using System.Configuration;
using System.Xml.Serialization;

namespace RENLEREN.Common.Settings {
    public class SecuritySettings : BaseObject {
        public const string FileName = "SecuritySettings.xml";

        public string Tabela { get; set; }

        public string Query { get; set; }

        public string ConnectioStringName { get; set; }

        /// <summary>
        /// Serializes as a Colunas element with one Coluna child per pair, each pair held in
        /// ColunaTabela and ColunaQuery attributes.
        /// </summary>
        [XmlArray("Colunas")]
        [XmlArrayItem("Coluna")]
        public SecuritySettingsColumnCollection Colunas { get; set; }

        /// <summary>
        /// Not stored in the file: the constructor sets it from whether Path exists at construction
        /// time, not from whether anything was read.
        /// </summary>
        [XmlIgnore]
        public bool Found { get; set; }

        public static string Path {
            get {
                string path = Ambiente.AppDirectory;
                // A relative setting such as "Config" yields
                // AppDirectory\Config\SecuritySettings.xml; an absolute one replaces AppDirectory,
                // because Path.Combine keeps a rooted second path.
                if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["SecuritySettingsDirectory"])) {
                    path = System.IO.Path.Combine(path, ConfigurationManager.AppSettings["SecuritySettingsDirectory"]);
                }
                return System.IO.Path.Combine(path, FileName);
            }
        }

        public SecuritySettings() {
            this.Found = File.Exists(SecuritySettings.Path);
        }

        public void SaveFile() {
            Serializacao.SerializeAndSave(this, Path);
        }

        public static SecuritySettings Load() {
            if (File.Exists(Path)) {
                return Serializacao.DeSerializeByPath<SecuritySettings>(Path);
            }
            return new SecuritySettings();
        }
    }

    public class SecuritySettingsColumn {
        [XmlAttribute()]
        public string ColunaTabela { get; set; }
        [XmlAttribute()]
        public string ColunaQuery { get; set; }
    }

    public class SecuritySettingsColumnCollection : List<SecuritySettingsColumn> {
        public void Add(string colunaTabela, string colunaQuery) {
            this.Add(new SecuritySettingsColumn() { ColunaTabela = colunaTabela, ColunaQuery = colunaQuery });
        }
    }
}
