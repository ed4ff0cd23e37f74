namespace RENLEREN.Logging
{
    /// <summary>
    /// Base for writers that stores the shared settings. Filter starts at All and AutoFlush at
    /// true. Subclasses supply AddEntry and Flush and decide how AutoFlush is honoured.
    /// </summary>
    public abstract class LogWriterBase : ILogWriter
    {
        /// <summary>
        /// Atributos da claasse LogWriterBase
        /// </summary>
        private LogEntryTypeFilter _filter = LogEntryTypeFilter.All;

        /// <summary>
        /// Propriedade que determina se chama Flush() sempre que a mensagem LogWriter.AddEntry é chamada
        /// </summary>
        public bool AutoFlush {get; set;} = true;

        /// <summary>
        /// Propriedade de filtro do log
        /// </summary>
        public LogEntryTypeFilter Filter
        {
            get
            {
                return _filter;
            }
            set
            {
                // Any value is accepted and stored without checks.
                _filter = value;
            }
        }

        /// <summary>
        /// Método que faz o adicionamento do registro de mensagens
        /// </summary>
        /// <param name="entry"></param>
        public abstract void AddEntry(LogEntry entry);

        /// <summary>
        /// Faz o flush do log
        /// </summary>
        public abstract void Flush();
    }
}
