/*
 * Holds database connection and logging settings, stored as XML in the common application data
 * directory and described for a property grid through System.ComponentModel attributes.
 * Construction sets defaults and creates the file if it is missing. MergeFile then passes this
 * instance and the stored file to Serializacao.Merge.
 */
using System.ComponentModel;
using System.IO;
namespace RENLEREN.Common.Settings {
    public class CommonUserSettings : BaseObject {
        public const string FileName = "LocalUserSettings.xml";

        /// <summary>
        /// Category groups the connection properties in a property grid, and DisplayName shows a
        /// Portuguese label instead of the property name.
        /// </summary>
        [Category("Conexão com Banco de Dados")]
        [Browsable(true), DisplayName("Servidor")]
        [Description("Informe o IP ou nome do servidor de banco de dados do sistema RENLEREN WecDB.")]
        [DefaultValue("localhost")]
        public string DBServer { get; set; }

        /// <summary>
        /// The default port 5432 is also assigned in the constructor, since DefaultValue sets
        /// nothing by itself.
        /// </summary>
        [Category("Conexão com Banco de Dados")]
        [Browsable(true), DisplayName("Porta")]
        [Description("Informe a porta do banco de dados do sistema RENLEREN WecDB.")]
        [DefaultValue(5432)]
        public int DBPort { get; set; }

        [Browsable(true), DisplayName("Nome do Banco")]
        [Category("Conexão com Banco de Dados")]
        [Description("Informe o nome do banco de dados do sistema RENLEREN WecDB.")]
        [DefaultValue("renleren")]
        public string DBName { get; set; }

        [Browsable(true), DisplayName("Usuário")]
        [Category("Conexão com Banco de Dados")]
        [Description("Informe o usuário de acesso ao banco de dados do sistema RENLEREN WecDB.")]
        [DefaultValue("postgres")]
        public string DBUserName { get; set; }

        /// <summary>
        /// PasswordPropertyText masks the value when shown in a property grid.
        /// </summary>
        [Browsable(true), DisplayName("Senha")]
        [Category("Conexão com Banco de Dados")]
        [Description("Informe a senha do usuário de acesso ao banco de dados do sistema RENLEREN WecDB.")]
        [PasswordPropertyText(true)]
        [DefaultValue("")]
        public string DBUserPassword { get; set; }

        /// <summary>
        /// Log switches: SQL and debug logging start off, error logging starts on.
        /// </summary>
        [Category("Diagnóstico")]
        [Browsable(true), DisplayName("Habilitar log de SQL")]
        [Description("Se habilitado, a aplicação vai gerar no arquivo de log todos os comandos SQL executados. O arquivo de log fica na pasta [Raiz]\\Log")]
        [DefaultValue(false)]
        public bool SqlLog { get; set; }

        [Category("Diagnóstico")]
        [Browsable(true), DisplayName("Habilitar log de Erros")]
        [Description("Se habilitado, a aplicação vai gerar no arquivo de log os detalhes dos erros ocorridos. O arquivo de log fica na pasta [Raiz]\\Log")]
        [DefaultValue(true)]
        public bool ErrorLog { get; set; }

        [Category("Diagnóstico")]
        [Browsable(true), DisplayName("Habilitar log de Depuração")]
        [Description("Se habilitado, a aplicação vai gerar no arquivo de log informações úteis para depurãção do programador. O arquivo de log fica na pasta [Raiz]\\Log")]
        [DefaultValue(false)]
        public bool DebugLog { get; set; }

        /// <summary>
        /// ReadOnly marks the path as display-only. It is static and built from
        /// Ambiente.CommonAppDataDirectory and FileName, so all instances share one file.
        /// </summary>
        [Category("Geral")]
        [Browsable(true), DisplayName("Caminho do Arquivo")]
        [Description("Caminho completo do arquivo de configuração.")]
        [ReadOnly(true)]
        public static string Path {
            get {
                return System.IO.Path.Combine(Ambiente.CommonAppDataDirectory, FileName);
            }
        }

        /// <summary>
        /// DefaultValue attributes only describe defaults to designers and set nothing, so each
        /// value is assigned here to match them before any file is read.
        /// </summary>
        public CommonUserSettings() {
            DBServer = "localhost";
            DBPort = 5432;
            DBName = "renleren";
            DBUserName = "postgres";
            DBUserPassword = "";
            SqlLog = false;
            DebugLog = false;
            ErrorLog = true;
            // Creates the file holding these defaults on first use, so a following MergeFile finds
            // it.
            if (!File.Exists(CommonUserSettings.Path)) {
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
