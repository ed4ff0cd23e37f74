/*
 * Queues log entries and appends them as fixed-width text lines to a file whose name is requested
 * through NeedFileName at each flush. AddEntry enqueues under WriteLock and, with AutoFlush,
 * flushes at once. Flush raises NeedFileName, returns with the entries still queued when FileName
 * is empty, and otherwise drains the queue into the file under the same lock. When the folder is
 * missing, it creates the folder and retries. FormatEntry builds each line, and in Full mode
 * GetHeader is written first into an empty file.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace RENLEREN.Logging
{
    public class TextFileLogWriter : LogWriterBase
    {

        /// <summary>
        /// When true, line breaks in Message start new lines indented to the message column; when
        /// false they become three spaces.
        /// </summary>
        private readonly bool _showMessageLineBreaks;
        private readonly TextFileLogMode _mode;

        /// <summary>
        /// Read on every Flush, so changing it, directly or from the NeedFileName handler,
        /// redirects later writes.
        /// </summary>
        public string FileName { get; set; }
        public event EventHandler NeedFileName;

        public TextFileLogWriter(TextFileLogMode mode) : this(mode, Encoding.Default)
        {
        }

        public TextFileLogWriter(TextFileLogMode mode, Encoding encoding) : this(mode, encoding, false)
        {
        }

        /// <summary>
        /// Shared by AddEntry and Flush so enqueueing and draining the queue do not interleave.
        /// </summary>
        private readonly object WriteLock = new object(); 

        private readonly Queue<LogEntry> _entries = new Queue<LogEntry>();

        private readonly Encoding _encoding = Encoding.Default;

        /// <summary>
        /// Matches the first character of each line (Multiline), letting Replace prefix every
        /// details or stack trace line with four spaces; completely empty lines stay as they are.
        /// </summary>
        private readonly Regex rgIndentDetails = new Regex("^(.)", RegexOptions.Multiline | RegexOptions.Compiled);

        public TextFileLogWriter(TextFileLogMode mode, Encoding encoding, bool showMessageLineBreaks)
        {
            _mode = mode;
            _encoding = encoding;
            _showMessageLineBreaks = showMessageLineBreaks;
        }

        public override void AddEntry(LogEntry entry)
        {
            lock (WriteLock)
                _entries.Enqueue(entry);

            if (AutoFlush)
                Flush();
        }

        public override void Flush()
        {
            // Só gravar se tiver nome de arquivo
            if (!OnNeedFileName())
                return;

            lock (WriteLock)
            {
                // Tenta gravar; se o diretório não existir, cria o diretório e tenta novamente
                while (true)
                {
                    // StreamWriter in append mode creates the file when missing; a BaseStream
                    // length of 0 therefore marks a new or empty file, so the header is written
                    // once per file.
                    try
                    {
                        // Ao gravar cria um novo arquivo caso não exista
                        using (StreamWriter sw = new StreamWriter(FileName, true, _encoding))
                        {
                            // Se for a primeira vez que está escrevendo o arquivo, grava o cabeçalho
                            if (_mode == TextFileLogMode.Full && sw.BaseStream.Length == 0)
                                sw.WriteLine(GetHeader());

                            // Grava todas as entradas pendentes
                            while (_entries.Count > 0)
                                sw.WriteLine(FormatEntry(_entries.Dequeue()));

                            // Fecha o arquivo
                            sw.Close();
                        }

                        // Sai da rotina caso consiga gravar no diretório
                        return;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        // Tenta criar o diretório caso não exista
                        Directory.CreateDirectory(Path.GetDirectoryName(this.FileName));
                    }
                }
            }
        }

        /// <summary>
        /// Column widths set the message indent: Full gives 19+2+7+2+20+2+24+2+5+2+15+2 = 102
        /// characters before the message, Basic 19+2+7+2 = 30.
        /// </summary>
        protected virtual string FormatEntry(LogEntry entry)
        {
            if (entry == null)
                return "";

            StringBuilder sbMessage = new StringBuilder();

            sbMessage.AppendFormat("{0:yyyy-MM-dd HH:mm:ss}", entry.DateTime);
            sbMessage.Append("  ");

            // RPad cuts values longer than the width and shows null or empty as "--"; "Warning"
            // fills all 7 characters exactly.
            sbMessage.Append(FormatHelper.RPad(entry.Type.ToString(), 7, ' '));
            sbMessage.Append("  ");

            if (_mode == TextFileLogMode.Full)
            {
                sbMessage.Append(FormatHelper.RPad(entry.Source, 20, ' '));
                sbMessage.Append("  ");

                sbMessage.Append(FormatHelper.RPad(entry.Category, 24, ' '));
                sbMessage.Append("  ");

                // An ID of 0 is passed as null and therefore shown as "--".
                sbMessage.Append(FormatHelper.RPad(entry.ID == 0 ? null : entry.ID.ToString(), 5, ' '));
                sbMessage.Append("  ");

                // For example 1500 ms prints as "1.5 sec"; longer results are cut at 15
                // characters.
                sbMessage.Append(FormatHelper.RPad(entry.ElapsedTime == null ? null : FormatElapsedTime((TimeSpan)entry.ElapsedTime), 15, ' '));
                sbMessage.Append("  ");
            }


            // Cria a string de quebra de linhas e executa a quebra de linhas da mensagem
            int indentSize = sbMessage.Length;
            // Tabs become three spaces and carriage returns are removed, so only "\n" marks a line
            // break below.
            string txtMessage = entry.Message.Replace("\t", "   ").Replace("\r", "");

            if (_showMessageLineBreaks)
                txtMessage = txtMessage.Replace("\n", "\r\n" + new String(' ', indentSize));
            else
                txtMessage = txtMessage.Replace("\n", "   ");

            sbMessage.Append(txtMessage);


            if (_mode == TextFileLogMode.Full)
            {
                // Mostra detalhes
                if (!string.IsNullOrEmpty(entry.Details))
                {
                    sbMessage.Append("\r\n");
                    sbMessage.Append(rgIndentDetails.Replace(entry.Details.Trim(new[] { ' ', '\t', '\r', '\n' }), "    $1"));
                    sbMessage.Append("\r\n");
                }

                // Mostra stack trace se for erro e a callstack ainda não está contida nos detalhes da exceção e se o writelog permitir
                if (entry.AddStackTrace == true || (entry.AddStackTrace == null && entry.Type == LogEntryType.Error && (entry.Details == null || !entry.Details.Contains(entry.StackTrace))))
                {
                    // The stack trace is shown when AddStackTrace is true, or when it is unset for
                    // an Error entry whose details do not already contain it; false suppresses it.
                    sbMessage.Append("\r\n");
                    sbMessage.Append(rgIndentDetails.Replace(entry.StackTrace.Trim(new[] { ' ', '\t', '\r', '\n' }), "    $1"));
                    sbMessage.Append("\r\n");
                }
            }

            return sbMessage.ToString();
        }

        /// <summary>
        /// Column titles use the same widths as FormatEntry's Full layout, so the header lines up
        /// with the entries; Flush writes it only in Full mode.
        /// </summary>
        protected virtual string GetHeader()
        {
            StringBuilder sbMessage = new StringBuilder();

            sbMessage.Append(FormatHelper.RPad("Data/Hora", 19, ' '));
            sbMessage.Append("  ");

            sbMessage.Append(FormatHelper.RPad("Tipo", 7, ' '));
            sbMessage.Append("  ");

            sbMessage.Append(FormatHelper.RPad("Origem", 20, ' '));
            sbMessage.Append("  ");

            sbMessage.Append(FormatHelper.RPad("Categoria", 24, ' '));
            sbMessage.Append("  ");

            sbMessage.Append(FormatHelper.RPad("ID", 5, ' '));
            sbMessage.Append("  ");

            sbMessage.Append(FormatHelper.RPad("Tempo", 15, ' '));
            sbMessage.Append("  ");

            sbMessage.AppendLine("Mensagem");
            sbMessage.Append(new String('=', 235));

            return sbMessage.ToString();
        }

        public static TextFileLogWriter CreateNew(string folder, TextFileLogMode mode = TextFileLogMode.Full)
        {
            TextFileLogWriter wr = new TextFileLogWriter(mode);

            wr.NeedFileName += delegate (object sender, EventArgs e)
            {
                // The name is recomputed from the current date on every flush, so writes after
                // midnight go to a new file.
                string fileName = Path.Combine(folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log");

                ((TextFileLogWriter)sender).FileName = fileName;
            };

            return wr;
        }

        /// <summary>
        /// Returns whether a file name is available; without a handler, a FileName set directly is
        /// used, and when none is set Flush writes nothing.
        /// </summary>
        protected virtual bool OnNeedFileName()
        {
            if (NeedFileName != null)
            {
                NeedFileName(this, new EventArgs());
            }

            return !String.IsNullOrEmpty(FileName);
        }

        /// <summary>
        /// Formata o tempo decorrido
        /// </summary>
        /// <param name="elapsedTime"></param>
        /// <returns></returns>
        private string FormatElapsedTime(TimeSpan elapsedTime)
        {
            // Below 1000 ms the value is shown in msec and below 60000 in seconds, otherwise in
            // minutes: 90000 ms gives "1.5 min"; the decimal separator follows the current
            // culture.
            double totalMilliseconds = elapsedTime.TotalMilliseconds;
            if (totalMilliseconds < 1000)
                return String.Format("{0} msec", totalMilliseconds);
            else if (totalMilliseconds >= 1000 && totalMilliseconds < 60000)
                return String.Format("{0} sec", (totalMilliseconds / 1000));
            else
                return String.Format("{0} min", (totalMilliseconds / 60000));
        }
    }
}
