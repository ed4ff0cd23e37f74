/*
 * Runs MoveScanFile on real folders and the shared PostgreSQL database, then checks where each
 * scanned file ends up, which key rows are recorded and what is logged. Files named by an access
 * key are moved into a destination subfolder named after the key's year and month, and the key is
 * inserted into renlerenshare.comprovanteescaneado. A move that fails leaves the file in place and
 * no row. The constructor reapplies the schema script and deletes the rows for both keys, so every
 * test starts with none. ChaveAcessoDocumentoEletronico, which splits a key into its fields, is
 * tested on its own at the end.
 */
using System;
using System.IO;
using System.Linq;
using RENLEREN.Common;
using RENLEREN.Common.Sefaz;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.VoucherPublisher.Core.Tests
{
    /// <summary>MoveScanFile as the service joins it, against the PostgreSQL that .ci/run starts (schema of 009/sql).</summary>
    public class MoveScanFileTests
    {
        /// <summary>
        /// Per ReadsEachFieldOfTheKey, a key is UF (2), year-month (4), CNPJ (14), model (2),
        /// series (3), number (9), numeric code (9) and check digit (1), 44 characters. Here the
        /// year-month is "2411".
        /// </summary>
        private const string NFe = "35241112345678000195550010000001231000000017";
        private const string CTe = "41250398765432000110570010000004562000000023";
        /// <summary>
        /// The same key with its model digits set to "99", which the key constructor refuses.
        /// </summary>
        private const string Model99 = "35241112345678000195990010000001231000000017";

        private readonly string _source;
        private readonly string _destiny;
        private readonly string _log;

        public MoveScanFileTests()
        {
            TestPostgres.Psql(TestPostgres.Database, file: TestPostgres.RepositoryFile("src/RENLEREN.VoucherPublisher.Service/sql/renlerenshare.sql"));
            TestPostgres.Psql(TestPostgres.Database, string.Format("DELETE FROM renlerenshare.comprovanteescaneado WHERE chaveacesso IN ('{0}', '{1}')", NFe, CTe));
            string work = TestPostgres.NewTempDirectory();
            _source = Path.Combine(work, "scan");
            _destiny = Path.Combine(work, "comprovantes");
            Directory.CreateDirectory(_source);
            _log = Path.Combine(work, "log.txt");
        }

        private MoveScanFile NewMoveScanFile(params string[] extensions)
        {
            // LogProvider.LogAtual is static, so each test redirects it to its own log file.
            var move = new MoveScanFile(true, false, true) { SourceDirectory = _source, DestinyDirectory = _destiny, FileExtensions = extensions };
            LogProvider.LogAtual.SetLog(new FileInfo(_log), true);
            return move;
        }

        private string Scan(string name)
        {
            string path = Path.Combine(_source, name);
            // Each file's content is its own name, so the content later shows which file reached
            // the destination.
            File.WriteAllText(path, name);
            return path;
        }

        private static string Rows(string key)
        {
            // Psql returns the count as text, so it is compared with strings such as "1".
            return TestPostgres.Psql(TestPostgres.Database, "SELECT count(*) FROM renlerenshare.comprovanteescaneado WHERE chaveacesso = '" + key + "'");
        }

        [Fact]
        public void Start_MovesEachKeyFileIntoItsYearMonthAndRecordsTheKey()
        {
            var move = NewMoveScanFile("pdf", "jpg");
            Scan(NFe + ".pdf");
            // The extension list "jpg" still takes ".JPG", so extensions match regardless of case.
            Scan(CTe + ".JPG");
            // "123.pdf" is not a key, the ".txt" extension is not allowed and model 99 is refused;
            // those three stay in the source folder.
            Scan("123.pdf");
            Scan(NFe + ".txt");
            Scan(Model99 + ".pdf");

            move.Start();

            Assert.True(File.Exists(Path.Combine(_destiny, "2411", NFe + ".pdf")));
            Assert.True(File.Exists(Path.Combine(_destiny, "2503", CTe + ".JPG")));
            // Ordinal sorting makes the order of the compared names fixed.
            Assert.Equal(new[] { "123.pdf", NFe + ".txt", Model99 + ".pdf" }, Directory.GetFiles(_source).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray());
            Assert.Equal("1", Rows(NFe));
            Assert.Equal("1", Rows(CTe));
            Assert.Contains("ERROR: Modelo de documento \"99\" não homologado.", File.ReadAllText(_log));
        }

        [Fact]
        public void AlreadyRecordedKey_IsMovedOverTheOldFileWithoutASecondRow()
        {
            // The key row already exists, so the move must not add a second one.
            TestPostgres.Psql(TestPostgres.Database, "INSERT INTO renlerenshare.comprovanteescaneado VALUES ('" + NFe + "')");
            Directory.CreateDirectory(Path.Combine(_destiny, "2411"));
            File.WriteAllText(Path.Combine(_destiny, "2411", NFe + ".pdf"), "antigo");
            Scan(NFe + ".pdf");

            // "*" allows any extension.
            NewMoveScanFile("*").Start();

            // The content of the scanned file replaced "antigo", so the old file was overwritten.
            Assert.Equal(NFe + ".pdf", File.ReadAllText(Path.Combine(_destiny, "2411", NFe + ".pdf")));
            Assert.Empty(Directory.GetFiles(_source));
            Assert.Equal("1", Rows(NFe));
        }

        [Fact]
        public void FailedMove_RollsBackTheInsert()
        {
            // A directory where NFe's target file should go makes its move fail. A file named 2503
            // where CTe's month folder should be blocks that folder.
            Directory.CreateDirectory(Path.Combine(_destiny, "2411", NFe + ".pdf"));
            File.WriteAllText(Path.Combine(_destiny, "2503"), "not a folder");
            Scan(NFe + ".pdf");
            Scan(CTe + ".pdf");

            NewMoveScanFile("PDF").Start();

            Assert.True(File.Exists(Path.Combine(_source, NFe + ".pdf")));
            Assert.True(File.Exists(Path.Combine(_source, CTe + ".pdf")));
            // Both files stay in place, and NFe's row was rolled back with its failed move.
            Assert.Equal("0", Rows(NFe));
            Assert.Contains("ERROR: ", File.ReadAllText(_log));
        }

        [Fact]
        public void Validate_RefusesEachMissingSetting()
        {
            var move = NewMoveScanFile("pdf");
            // Validate passes with all settings given; each change below breaks one setting, and
            // Validate fails and logs why.
            Assert.True(move.Validate());

            move.SourceDirectory = null;
            Assert.False(move.Validate());
            move.SourceDirectory = Path.Combine(_source, "nao-existe");
            Assert.False(move.Validate());
            move.SourceDirectory = _source;
            move.DestinyDirectory = "";
            Assert.False(move.Validate());
            move.DestinyDirectory = _destiny;
            move.FileExtensions = new string[0];
            Assert.False(move.Validate());

            string log = File.ReadAllText(_log);
            Assert.Contains("ERROR: Diretório de origem não especificado.", log);
            // The logged error carries the full missing path.
            Assert.Contains("ERROR: Diretório de origem especificado não existe: " + move.SourceDirectory + Path.DirectorySeparatorChar + "nao-existe", log);
            Assert.Contains("ERROR: Diretório de destino não especificado.", log);
            Assert.Contains("ERROR: As extenções permitidas não foram especificadas.", log);
        }
    }

    public class ChaveAcessoDocumentoEletronicoTests
    {
        [Fact]
        public void ReadsEachFieldOfTheKey()
        {
            // Split as 41 | 2503 | 98765432000110 | 57 | 001 | 000000456 | 200000002 | 3; the
            // number is parsed to 456, and 2503 gives year 2025 and month 3.
            var chave = new ChaveAcessoDocumentoEletronico("41250398765432000110570010000004562000000023");

            Assert.Equal("41", chave.UFCodIBGE);
            Assert.Equal("2503", chave.AnoMes);
            Assert.Equal(2025, chave.Ano);
            Assert.Equal(3, chave.Mes);
            Assert.Equal("98765432000110", chave.CNPJEmitente);
            Assert.Equal("57", chave.Modelo);
            Assert.Equal("001", chave.Serie);
            Assert.Equal(456, chave.Numero);
            Assert.Equal("200000002", chave.CodigoNumerico);
            Assert.Equal(3, chave.DigitoVerificador);
            Assert.Equal("CT-e", chave.TipoDocumento);
            // Changing the model from 57 to 58 changes the document type.
            Assert.Equal("MDF-e", new ChaveAcessoDocumentoEletronico("41250398765432000110580010000004562000000023").TipoDocumento);
        }

        [Fact]
        public void KeyOfAnotherLength_IsIgnored_AndAnUnknownModelIsRefused()
        {
            // A 25-character key is not parsed, so its fields stay null and no exception is
            // thrown.
            var chave = new ChaveAcessoDocumentoEletronico("4125039876543200011057001");
            Assert.Null(chave.AnoMes);
            Assert.Null(chave.TipoDocumento);

            // A 44-character key with an unknown model throws a plain Exception from the
            // constructor.
            var ex = Assert.Throws<Exception>(() => new ChaveAcessoDocumentoEletronico("35241112345678000195990010000001231000000017"));
            Assert.Equal("Modelo de documento \"99\" não homologado.", ex.Message);
        }
    }
}
