using System;
using System.Collections.Generic;

namespace RENLEREN.Logging
{
    /// <summary>
    /// Mutable record of one log event. Every property can be changed after construction.
    /// </summary>
    public class LogEntry
    {
        /// <summary>
        /// Propriedade do tipo de entrada de log
        /// </summary>
        public LogEntryType Type { get; set; }

        /// <summary>
        /// Propriedade da data e hora da mensagem de log
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Propriedade da Origem do Log
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Propriedade da Categoria do Log
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Propriedade do Identificador do Log
        /// </summary>
        public short ID { get; set; }

        /// <summary>
        /// Propriedade que contém o tempo decorrido para realizar a operação
        /// </summary>
        public TimeSpan? ElapsedTime { get; set; }

        /// <summary>
        /// Propriedade que contém a mensagem de log
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Propriedade que contém os detalhes da mensagem de log
        /// </summary>
        public string Details { get; set; }

        /// <summary>
        /// Propriedade que contém o stackTrace
        /// </summary>
        public string StackTrace { get; internal set; }

        /// <summary>
        /// Internal, like the StackTrace setter, so only code inside this assembly can set these
        /// values.
        /// </summary>
        internal bool? AddStackTrace { get; set; }

        /// <summary>
        /// Propriedade que contém os objetos dos logs
        /// </summary>
        public Dictionary<string, object> Data { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Construtor default
        /// </summary>
        public LogEntry()
        {
            // The timestamp is local time taken when the entry is created, not when a writer
            // outputs it. Here Type keeps its enum default and Message stays null until set.
            this.DateTime = System.DateTime.Now;
        }

        /// <summary>
        /// Construtor:
        /// Instancia um objeto da classe LogEntry.
        /// </summary>
        /// <param name="type">Tipo de entrada do log</param>
        /// <param name="message">Mensagem de log</param>
        public LogEntry(LogEntryType type, string message)
        {
            Type = type;
            Message = message;
            DateTime = System.DateTime.Now;
        }
    }
}
