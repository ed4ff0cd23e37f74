using System;
using System.Collections.Generic;

namespace RENLEREN.Logging
{
    /// <summary>
    /// Writes each entry to standard output as one line. Filter has no initializer here, so it
    /// starts at the enum's default value, not at All as in LogWriterBase.
    /// </summary>
    public class ConsoleLogWriter : ILogWriter
    {
        /// <summary>
        /// Atributos da classe
        /// </summary>
        private Queue<LogEntry> _entries = new Queue<LogEntry>();

        /// <summary>
        /// Propriedade que determina se chama Flush() sempre que a mensagem LogWriter.AddEntry é chamada
        /// </summary>
        public bool AutoFlush { get; set; } = true;

        /// <summary>
        /// Propriedade de filtro do log
        /// </summary>
        public LogEntryTypeFilter Filter { get; set; }

        /// <summary>
        /// Método que faz o adicionamento do registro de mensagens
        /// </summary>
        /// <param name="entry"></param>
        public void AddEntry(LogEntry entry)
        {
            _entries.Enqueue(entry);

            // With AutoFlush off, entries stay queued and nothing reaches the console until Flush
            // is called.
            if (AutoFlush)
                Flush();
        }

        /// <summary>
        /// Faz o flush do log
        /// </summary>
        public void Flush()
        {
            while (_entries.Count > 0)
            {
                LogEntry entry = _entries.Dequeue();
                // Entries print in the order added, with the type uppercased. An Error entry with
                // message "x" prints "ERROR:" followed by a tab and "x".
                Console.WriteLine(String.Format("{0}:\t{1}", entry.Type.ToString().ToUpper(), entry.Message));
            }
        }
    }
}
