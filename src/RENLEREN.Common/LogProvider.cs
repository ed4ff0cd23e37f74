/*
 * Writes timestamped text entries to a log file, with SQL, ERROR and DEBUG entries written only
 * when their kind is enabled. A kind is enabled by an override set on the instance, otherwise by
 * appSettings when Ambiente.IsAspNetApp is true, otherwise by the user settings. The file is set
 * up by the string constructor, SetupLog or SetLog, or else by the first AddMensagem while any
 * kind is enabled. Creating the file writes a header banner. Writes from every instance share one
 * static lock, and LogAtual supplies a process-wide default instance.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text.RegularExpressions;

namespace RENLEREN.Common
{
    public class LogProvider
    {
        /// <summary>
        /// Per-instance overrides for the three log kinds. Null makes the matching property fall
        /// back to configuration, so setting a property fixes its value for this instance only.
        /// </summary>
        private bool? _sqlLog;
        private bool? _errorLog;
        private bool? _debugLog;

        public ModeloLog Modelo { get; set; }

        private FileInfo logFile;
        private static readonly object logLock = new object();
        public FileInfo LogFile { get { return logFile; } set { logFile = value; } }

        /// <summary>
        /// Reads the ModeloLog appSetting. Anything other than exactly "1" or "2", including a
        /// missing key, becomes "2", which Enum.Parse reads as that numeric value of ModeloLog.
        /// </summary>
        public static ModeloLog ModeloPadrao
        {
            get
            {
                string modelo = ConfigurationManager.AppSettings["ModeloLog"] ?? "";
                if (!Regex.IsMatch(modelo, @"^(1|2)$"))
                {
                    modelo = "2";
                }
                return (ModeloLog)Enum.Parse(typeof(ModeloLog), modelo);
            }
        }

        /// <summary>
        /// Precedence is the value set on this instance, then the SqlLog appSetting when
        /// Ambiente.IsAspNetApp is true, then the user setting. Convert.ToBoolean gives false for a
        /// missing key but throws for text that is not a boolean. DebugLog and ErrorLog follow the
        /// same pattern with their own keys.
        /// </summary>
        public bool SqlLog
        {
            get
            {
                var enabled = false;

                if (this._sqlLog != null)
                {
                    enabled = (bool)this._sqlLog;
                }
                else if (Ambiente.IsAspNetApp)
                {
                    enabled = Convert.ToBoolean(ConfigurationManager.AppSettings["SqlLog"]);
                }
                else
                {
                    enabled = Settings.SettingsProvider.User.SqlLog;
                }

                return enabled;
            }
            set
            {
                this._sqlLog = value;
            }
        }

        public bool DebugLog
        {
            get
            {
                var enabled = false;

                if (this._debugLog != null)
                {
                    enabled = (bool)this._debugLog;
                }
                else if (Ambiente.IsAspNetApp)
                {
                    enabled = Convert.ToBoolean(ConfigurationManager.AppSettings["DebugLog"]);
                }
                else
                {
                    enabled = Settings.SettingsProvider.User.DebugLog;
                }

                return enabled;
            }
            set
            {
                this._debugLog = value;
            }
        }

        public bool ErrorLog
        {
            get
            {
                var enabled = false;

                if (this._errorLog != null)
                {
                    enabled = (bool)this._errorLog;
                }
                else if (Ambiente.IsAspNetApp)
                {
                    enabled = Convert.ToBoolean(ConfigurationManager.AppSettings["ErrorLog"]);
                }
                else
                {
                    enabled = Settings.SettingsProvider.User.ErrorLog;
                }

                return enabled;
            }
            set
            {
                this._errorLog = value;
            }
        }

        /// <summary>
        /// True when any of the three kinds is enabled; Criar, SetupLog and AddMensagem use it to
        /// avoid creating a file when nothing would be logged.
        /// </summary>
        public bool LogAtivo { get { return this.SqlLog || this.DebugLog || this.ErrorLog; } }

        public LogProvider()
        {
            this.Modelo = ModeloPadrao;
        }

        public LogProvider(string pDiretorioRelativo) : this()
        {
            this.SetupLog(pDiretorioRelativo);
        }

        /// <summary>
        /// Only records the path, unlike the string constructor; creating the file is left to Criar
        /// or CriarSeNaoExistir.
        /// </summary>
        public LogProvider(FileInfo pLogFile)
        {
            this.Modelo = ModeloPadrao;
            this.logFile = pLogFile;
        }

        public void CriarSeNaoExistir()
        {
            CriarSeNaoExistir(this.logFile);
        }

        public void Criar()
        {
            // Does nothing, not even the null check on LogFile, when no log kind is enabled.
            if (!this.LogAtivo)
            {
                return;
            }

            if (this.logFile == null)
            {
                throw new ArgumentNullException("Não foi possível criar o log pois a propriedade \"LogFile\" não foi alimentada.");
            }

            // The folder is created first because StreamWriter does not create missing
            // directories.
            string diretorio = new FileInfo(logFile.FullName).Directory.FullName;
            if (!Directory.Exists(diretorio))
            {
                Directory.CreateDirectory(diretorio);
            }

            {
                try
                {
                    // Opened with append set to false, so an existing file is truncated and starts
                    // over with the banner.
                    StreamWriter objStreamWriter = new StreamWriter(this.logFile.FullName, false);
                    objStreamWriter.WriteLine("/*" + new string('*', 120));
                    objStreamWriter.WriteLine("RENLEREN.NET");
                    objStreamWriter.WriteLine("");
                    objStreamWriter.WriteLine(string.Format("Data/Hora: {0}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")));
                    objStreamWriter.WriteLine(new string('*', 120) + "*/");
                    objStreamWriter.WriteLine("");
                    objStreamWriter.Flush();
                    objStreamWriter.Close();
                }
                catch (Exception ex)
                {
                    // Rethrows as a plain Exception whose text carries the path, the message and
                    // the inner exception; the original exception object is not attached.
                    throw new Exception(string.Format("({0})\t{1}\t{2}", logFile.FullName, ex.Message, ex.InnerException));
                }
            }
        }

        /// <summary>
        /// With pOverwrite true, the file is recreated through this instance's Criar, which honours
        /// its overrides. With false, the static CriarSeNaoExistir builds a fresh LogProvider whose
        /// LogAtivo comes from configuration only, and it writes the banner only when the file is
        /// missing.
        /// </summary>
        public void SetLog(FileInfo pLogFile, bool pOverwrite)
        {
            this.logFile = pLogFile;

            if (pOverwrite)
            {
                this.Criar();
            }
            else
            {
                this.CriarSeNaoExistir();
            }
        }

        public void SetupLog(string pDiretorioRelativo)
        {
            // One file per day: the name is the current date as yyyy-MM-dd.log, placed under
            // Ambiente.AppDirectory in pDiretorioRelativo, or in "Log" when that is null.
            string logName = DateTime.Now.ToString("yyyy-MM-dd") + ".log";

            // A NullReferenceException while building the path or creating the file is swallowed,
            // which can leave the instance without a usable file; AddMensagem then retries setup
            // on its next call.
            try
            {
                if (this.LogAtivo)
                {
                    logFile = new FileInfo(Path.Combine(Ambiente.AppDirectory, pDiretorioRelativo ?? "Log", logName));
                    this.CriarSeNaoExistir();
                }
            }
            catch (NullReferenceException)
            {

            }            
        }

        public void AddMensagem(string pComentarios, string pMensagem, TipoMensagemLog pTipoMsg)
        {
            // When the file does not exist yet, setup runs with the default "Log" folder,
            // replacing any path already set on this instance, such as one given to the FileInfo
            // constructor.
            if (!this.Existe())
            {
                if (this.LogAtivo)
                {
                    this.SetupLog("Log");
                }
                else
                {
                    return;
                }
            }

            // Each of the three kinds is dropped when its flag is off; any other TipoMensagemLog
            // value passes through and is written with no prefix.
            if (pTipoMsg == TipoMensagemLog.SQL && !this.SqlLog)
            {
                return;
            }
            else if (pTipoMsg == TipoMensagemLog.ERROR && !this.ErrorLog)
            {
                return;
            }
            else if (pTipoMsg == TipoMensagemLog.DEBUG && !this.DebugLog)
            {
                return;
            }

            // Any failure while writing, including a null logFile, is swallowed here; exceptions
            // raised earlier by setup are outside this catch.
            try
            {
                // The static lock serialises writes to the file from every LogProvider in the
                // process. The writer is opened in append mode for each entry and disposed
                // afterwards.
                lock (logLock)
                using (StreamWriter objStreamWriter = new StreamWriter(logFile.FullName, true))
                {
                    lock (objStreamWriter)
                    {
                        if (pMensagem != null)
                        {
                            // Strips only trailing CRLF pairs: for example "a\r\n\r\n" becomes
                            // "a", while a trailing lone "\n" stays.
                            pMensagem = Regex.Replace(pMensagem, @"(\r\n)+$", "");
                        }

                        switch (pTipoMsg)
                        {
                            case TipoMensagemLog.SQL:
                                pMensagem = "SQL: " + pMensagem;
                                break;

                            case TipoMensagemLog.ERROR:
                                pMensagem = "ERROR: " + pMensagem;
                                break;

                            case TipoMensagemLog.DEBUG:
                                pMensagem = "DEBUG: " + pMensagem;
                                break;
                        }

                        // Modelo1 writes a block made of a "-- " timestamp line, an optional
                        // COMMENT line, the message and a blank line.
                        if (this.Modelo == ModeloLog.Modelo1)
                        {
                            string hora = "-- " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                            objStreamWriter.WriteLine(hora);
                            if (!string.IsNullOrEmpty(pComentarios))
                            {
                                objStreamWriter.WriteLine("COMMENT: " + pComentarios);
                            }
                            objStreamWriter.WriteLine(pMensagem);
                            objStreamWriter.WriteLine("");
                        }
                        else
                        {
                            // The other layout writes one tab-separated line per entry, starting
                            // with the timestamp. A comment, when given, gets its own line, and
                            // newlines and tabs inside the message become spaces so each entry
                            // stays on one line.
                            string pre = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "\t";
                            if (!string.IsNullOrEmpty(pComentarios))
                            {
                                objStreamWriter.WriteLine(pre + pComentarios);
                            }
                            objStreamWriter.WriteLine(pre + pMensagem.Replace("\n", " ").Replace("\r", " ").Replace("\t", " "));
                        }

                        objStreamWriter.Flush();
                        objStreamWriter.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void AddMensagem(string pMensagem, TipoMensagemLog pTipoMsg)
        {
            AddMensagem("", pMensagem, pTipoMsg);
        }

        /// <summary>
        /// True only when a path is set and that file exists on disk at the time of the call.
        /// </summary>
        public bool Existe()
        {
            if (this.logFile != null && File.Exists(this.logFile.FullName))
                return true;

            return false;
        }

        /// <summary>
        /// Throws when no file is given; otherwise writes the banner only if the file is missing,
        /// through Criar on a fresh instance.
        /// </summary>
        public static void CriarSeNaoExistir(FileInfo pLogFile)
        {
            if (pLogFile == null)
            {
                throw new ArgumentNullException("Não foi possível criar o log pois a propriedade \"LogFile\" não foi alimentada.");
            }

            if (!File.Exists(pLogFile.FullName))
            {
                Criar(pLogFile);
            }
        }

        public static void Criar(FileInfo pLogFile)
        {
            LogProvider log = new LogProvider(pLogFile);
            log.Criar();
        }

        private static LogProvider _logAtual;

        public static LogProvider LogAtual
        {
            get
            {
                // Created on first read with the parameterless constructor, so it starts with no
                // file. Its first AddMensagem sets one up under "Log" when logging is enabled.
                return _logAtual ?? (_logAtual = new LogProvider());
            }
            set
            {
                _logAtual = value;
            }
        }
    }
}
