/*
 * Checks LogManager end to end against real writers: a full-mode text file, an event log, writer
 * filters, buffering, exception chains and the static Current instance. Each test writes into its
 * own temporary folder and reads back the day's file through LogText. The event log check points
 * the EventLog store at a local folder and uses a random log name, so entries from other runs
 * cannot be counted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Logging.Tests
{
    public class LogManagerTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh, empty folder and
        /// never reads another test's log file.
        /// </summary>
        private readonly string _folder = TestPostgres.NewTempDirectory();

        private string LogText()
        {
            // The text writer names its file after the current day in yyyy-MM-dd form, so the name
            // is rebuilt here at read time.
            return File.ReadAllText(Path.Combine(_folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
        }

        [Fact]
        public void ProgramJob_WritesTheTextFileAndTheEventLog()
        {
            string eventLogDir = Path.Combine(_folder, "eventlog");
            // Set before any EventLog is created, so the writer and the reader at the end both use
            // the local store under eventLogDir.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventLogDir);
            // Guid "N" format is 32 hex digits with no hyphens; six of them give a name such as
            // RENLEREN3fa9c1, so each run gets its own log.
            string logName = "RENLEREN" + Guid.NewGuid().ToString("N").Substring(0, 6);

            var logManager = new LogManager(TextFileLogWriter.CreateNew(_folder, TextFileLogMode.Full), new EventLogWriter(logName));
            logManager.AddEntry(LogEntryType.Error, "Erro ao carregar", "RENLEREN Web", 0, "Erro de Sistema", "linha 1\r\nlinha 2");
            logManager.AddEntry(LogEntryType.Info, "coluna inexistente", "Test App", 0, "SQL do Cliente");
            logManager.AddEntry(LogEntryType.Debug, "Referência nula", "RENLEREN Client", 0, "Erro de Sistema");

            // Carriage returns are stripped before splitting on '\n', so the line checks hold
            // whatever line ending the writer uses.
            string[] lines = LogText().Replace("\r", "").Split('\n');
            Assert.StartsWith("Data/Hora            Tipo     Origem", lines[0]);
            // In full mode the header row is followed by a rule of 235 '=' characters.
            Assert.Equal(new string('=', 235), lines[1]);
            Assert.Contains("Error    RENLEREN Web          Erro de Sistema           ", lines[2]);
            Assert.EndsWith("Erro ao carregar", lines[2]);
            // The details text "linha 1\r\nlinha 2" is split and each line is written on its own
            // row, indented by four spaces.
            Assert.Equal("    linha 1", lines[3]);
            Assert.Equal("    linha 2", lines[4]);
            Assert.Single(lines, l => l.Contains("Info     Test App") && l.EndsWith("coluna inexistente"));
            Assert.Single(lines, l => l.Contains("Debug    RENLEREN Client") && l.EndsWith("Referência nula"));

            var entries = new EventLog(logName).Entries.Cast<EventLogEntry>().ToList();
            // The asserted order shows the types map as Error to Error, Info to Information and
            // Debug to SuccessAudit, in the order they were added.
            Assert.Equal(new[] { EventLogEntryType.Error, EventLogEntryType.Information, EventLogEntryType.SuccessAudit }, entries.Select(e => e.EntryType).ToArray());
            // The event message is the entry text, a blank line and then the details.
            Assert.StartsWith("Erro ao carregar" + Environment.NewLine + Environment.NewLine + "linha 1", entries[0].Message);

            // An error entry handed to the writer without a stack trace is still written
            new EventLogWriter(logName).AddEntry(new LogEntry { Type = LogEntryType.Error, Message = "sem pilha", Source = "RENLEREN Web", Details = "detalhe" });
            // Four entries: the three from logManager plus this one, which proves an error without
            // a stack trace is not dropped.
            Assert.Equal(4, new EventLog(logName).Entries.Count);
        }

        [Fact]
        public void Filters_ChooseWhichWriterGetsWhichEntry()
        {
            var writer = TextFileLogWriter.CreateNew(_folder, TextFileLogMode.Basic);
            // The filter is a flag set: Error and Sql pass, so the Info entry below is never
            // written.
            writer.Filter = LogEntryTypeFilter.Error | LogEntryTypeFilter.Sql;
            var log = new LogManager(writer);
            log.AddInfo("info");
            log.AddError("erro");
            log.AddSql("select 1");

            // The assertions show that this predicate, taking the writer and the entry type,
            // decides per entry in place of the writer's own Filter: the warning is written
            // although the Filter lacks Warning, and the error is dropped although the Filter has
            // it.
            var onlyWarnings = new LogManager((w, type) => type == LogEntryType.Warning) { };
            // Both managers share one writer, so all of their output ends up in the same file.
            onlyWarnings.LogWriters.Add(writer);
            onlyWarnings.AddError("erro filtrado");
            onlyWarnings.AddWarn("aviso");

            string text = LogText();
            Assert.DoesNotContain("info", text);
            Assert.Contains("erro", text);
            Assert.Contains("select 1", text);
            Assert.DoesNotContain("erro filtrado", text);
            Assert.Contains("aviso", text);
        }

        [Fact]
        public void BasicMode_WritesNoHeaderColumnsOrDetails()
        {
            var log = new LogManager(TextFileLogWriter.CreateNew(_folder, TextFileLogMode.Basic));
            log.AddEntry(LogEntryType.Error, "falhou", "Origem", 7, "Categoria", "detalhe");

            string line = LogText().TrimEnd();
            // Basic mode writes only the timestamp, two spaces, the type padded to nine characters
            // and the message; source, code, category and details are left out.
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d  Error    falhou$", line);
        }

        [Fact]
        public void AutoFlushOff_KeepsEntriesUntilFlush()
        {
            // With AutoFlush off, entries are held by the manager until Flush is called.
            var log = new LogManager(TextFileLogWriter.CreateNew(_folder)) { AutoFlush = false };
            log.AddInfo("pendente");
            // The folder is still empty, so not even an empty log file exists before Flush.
            Assert.False(Directory.EnumerateFiles(_folder).Any());

            log.Flush();
            Assert.Contains("pendente", LogText());
        }

        [Fact]
        public void AddException_LogsTheChainAsDetails()
        {
            var log = new LogManager(TextFileLogWriter.CreateNew(_folder, TextFileLogMode.Full));
            log.AddException(new InvalidOperationException("externa", new ArgumentException("interna")));

            string text = LogText();
            Assert.Contains("[System.InvalidOperationException]", text);
            // The exception type is shown in brackets, and the exception's ToString text, with the
            // inner exception after "--->", is written as indented details.
            Assert.Contains("    System.InvalidOperationException: externa ---> System.ArgumentException: interna", text);
        }

        [Fact]
        public void Current_IsKeptByTheDefaultProviderAndServesTheStaticMethods()
        {
            // Current is static and shared by every test, so the old value is saved here and
            // restored in finally.
            var previous = LogManager.Current;
            var log = new LogManager(TextFileLogWriter.CreateNew(_folder, TextFileLogMode.Basic));
            try
            {
                LogManager.Current = log;
                Assert.Same(log, LogManager.Current);

                // The static Error method writes through whatever instance Current holds.
                LogManager.Error("pelo Current", details: "detalhe");
                Assert.Contains("Error    pelo Current", LogText());
            }
            finally
            {
                LogManager.Current = previous;
            }
        }
    }
}
