namespace RENLEREN.Logging
{
    /// <summary>
    /// Contract for a log destination. With AutoFlush true, AddEntry writes at once; otherwise
    /// entries wait until Flush is called.
    /// </summary>
    public interface ILogWriter
    {
        /// <summary>
        /// Determina se a gravação de arquivos é automática
        /// </summary>
        bool AutoFlush { get; set; }

        LogEntryTypeFilter Filter { get; set; }

        void AddEntry(LogEntry entry);

        void Flush();
    }
}
