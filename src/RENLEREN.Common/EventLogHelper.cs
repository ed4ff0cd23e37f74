using System;
using System.Diagnostics;
using System.Text.RegularExpressions;


namespace RENLEREN.Common
{
    public class EventLogHelper
    {
        static string defaultLogName = "RENLEREN";
        /// <summary>
        /// The process name without a trailing ".exe", matched in any case. For example,
        /// "Servico.EXE" becomes "Servico".
        /// </summary>
        static string defaultLogSource = Regex.Replace(AppDomain.CurrentDomain.FriendlyName, @"\.exe$", "", RegexOptions.IgnoreCase);

        public string LogName { get; set; }
        public string LogSource { get; set; }

        /// <summary>
        /// Inicia com o LogName padrão e o LogSource como o nome do executavel atual
        /// </summary>
        public EventLogHelper()
        {
            LogName = defaultLogName;
            LogSource = defaultLogSource;
        }

        /// <summary>
        /// Inicia com o LogName padrão e utiliza o logSource passado
        /// </summary>
        /// <param name="logSource">Nome do LogSource</param>
        public EventLogHelper(string logSource)
        {
            LogName = defaultLogName;
            LogSource = logSource;
        }

        /// <summary>
        /// Inicia com o logName e o logSource passado
        /// </summary>
        /// <param name="logName">Nome do LogName</param>
        /// <param name="logSource">Nome do LogSource</param>
        public EventLogHelper(string logName, string logSource)
        {
            LogName = logName;
            LogSource = logSource;
        }

        /// <summary>
        /// Grava um log no log de eventos com o LogName e o LogSource desta instância
        /// </summary>
        /// <param name="message">Mensagem que será escrito no log</param>
        /// <param name="entryType">Tipo de entrada do log</param>
        public void WriteLog(string message, EventLogEntryType entryType)
        {
            // Uses this instance's LogName and LogSource, which every constructor sets.
            WriteLog(LogName, LogSource, message, entryType);
        }

        /// <summary>
        /// Grava um log no log de eventos com os padrões do EventLogHelper (LogName padrão e LogSource é o nome do arquivo
        /// executável)
        /// </summary>
        /// <param name="message">Mensagem que será escrito no log</param>
        /// <param name="entryType">Tipo de entrada do log</param>
        public static void WriteLogUsingAppName(string message, EventLogEntryType entryType)
        {
            // Static, so no instance is needed. It writes to the default log under the executable
            // name.
            WriteLog(defaultLogName, defaultLogSource, message, entryType);
        }

        /// <summary>
        /// Grava um log no log de eventos, utilizando o LogName padrão e o logSource passado
        /// </summary>
        /// <param name="logSource">Nome do LogSource</param>
        /// <param name="message">Mensagem que será escrito no log</param>
        /// <param name="entryType">Tipo de entrada do log</param>
        public static void WriteLog(string logSource, string message, EventLogEntryType entryType)
        {
            WriteLog(defaultLogName, logSource, message, entryType);
        }

        /// <summary>
        /// Grava no log de eventos
        /// </summary>
        /// <param name="logName">Nome do LogName</param>
        /// <param name="logSource">Nome do LogSource</param>
        /// <param name="message">Mensagem que será escrito no log</param>
        /// <param name="entryType">Tipo de entrada do log</param>
        public static void WriteLog(string logName, string logSource, string message, EventLogEntryType entryType)
        {
            // SourceExists and CreateEventSource need administrative rights. A new source is
            // registered under logName. A SecurityException from them is not caught here.
            try
            {
                // Para evitar duplicação ao criar um event log
                if (!EventLog.SourceExists(logSource))
                {
                    EventLog.CreateEventSource(logSource, logName);
                }

                // Writing through this instance throws ArgumentException when logSource is already
                // registered under a log other than logName.
                EventLog eventLog = new EventLog(logName) { Source = logSource };

                // On ArgumentException the fallback writes by source alone, so the entry lands in
                // whatever log the source is registered to.
                eventLog.WriteEntry(message, entryType);
            }
            catch (ArgumentException)
            {
                // Tratamento de exceção que pode ocorrer quando a aplicação tem previlégio insuficiente para gravar no log
                EventLog.WriteEntry(logSource, message, entryType);
            }
        }
    }
}
