/*
 * Moves scanned files whose names are 44-digit access keys from a source directory into per-period
 * subfolders of a destination directory, recording each key in the comprovanteescaneado table.
 * Start validates the settings, lists files with allowed extensions, and for each one checks the
 * table, parses the key to get its AnoMes subfolder, clears any same-named target and moves the
 * file. The insert and the move share one transaction on the connection context, and Abort sets a
 * flag that Start checks between files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using RENLEREN.Common;
using RENLEREN.Common.DAL;
using RENLEREN.Common.DAL.ComandoSql;
using RENLEREN.Common.Sefaz;

namespace RENLEREN.VoucherPublisher.Core
{
    public class MoveScanFile
    {
        /// <summary>
        /// Loaded from the "default" configuration; it holds the transaction that spans the insert
        /// and the file move, and its log flags are set by the second constructor.
        /// </summary>
        private ConnectionContext connectionContext;
        /// <summary>
        /// Anchored at both ends, so only names made of exactly 44 digits match; for example
        /// "123.pdf" or a 44-digit name with a suffix is skipped.
        /// </summary>
        private Regex regexChaveAcesso;
        /// <summary>
        /// Set by Abort and read by Start before each file, so a run stops only between files,
        /// never during a move.
        /// </summary>
        private bool cancel;

        public string SourceDirectory { get; set; }
        public string DestinyDirectory { get; set; }
        public string[] FileExtensions { get; set; }

        public MoveScanFile()
        {
            this.connectionContext = ConnectionContext.LoadFromConfig("default");
            this.regexChaveAcesso = new Regex(@"^\d{44}$");
        }

        public MoveScanFile(bool enableDebugLog, bool enableSqlLog, bool enableErrorLog) : this()
        {
            // These assignments run after the parameterless constructor has loaded the context.
            this.connectionContext.LogFile.DebugLog = enableDebugLog;
            this.connectionContext.LogFile.SqlLog = enableSqlLog;
            this.connectionContext.LogFile.ErrorLog = enableErrorLog;
        }

        /// <summary>
        /// Checks the settings in order and stops at the first problem, logging it. The destination
        /// is only checked for being set, not for existing, because Start creates its subfolders as
        /// needed.
        /// </summary>
        public bool Validate()
        {
            if (string.IsNullOrEmpty(this.SourceDirectory))
            {
                LogProvider.LogAtual.AddMensagem("Diretório de origem não especificado.", TipoMensagemLog.ERROR);
                return false;
            }

            if (!Directory.Exists(this.SourceDirectory))
            {
                LogProvider.LogAtual.AddMensagem(string.Format("Diretório de origem especificado não existe: {0}", this.SourceDirectory), TipoMensagemLog.ERROR);
                return false;
            }

            if (string.IsNullOrEmpty(this.DestinyDirectory))
            {
                LogProvider.LogAtual.AddMensagem("Diretório de destino não especificado.", TipoMensagemLog.ERROR);
                return false;
            }

            if (this.FileExtensions == null || !this.FileExtensions.Any())
            {
                LogProvider.LogAtual.AddMensagem("As extenções permitidas não foram especificadas.", TipoMensagemLog.ERROR);
                return false;
            }

            return true;
        }

        public void Start()
        {
            // Clearing the flag here discards any Abort made before this run began.
            this.cancel = false;

            if (!this.Validate())
                return;

            LogProvider.LogAtual.AddMensagem(string.Format("Iniciando processamento do diretório {0}", this.SourceDirectory), TipoMensagemLog.Info);

            string subFolder, fileDestiny;
            IEnumerable<string> files;

            try
            {
                // ToList forces the enumeration now, so a missing or unreadable directory fails
                // inside this try and not later in the loop.
                files = Directory.EnumerateFiles(this.SourceDirectory).Where(allowedFileExtension).ToList();
            }
            catch(Exception ex)
            {
                this.addLog(ex);
                return;
            }

            LogProvider.LogAtual.AddMensagem(string.Format("{0} arquivo(s) encontrado(s).", files.Count()), TipoMensagemLog.Info);

            foreach (string file in files)
            {
                bool fileAlreadyMoved = false;
                if (cancel)
                {
                    // The flag is reset so the next Start call is not cancelled at once.
                    cancel = false;
                    return;
                }

                var fileInfo = new FileInfo(file);

                LogProvider.LogAtual.AddMensagem(string.Format("Verificando arquivo {0}", fileInfo.Name), TipoMensagemLog.Info);

                // The file name without its extension is the access key, so "x/1234…(44
                // digits).pdf" yields the 44-digit key.
                string chaveAcesso = Path.GetFileNameWithoutExtension(fileInfo.Name);
                if (this.regexChaveAcesso.IsMatch(chaveAcesso))
                {
                    try
                    {
                        // A key already in the table still gets its file moved, but no new row is
                        // inserted and no transaction is opened.
                        if (this.fileMovedPreviously(chaveAcesso))
                            fileAlreadyMoved = true;
                    }
                    catch (Exception e)
                    {
                        this.addLog(e, "Erro ao verificar se a chave de acesso já havia sido importada");
                        continue;
                    }

                    // Parsing the key gives AnoMes, which names the destination subfolder; a key
                    // the parser rejects skips the file and leaves it in place.
                    var chave = new ChaveAcessoDocumentoEletronico();
                    try
                    {
                        chave.CarregarChaveAcesso(chaveAcesso);
                    }
                    catch (Exception ex)
                    {
                        this.addLog(ex, string.Format("Não foi possível deserializar a chave de acesso {0}.", chaveAcesso));
                        continue;
                    }

                    subFolder = Path.Combine(this.DestinyDirectory, chave.AnoMes);
                    fileDestiny = Path.Combine(subFolder, Path.GetFileName(fileInfo.Name));

                    try
                    {
                        if (!Directory.Exists(subFolder))
                            Directory.CreateDirectory(subFolder);

                        // An existing file with the same name is deleted before the move, since
                        // File.Move fails if the target exists.
                        if (File.Exists(fileDestiny))
                        {
                            LogProvider.LogAtual.AddMensagem("Já existe um arquivo de mesmo nome no diretório destino. Ele será sobrescrito", TipoMensagemLog.Info);
                            File.Delete(fileDestiny);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.addLog(ex);
                        continue;
                    }
                    try
                    {
                        // The row is inserted before the move and committed only after it
                        // succeeds, so a failed move rolls back the insert and the key can be
                        // retried on a later run.
                        if (!fileAlreadyMoved)
                        {
                            this.connectionContext.BeginTransaction();
                            this.saveDB(chaveAcesso);
                        }
                        File.Move(fileInfo.FullName, fileDestiny);
                        if (!fileAlreadyMoved)
                            this.connectionContext.CommitTransaction();

                        LogProvider.LogAtual.AddMensagem(string.Format("Arquivo {0} movido com sucesso.", fileInfo.Name), TipoMensagemLog.Info);
                    }
                    catch(Exception ex)
                    {
                        // Rollback is only called when a transaction was opened, matching the same
                        // fileAlreadyMoved check above.
                        if (!fileAlreadyMoved)
                            this.connectionContext.RollbackTransaction();

                        this.addLog(ex);
                    }
                }
            }
        }

        public void Abort()
        {
            this.cancel = true;
        }

        /// <summary>
        /// Writes to both the application log and the Windows event log. A supplied message takes
        /// the place of the authorization hint; the exception text and inner exception are always
        /// added.
        /// </summary>
        private void addLog(Exception ex, string additionalMessage = null)
        {
            var strbuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(additionalMessage))
            {
                strbuilder.AppendLine(additionalMessage);
                LogProvider.LogAtual.AddMensagem(additionalMessage, TipoMensagemLog.ERROR);
            }

            else if(ex is UnauthorizedAccessException)
            {
                strbuilder.AppendLine("Falha de autorização. Talvez o usuário não possua as permissões necessárias para executar o serviço.");
                LogProvider.LogAtual.AddMensagem("Falha de autorização. Talvez o usuário não possua as permissões necessárias para executar o serviço.", TipoMensagemLog.ERROR);
            }

            strbuilder.AppendLine(string.Format("{0}\t{1}", ex.Message, ex.InnerException));
            LogProvider.LogAtual.AddMensagem(string.Format("{0}\t{1}", ex.Message, ex.InnerException), TipoMensagemLog.ERROR);

            EventLogHelper.WriteLogUsingAppName(strbuilder.ToString(), System.Diagnostics.EventLogEntryType.Error);
        }

        /// <summary>
        /// Used as the filter on the listing. A "*" entry allows every file; otherwise the
        /// extension is compared without its dot and ignoring case, so "scan.PDF" matches "pdf",
        /// and a file with no extension matches only an empty entry.
        /// </summary>
        private bool allowedFileExtension(string fileName)
        {
            if (this.FileExtensions.Contains("*"))
                return true;

            bool allowed = false;
            string fileExtension = Path.GetExtension(fileName).Replace(".", "");
            foreach (string ext in this.FileExtensions)
            {
                if (string.Equals(ext, fileExtension, StringComparison.InvariantCultureIgnoreCase))
                {
                    allowed = true;
                    break;
                }
            }
            return allowed;
        }

        /// <summary>
        /// Runs on the shared connection context, so it joins the transaction that Start opened
        /// before calling it.
        /// </summary>
        private void saveDB(string chaveAcesso)
        {
            var insert = new Insert("renlerenshare", "comprovanteescaneado");
            insert.Colunas.AddWithValue("chaveacesso", DbType.String, chaveAcesso);

            var db = new DataProvider(this.connectionContext);
            db.ExecuteNonQuery(insert.ToString());
        }

        /// <summary>
        /// Counts rows for the key; any count above zero means it was already recorded. Start only
        /// calls this for names that matched the 44-digit pattern.
        /// </summary>
        private bool fileMovedPreviously(string chaveAcesso)
        {
            string strCommand = string.Format("SELECT COUNT(1) FROM renlerenshare.comprovanteescaneado WHERE chaveacesso='{0}';", chaveAcesso);
            var db = new DataProvider(this.connectionContext);
            var result = RENLEREN.Common.DAL.BancoDados.Cast.ToInt32(db.ExecuteScalar(strCommand));
            return result > 0;
        }
    }
}
