using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RENLEREN.Logging
{
    /// <summary>
    /// Queues entries and writes them to the Windows event log on Flush, or immediately when
    /// AutoFlush is on.
    /// </summary>
    public class EventLogWriter : LogWriterBase
    {
        private readonly String _logName;
        private readonly Queue<LogEntry> _entries = new Queue<LogEntry>();

        public EventLogWriter()
        {
        }

        public EventLogWriter(string logName) : this()
        {
            _logName = logName;
        }
        
        /// <summary>
        /// Adiciona as informações do log de entrada à lista de entradas de logs
        /// </summary>
        /// <param name="entry">Informação do log de entrada que será adicionada à lista de entradas de log</param>
        public override void AddEntry(LogEntry entry)
        {
            _entries.Enqueue(entry);
            
            if (AutoFlush)
                Flush();
        }

        /// <summary>
        /// Faz a descarga de todas as entradas de log pendentes
        /// </summary>
        public override void Flush()
        {
            // Entries are written in arrival order and each is removed from the queue before it is
            // written.
            while (_entries.Count > 0)
                WriteEntry(_entries.Dequeue());
        }

        /// <summary>
        /// Escreve o log de entrada nos dispositivos de armazenagem de log
        /// </summary>
        /// <param name="entry">Log que será gravado nos dispositivos de armazenamento de log</param>
        private void WriteEntry(LogEntry entry)
        {
            string source = entry.Source;
            // Debug maps to SuccessAudit, Error and Warning map to their own types, and Sql and
            // Info map to Information.
            EventLogEntryType type = entry.Type == LogEntryType.Debug ? EventLogEntryType.SuccessAudit : (entry.Type == LogEntryType.Error ? EventLogEntryType.Error : (entry.Type == LogEntryType.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information));
            string message = entry.Message;

            if (!string.IsNullOrEmpty(entry.Details))
                message = message + Environment.NewLine + Environment.NewLine + entry.Details.Trim(new[] { '\r', '\n', '\t', ' ' });

            // For errors, the stack trace is added unless Details already contains it, so it is
            // not printed twice.
            if (entry.Type == LogEntryType.Error)
            {
                if (entry.Details == null || !entry.Details.Contains(entry.StackTrace ?? string.Empty))
                    message = message + Environment.NewLine + Environment.NewLine + entry.StackTrace;
            }

            // An ArgumentException falls back to the static EventLog.WriteEntry; any other failure
            // is dropped, so writing never throws to the caller.
            try
            {
                // Cria a origem caso não exista
                if (!EventLog.SourceExists(source))
                    EventLog.CreateEventSource(source, _logName);

                // Grava um log de entrada a partir do tipo da mensagem e ID
                EventLog evl = new EventLog(_logName) { Source = source };
                evl.WriteEntry(message, type, entry.ID);
            }
            catch (ArgumentException)
            {
                // Se não tiver permissão de criar a origem do evento, grava mesmo assim tentando criar uma nova origem
                EventLog.WriteEntry(source, message, type, entry.ID);
            }
            catch (Exception)
            {
                // Nesse caso não há como registrar log
            }
        }
    }
}
