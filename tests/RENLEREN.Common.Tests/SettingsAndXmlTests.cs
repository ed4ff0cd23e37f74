/*
 * Tests for the XML helpers, for the settings files and for the configuration, file-log and
 * event-log helpers. XmlHelperTests and ConfigurationAndLogTests take a fresh temporary directory
 * in each instance, and xUnit builds one instance per fact, so their files never collide.
 * SettingsFilesTests works on the fixed static paths of the settings classes instead. Each of its
 * facts deletes those files first, so the classes must create them from defaults, and deletes them
 * again at the end.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using RENLEREN.Common.Settings;
using RENLEREN.Common.Settings.WecDB;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Common.Tests
{
    public class XmlHelperTests
    {
        /// <summary>
        /// Each fact gets its own directory, so the "sub" folder below is known to be absent at the
        /// start.
        /// </summary>
        private readonly string _dir = TestPostgres.NewTempDirectory();

        [Fact]
        public void SaveAtFileSystem_CreatesTheFolderOnlyWhenAsked()
        {
            string file = Path.Combine(_dir, "sub", "a.xml");
            // With the create-folder flag off, saving into a folder that does not exist throws
            // instead of creating it.
            Assert.Throws<DirectoryNotFoundException>(() => XmlHelper.SaveAtFileSystem("<a>1</a>", file, false));

            XmlHelper.SaveAtFileSystem("<a>1</a>", file, true);
            // Surrounding whitespace is trimmed, so only the saved element text is compared.
            Assert.Equal("<a>1</a>", File.ReadAllText(file).Trim());
        }

        [Fact]
        public void LoadNormalizeAndEscape()
        {
            // The XML declaration is passed over and the root element comes back, so its first
            // child is "b".
            Assert.Equal("b", XmlHelper.LoadXmlNode("<?xml version=\"1.0\" encoding=\"utf-8\"?><a><b>x</b></a>").FirstChild.Name);
            Assert.Equal("a", XmlHelper.LoadXmlNode("<a/>").Name);
            // The input holds two sibling elements and a bare ampersand. The result escapes the
            // ampersand, and the Replace accepts quotes written either as &quot; or as they are.
            Assert.Equal("<nome>A &amp; \"B\"</nome><v>1</v>", XmlHelper.NormalizeXml("<nome>A & \"B\"</nome><v>1</v>").Replace("&quot;", "\""));
            Assert.Equal("a &lt; b &amp; c", XmlHelper.XmlEscape("a < b & c"));
            Assert.Equal("a < b & c", XmlHelper.XmlUnEscape("a &lt; b &amp; c"));
        }

        [Fact]
        public void ValidarSchema_ReportsLayoutErrors()
        {
            string xsd = Path.Combine(_dir, "nota.xsd");
            // The schema puts one int element "numero" in the target namespace, and qualified form
            // means the instance elements must carry that namespace.
            File.WriteAllText(xsd, "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"urn:nota\" elementFormDefault=\"qualified\">" +
                "<xs:element name=\"nota\"><xs:complexType><xs:sequence><xs:element name=\"numero\" type=\"xs:int\"/></xs:sequence></xs:complexType></xs:element></xs:schema>");
            var good = new XmlDocument();
            good.LoadXml("<nota xmlns=\"urn:nota\"><numero>12</numero></nota>");
            var bad = new XmlDocument();
            // "doze" is not an xs:int, so this document breaks the schema while "good" matches it.
            bad.LoadXml("<nota xmlns=\"urn:nota\"><numero>doze</numero></nota>");

            var helper = new XmlHelper();
            // Only the fixed header and the start of the line and column report are checked,
            // because the rest of the message comes from the validator. A valid document gives
            // null.
            Assert.StartsWith("Erro no layout XML\r\nLinha: 1 Coluna: ", helper.ValidarSchema(bad, xsd));
            Assert.Null(helper.ValidarSchema(good, xsd));
            // A schema path that does not exist is reported as a returned message, not thrown.
            Assert.StartsWith("\nArquivo ", new XmlHelper().ValidarSchema(good, Path.Combine(_dir, "falta.xsd")));
        }
    }

    /// <summary>
    /// These facts share static file paths, so each one must clean up after itself for the next
    /// fact to see no file.
    /// </summary>
    public class SettingsFilesTests
    {
        [Fact]
        public void AppAndUserSettings_AreCreatedWithDefaultsSavedAndMergedBack()
        {
            // With the files deleted, the constructor below has to create the app settings file
            // from defaults.
            File.Delete(CommonAppSettings.Path);
            File.Delete(CommonUserSettings.Path);

            var app = new CommonAppSettings();
            Assert.Equal(Path.Combine(Ambiente.AppDirectory, "LocalApplicationSettings.xml"), CommonAppSettings.Path);
            Assert.True(File.Exists(CommonAppSettings.Path));
            app.ProviderName = "MySql.Data.MySqlClient";
            app.SaveFile();
            // A second instance starts from defaults, and MergeFile is what brings back the saved
            // provider name.
            var appAgain = new CommonAppSettings();
            appAgain.MergeFile();
            Assert.Equal("MySql.Data.MySqlClient", appAgain.ProviderName);

            var user = new WecDBWinUserSettings { DBServer = "db.local", SqlLog = true };
            Assert.StartsWith(Ambiente.CommonAppDataDirectory, CommonUserSettings.Path);
            user.SqlCommandHistory.Add("SELECT 1");
            user.AdvancedXmlImport.Directory = "/srv/xml";
            user.SaveFile();
            var userAgain = new WecDBWinUserSettings();
            userAgain.MergeFile();
            Assert.Equal("db.local", userAgain.DBServer);
            Assert.True(userAgain.SqlLog);
            // DBPort was never set, so 5432 is the default that survived the save and merge.
            Assert.Equal(5432, userAgain.DBPort);
            Assert.Equal(new[] { "SELECT 1" }, userAgain.SqlCommandHistory.ToArray());
            Assert.Equal("/srv/xml", userAgain.AdvancedXmlImport.Directory);
            string server = null;
            // Reading through SettingsProvider.User on another thread checks that the value saved
            // here is visible outside this thread.
            var thread = new System.Threading.Thread(() => server = SettingsProvider.User.DBServer);
            thread.Start();
            thread.Join();
            Assert.Equal("db.local", server);

            // The files are removed so later runs start without settings.
            File.Delete(CommonAppSettings.Path);
            File.Delete(CommonUserSettings.Path);
        }

        [Fact]
        public void SecuritySettings_KeepTheirColumns()
        {
            File.Delete(SecuritySettings.Path);
            // Load reports Found false when no file exists, instead of failing.
            Assert.False(SecuritySettings.Load().Found);

            var security = new SecuritySettings { Tabela = "usuario", Query = "SELECT login, senha FROM usuario", Colunas = new SecuritySettingsColumnCollection() };
            security.Colunas.Add("login", "login");
            security.Colunas.Add("senha", "senha");
            security.SaveFile();
            var loaded = SecuritySettings.Load();
            // The file is deleted before the asserts, so a failed assert does not leave it behind.
            File.Delete(SecuritySettings.Path);

            Assert.Equal("usuario", loaded.Tabela);
            Assert.True(loaded.Found);
            // Columns come back in the order they were added.
            Assert.Equal(new[] { "login", "senha" }, loaded.Colunas.Select(c => c.ColunaQuery).ToArray());
        }
    }

    public class ConfigurationAndLogTests
    {
        private readonly string _dir = TestPostgres.NewTempDirectory();

        [Fact]
        public void MachineConfigHelpers_NameTheWindowsFrameworkFile()
        {
            // The helpers edit <runtime dir>\Config\machine.config; Mono has no file by that name, so nothing is changed here.
            Assert.ThrowsAny<IOException>(() => Helpers.Configuration.SetLoadFromRemoteSources(true));
            // No assertion follows: this call is only expected to return without throwing.
            Helpers.Configuration.RegisterDbProvidersInMachineConfig("Teste", "Teste.Provider", "Teste", "Teste.Factory, Teste");
        }

        [Fact]
        public void LogProvider_WritesBothLayoutsAndHonoursTheFlags()
        {
            // The "log" subfolder does not exist yet. SQL logging is on and error logging is off,
            // and entries start in Modelo1.
            var log = new LogProvider(new FileInfo(Path.Combine(_dir, "log", "app.log"))) { SqlLog = true, ErrorLog = false, DebugLog = false, Modelo = ModeloLog.Modelo1 };
            // Creates the folder and the file with its header, so the header lines come before the
            // first entry.
            log.CriarSeNaoExistir();
            log.AddMensagem("comentario", "SELECT 1", TipoMensagemLog.SQL);
            log.AddMensagem("falhou", TipoMensagemLog.ERROR);
            log.Modelo = ModeloLog.Modelo2;
            log.AddMensagem("linha\r\ncom quebra", TipoMensagemLog.Info);

            string[] lines = File.ReadAllLines(log.LogFile.FullName);
            Assert.Equal("RENLEREN.NET", lines[1]);
            // In Modelo1 a SQL entry starts with a "-- " line, followed by the comment and SQL
            // lines checked next.
            Assert.StartsWith("-- ", lines[6]);
            Assert.Equal("COMMENT: comentario", lines[7]);
            Assert.Equal("SQL: SELECT 1", lines[8]);
            // The ERROR message is dropped because ErrorLog is false.
            Assert.DoesNotContain(lines, l => l.Contains("falhou"));
            // The Modelo2 entry is written after a tab, and the line break becomes two spaces, one
            // for each of CR and LF.
            Assert.EndsWith("\tlinha  com quebra", lines.Last());

            // With every flag off, Criar creates no file.
            var inactive = new LogProvider(new FileInfo(Path.Combine(_dir, "inativo.log"))) { SqlLog = false, ErrorLog = false, DebugLog = false };
            inactive.Criar();
            Assert.False(inactive.Existe());
        }

        [Fact]
        public void EventLogHelper_WritesToTheLocalEventLog()
        {
            // Mono reads MONO_EVENTLOG_TYPE, and "local:" keeps the event log as files under the
            // temporary directory.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(_dir, "eventlog"));
            // A random suffix makes the log name new, so Single below finds just the entry written
            // here.
            string logName = "RENLEREN" + Guid.NewGuid().ToString("N").Substring(0, 6);

            new EventLogHelper(logName, "Testes").WriteLog("falha no serviço", EventLogEntryType.Error);

            EventLogEntry entry = new EventLog(logName).Entries.Cast<EventLogEntry>().Single();
            Assert.Equal("falha no serviço", entry.Message);
            Assert.Equal("Testes", entry.Source);
            Assert.Equal(EventLogEntryType.Error, entry.EntryType);
        }
    }
}
