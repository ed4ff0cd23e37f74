using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace RENLEREN.Logging
{
    /// <summary>
    /// Sends entries to its writers and keeps their AutoFlush in step with its own; the static
    /// members act on the manager returned by the current provider.
    /// </summary>
    public class LogManager
    {
        /// <summary>
        /// Atributos da classe LogManager
        /// </summary> 
        private readonly Func<ILogWriter, LogEntryType, bool> _filter;
        /// <summary>
        /// Created lazily by GetLogProvider and used only while LogProvider is null.
        /// </summary>
        private static ILogProvider _defaultLogProvider;

        /// <summary>
        /// Propriedade DefaultSource
        /// </summary>
        public string DefaultSource { get; set; }

        /// <summary>
        /// Propriedade DefaultCategory
        /// </summary>
        public string DefaultCategory { get; set; }

        /// <summary>
        /// Atributos da classe LogManager
        /// </summary>
        private readonly List<ILogWriter> _logWriters = new List<ILogWriter>();

        /// <summary>
        /// Returns the live list. Writers added here do not receive the manager's AutoFlush value
        /// until that value next changes.
        /// </summary>
        public List<ILogWriter> LogWriters
        {
            get
            {
                return _logWriters;
            }
        }

        /// <summary>
        /// Determina se a descarga de mensagens pendentes nos dispositivos é realizada quando houver uma nova mensagem de log
        /// </summary>
        private bool _autoFlush = true;

        public bool AutoFlush
        {
            get
            {
                return _autoFlush;
            }
            set
            {
                // Detecta alterações em AutoFlush
                if (_autoFlush != value)
                {
                    // Writers are updated only when the value changes, so a writer set differently
                    // keeps its own setting until then.
                    _autoFlush = value;

                    // Aplica o novo valor de AutoFlush a todos os WriteLogs
                    foreach (ILogWriter log in _logWriters)
                        log.AutoFlush = value;
                }
            }
        }

        /// <summary>
        /// Construtor:
        /// Instancia um objeto da classe LogManager.
        /// </summary>
        public LogManager()
        {
        }

        /// <summary>
        /// Construtor:
        /// Instancia um objeto da classe LogManager com filtros de informações que serão gravados nos Logs.
        /// </summary>
        /// <param name="filter">Função ou método que será aplicado como um filtro</param>
        public LogManager(Func<ILogWriter, LogEntryType, bool> filter)
        {
            // With a custom filter, the writer list starts empty and writers must be added through
            // LogWriters.
            this._filter = filter;
        }

        /// <summary>
        /// Construtor:
        /// Instancia um objeto da classe LogManager com um gravador de log ou com um conjunto de gravadores de log
        /// </summary>
        /// <param name="logWriter">Formatador de dados do log</param>
        public LogManager(params ILogWriter[] logWriter)
        {
            // This constructor keeps the default filter.
            _logWriters.AddRange(logWriter);
        }

        /// <summary>
        /// Adiciona uma entrada simplificada de log para os Writers associados
        /// </summary>
        /// <param name="entryType">Tipo de entrada de log</param>
        /// <param name="message">Mensagem da entrada de log</param>
        /// <param name="source">Identifica origem do evento</param>
        /// <param name="id">Identificador da ocorrência</param>
        /// <param name="category">Categoria da ocorrência</param>
        /// <param name="details">Detalhes da entrada de log</param>
        /// <param name="addStackTrace">Controle automático de SateckTrace</param>
        /// <param name="elapsedTime">Tempo decorrido na operação</param>
        public void AddEntry(LogEntryType entryType, string message, string source = null, short id = 0, string category = null, string details = null, bool? addStackTrace = null, TimeSpan? elapsedTime = null)
        {
            // Every overload builds a LogEntry and goes through AddEntry(LogEntry).
            AddEntry(new LogEntry() { Type = entryType, Message = message, Source = source, ID = id, Category = category, Details = details, AddStackTrace = addStackTrace, ElapsedTime = elapsedTime });
        }

        /// <summary>
        /// Adiciona uma entrada de log de exceção de sistema para os Writers associados
        /// </summary>
        /// <param name="ex">Exceção</param>
        /// <param name="source">Identifica origem do evento</param>
        /// <param name="id">Identificador da ocorrência</param>
        /// <param name="category">Categoria da ocorrência</param>
        public void AddException(Exception ex, string source = null, short id = 0, string category = null)
        {
            StringBuilder sbDetails = new StringBuilder();
            ParseException(ex, sbDetails);

            // Message holds the parsed chain of the exception and its inner exceptions, Details
            // holds ex.ToString(), and the exception itself is kept in Data under "exception".
            AddEntry(new LogEntry() { Type = LogEntryType.Error, Message = sbDetails.ToString(), Source = source, ID = id, Category = category, Details = ex.ToString(), Data = new Dictionary<string, object>() { { "exception", ex } } });
        }

        /// <summary>
        /// Adiciona uma entrada de log para os Writers associados
        /// </summary>
        /// <param name="entry"></param>
        public void AddEntry(LogEntry entry)
        {
            // The same LogEntry instance goes to every matching writer, and its Source, Category
            // and StackTrace are changed in place.
            try
            {
                // Coloca valores default nos campos que estão vazios
                if (entry.Source == null)
                    entry.Source = DefaultSource;

                // Only null is replaced by the defaults; an empty Source or Category is kept as
                // given.
                if (entry.Category == null)
                    entry.Category = DefaultCategory;

                // Popula StackTrace
                entry.StackTrace = GetStackTrace();

                // Adiciona a entrada de log em cada WriteLog que atenda ao filtro
                foreach (ILogWriter log in _logWriters)
                    if (Filter(log, entry.Type))
                        log.AddEntry(entry);
            }
            catch (Exception)
            {
                // Suprime erros pois erros de inclusão de mensagem de erro estariam gerando loop infinito de exceção
            }
        }

        /// <summary>
        /// Adiciona uma entrada de log de erro para os Writers associados
        /// </summary>
        /// <param name="message">Mensagem da entrada de log</param>
        /// <param name="source">Identifica origem do evento</param>
        /// <param name="id">Identificador da ocorrência</param>
        /// <param name="category">Categoria da ocorrência</param>
        /// <param name="details">Detalhes do erro</param>
        /// <param name="addStackTrace"></param>
        public void AddError(string message, string source = null, short id = 0, string category = null, string details = null, bool? addStackTrace = null)
        {
            AddEntry(LogEntryType.Error, message, source, id, category, details, addStackTrace);
        }

        /// <summary>
        /// Adiciona uma entrada de log de depuração para os Writers associados
        /// </summary>
        /// <param name="message">Mensagem da entrada de log</param>
        /// <param name="source">Identifica origem do evento</param>
        /// <param name="id">Identificador da ocorrência</param>
        /// <param name="category">Categoria da ocorrência</param>
        /// <param name="details">Detalhes do erro</param>
        public void AddDebug(string message, string source = null, short id = 0, string category = null, string details = null)
        {
            AddEntry(LogEntryType.Debug, message, source, id, category, details);
        }

        /// <summary>
        /// Adiciona uma entrada de log de informação para os Writers associados
        /// </summary>
        /// <param name="message">Mensagem da entrada de log</param>
        /// <param name="source">Identifica origem do evento</param>
        /// <param name="id">Identificador da ocorrência</param>
        /// <param name="category">Categoria da ocorrência</param>
        /// <param name="details">Detalhes do erro</param>
        public void AddInfo(string message, string source = null, short id = 0, string category = null, string details = null)
        {
            AddEntry(LogEntryType.Info, message, source, id, category, details);
        }

        /// <summary>
        /// Adiciona uma entrada de log de aviso para os Writers associados
        /// </summary>
        /// <param name="message">Mensagem da entrada de log</param>
        /// <param name="source">Identifica origem do evento</param>
        /// <param name="id">Identificador da ocorrência</param>
        /// <param name="category">Categoria da ocorrência</param>
        /// <param name="details">Detalhes do erro</param>
        public void AddWarn(string message, string source = null, short id = 0, string category = null, string details = null)
        {
            AddEntry(LogEntryType.Warning, message, source, id, category, details);
        }

        /// <summary>
        /// Adiciona uma entrada de log de SQL para os Writers associados
        /// </summary>
        /// <param name="message">Mensagem da entrada de log</param>
        /// <param name="source">Identifica origem do evento</param>
        /// <param name="id">Identificador da ocorrência</param>
        /// <param name="category">Categoria da ocorrência</param>
        /// <param name="details">Detalhes do erro</param>
        /// <param name="elapsedTime">Tempo decorrido para realizar a operação</param>
        public void AddSql(string message, string source = null, short id = 0, string category = null, string details = null, TimeSpan? elapsedTime = null)
        {
            // Only the SQL helper passes elapsedTime on.
            AddEntry(LogEntryType.Sql, message, source, id, category, details, null, elapsedTime);
        }

        /// <summary>
        /// Método que faz o adicionamento das informações de filtro dos logs
        /// </summary>
        /// <param name="log"></param>
        /// <param name="entryType"></param>
        /// <returns></returns>
        private bool Filter(ILogWriter log, LogEntryType entryType)
        {
            // A custom filter replaces the default one completely.
            var filter = _filter ?? DefaultFilter;
            return filter(log, entryType);
        }

        /// <summary>
        /// Método que faz a comparação e adição de filtros dos logs
        /// </summary>
        /// <param name="logWriter"></param>
        /// <param name="entryType"></param>
        /// <returns></returns>
        private bool DefaultFilter(ILogWriter logWriter, LogEntryType entryType)
        {
            // A null writer never passes. All lets every type through; otherwise the writer's flag
            // for the entry type must be set. For example, Error | Warning passes only errors and
            // warnings, and None passes nothing.
            if (logWriter != null && (logWriter.Filter.HasFlag(LogEntryTypeFilter.All)
            || entryType == LogEntryType.Debug && logWriter.Filter.HasFlag(LogEntryTypeFilter.Debug)
            || entryType == LogEntryType.Error && logWriter.Filter.HasFlag(LogEntryTypeFilter.Error)
            || entryType == LogEntryType.Info && logWriter.Filter.HasFlag(LogEntryTypeFilter.Info)
            || entryType == LogEntryType.Sql && logWriter.Filter.HasFlag(LogEntryTypeFilter.Sql)
            || entryType == LogEntryType.Warning && logWriter.Filter.HasFlag(LogEntryTypeFilter.Warning)))
                return true;
            return false;
        }


        /// <summary>
        /// Descarrega todas as entradas de log pendentes
        /// </summary>
        public void Flush()
        {
            // Runs over the live list; a writer that throws stops the writers after it from
            // flushing.
            _logWriters.ForEach(x => x.Flush());
        }

        /// <summary>
        /// Obtém o StackTrace sem informaçõe de log
        /// </summary>
        /// <returns></returns>
        private string GetStackTrace()
        {
            // Pega o stack trace
            IEnumerable<string> lines = Environment.StackTrace.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None).Reverse();

            // Remove as linhas referentes ao controle de Log
            int skip = 0;
            // Environment.StackTrace lists the innermost frame first, so after reversing, the loop
            // counts the outer frames up to the first LogManager frame. For example, reversed
            // [Main, Caller, LogManager.AddEntry, ...] gives skip 2, and the result is
            // "Caller\r\nMain". Without any LogManager frame, the whole trace is kept.
            foreach (string line in lines)
            {
                if (line.Contains("RENLEREN.Logging.LogManager"))
                    break;
                skip++;
            }

            // Retorna o stack trace formatado
            return String.Join("\r\n", lines.Take(skip).Reverse());
        }


        #region Static_Methods

        /// <summary>
        /// Gets or sets the global application LogProvider.If not set, an instance of a default LogProvider is created.
        /// </summary>
        public static ILogProvider LogProvider { get; set; }

        /// <summary>
        /// Obtém ou define o LogManager atual
        /// </summary>
        public static LogManager Current
        {
            get
            {
                // Each access asks the provider again; with the default provider the result
                // depends on the current session or call context.
                return GetLogProvider().Get();
            }
            set
            {
                GetLogProvider().Set(value);
            }
        }

        /// <summary>
        /// Retorna uma linha de separação com traços
        /// </summary>
        /// <returns></returns>
        private string GetMinorSeparator()
        {
            // 70 characters, the same width that GetLabelSeparator aims for.
            return new string('-', 70);
        }

        /// <summary>
        /// Retorna uma linha de separação com uma mensagem
        /// </summary>
        /// <param name="labelText">Mesngem de destaque</param>
        /// <returns></returns>
        private string GetLabelSeparator(string labelText)
        {
            // Reserva espaço para o labelText mais 2 caracteres
            int qtChars = 70 - labelText.Length - 2;

            // divide qtChars pela metade e arredonda a parte decimal para baixo
            qtChars = qtChars / 2;

            // Se a linha ficar muito pequena, trata como linha normal e não insere labelText
            if (qtChars < 1)
                return labelText;

            // A 10-character label gives (70 - 10 - 2) / 2 = 29 stars on each side, 70 in total;
            // an odd remainder makes the line one character shorter. Labels of 67 characters or
            // more are returned alone.
            return new string('*', qtChars) + " " + labelText + " " + new string('*', qtChars);
        }

        /// <summary>
        /// Faz o parsing das exceções
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="sbDetails"></param>
        private void ParseException(Exception ex, StringBuilder sbDetails)
        {
            // The first exception's full ToString is written once; then each level of the
            // InnerException chain gets its type, message, source and Data pairs, with a dashed
            // line between levels.
            Exception currentEx = ex;
            int index = 0;

            while (currentEx != null)
            {
                // Flatten merges nested AggregateExceptions; the walk then follows InnerException,
                // which is only the first inner exception, so the others are not listed as
                // separate levels.
                if (currentEx is AggregateException)
                    currentEx = ((AggregateException)currentEx).Flatten();

                if (index > 0)
                    sbDetails.AppendLine(GetMinorSeparator());

                if (index == 0)
                    sbDetails.AppendLine(currentEx.ToString());

                sbDetails.AppendLine();
                sbDetails.AppendLine(String.Format("[{0}]", currentEx.GetType()));
                sbDetails.AppendLine();
                sbDetails.AppendLine("   Message:\t" + currentEx.Message);
                sbDetails.AppendLine("   Source:\t" + currentEx.Source);

                if (currentEx.Data != null && currentEx.Data.Count > 0)
                    foreach (object key in currentEx.Data.Keys)
                        sbDetails.AppendLine(String.Format("   {0}:\t{1}", key, currentEx.Data[key]));

                currentEx = currentEx.InnerException;
                index++;
            }
        }

        /// <summary>
        /// Método que registra eventos de log de forma estática de acordo com o tipo da mensagem de log de entrada
        /// </summary>
        /// <param name="entryType"></param>
        /// <param name="message"></param>
        /// <param name="source"></param>
        /// <param name="id"></param>
        /// <param name="category"></param>
        /// <param name="details"></param>
        /// <param name="addStackTrace"></param>
        public static void Enter(LogEntryType entryType, string message, string source = null, short id = 0, string category = null, string details = null, bool? addStackTrace = null)
        {
            // Every static helper acts on Current, which is looked up again on each call.
            Current.AddEntry(entryType, message, source, id, category, details, addStackTrace);
        }

        /// <summary>
        /// Método que registra eventos de log de forma estática para erros
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="source"></param>
        /// <param name="id"></param>
        /// <param name="category"></param>
        public static void EnterException(Exception ex, string source = null, short id = 0, string category = null)
        {
            Current.AddException(ex, source, id, category);
        }

        /// <summary>
        /// Método que registra eventos de log de forma estática
        /// </summary>
        /// <param name="entry"></param>
        public static void Enter(LogEntry entry)
        {
            Current.AddEntry(entry);
        }

        /// <summary>
        /// Gera uma entrada de log de erro do sistema
        /// </summary>
        /// <param name="message"></param>
        /// <param name="source"></param>
        /// <param name="id"></param>
        /// <param name="category"></param>
        /// <param name="details"></param>
        public static void Error(string message, string source = null, short id = 0, string category = null, string details = null)
        {
            Current.AddError(message, source, id, category, details);
        }

        /// <summary>
        /// Registra uma mensagem de depuração do sistema
        /// </summary>
        /// <param name="message"></param>
        /// <param name="source"></param>
        /// <param name="id"></param>
        /// <param name="category"></param>
        /// <param name="details"></param>
        public static void Debug(string message, string source = null, short id = 0, string category = null, string details = null)
        {
            Current.AddDebug(message, source, id, category, details);
        }

        /// <summary>
        /// Registra uma mensagem informativa do sistema
        /// </summary>
        /// <param name="message"></param>
        /// <param name="source"></param>
        /// <param name="id"></param>
        /// <param name="category"></param>
        /// <param name="details"></param>
        public static void Info(string message, string source = null, short id = 0, string category = null, string details = null)
        {
            Current.AddInfo(message, source, id, category, details);
        }

        /// <summary>
        /// Registra uma mensagem de aviso do sistema
        /// </summary>
        /// <param name="message"></param>
        /// <param name="source"></param>
        /// <param name="id"></param>
        /// <param name="category"></param>
        /// <param name="details"></param>
        public static void Warn(string message, string source = null, short id = 0, string category = null, string details = null)
        {
            Current.AddWarn(message, source, id, category, details);
        }

        /// <summary>
        /// Registra uma mensagem de SQL do sistema
        /// </summary>
        /// <param name="message"></param>
        /// <param name="source"></param>
        /// <param name="id"></param>
        /// <param name="category"></param>
        /// <param name="details"></param>
        /// <param name="elapsedTime"></param>
        public static void Sql(string message, string source = null, short id = 0, string category = null, string details = null, TimeSpan? elapsedTime = null)
        {
            Current.AddSql(message, source, id, category, details, elapsedTime);
        }

        /// <summary>
        /// Método que Flush todas as entradas de log de forma estática
        /// </summary>
        public static void FlushCurrent()
        {
            Current.Flush();
        }

        /// <summary>
        /// Método que define o AutoFlush do sistema de forma estática
        /// </summary>
        /// <param name="autoFlush"></param>
        public static void SetAutoFlush(bool autoFlush)
        {
            // Turning AutoFlush on first flushes the entries queued while it was off, so they are
            // not held until the next entry.
            if (Current.AutoFlush != autoFlush && autoFlush)
                FlushCurrent();
            Current.AutoFlush = autoFlush;
        }

        /// <summary>
        /// Obtém a instância de ILogProvider. Se a propriedade LogProvider foi setada, retorna LogProvider. Caso contrário, 
        /// cria (uma única vez) uma instância padrão de DefaultLogProvider e retorna este valor.
        /// </summary>
        /// <returns></returns>
        private static ILogProvider GetLogProvider()
        {
            // An explicitly set LogProvider always wins over the default.
            if (LogProvider != null)
                return LogProvider;
            // When threads race, CompareExchange keeps the first instance stored; any other new
            // instance is discarded, and every caller returns the stored one.
            if (_defaultLogProvider == null)
                System.Threading.Interlocked.CompareExchange(ref _defaultLogProvider, new DefaultLogProvider(), null);

            return _defaultLogProvider;
        }

        #endregion
    }
}
