/*
 * Drives the data-access layer end to end on PostgreSQL, calling it the way an application would.
 * It covers connection-string building and parsing, nested transactions and their events,
 * DataProvider execution and catalog calls, and the Insert and Update SQL builders. It also covers
 * Cast value conversion and schema information read through DbInfo. The constructor gives each
 * test instance a fresh schema holding a produto table, so rows written by one test never collide
 * with another's. Results are read back either through DataProvider or through psql in a separate
 * session that sees only committed data. The nested Produto type is the row class that the BLL
 * DataProvider fills from query columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using RENLEREN.Common.DAL;
using RENLEREN.Common.DAL.ComandoSql;
using RENLEREN.Common.Enums;
using RENLEREN.Common.Exceptions;
using RENLEREN.Common.Results;
using RENLEREN.Tests;
using Xunit;
using Cast = RENLEREN.Common.DAL.BancoDados.Cast;

namespace RENLEREN.Common.Tests
{
    /// <summary>The data jobs of Common, DAL and BLL, as an application built on them calls them, on PostgreSQL.</summary>
    public class DataAccessJobsTests
    {
        /// <summary>
        /// The schema name is concatenated into SQL text, so it is kept to a fixed prefix plus hex
        /// digits.
        /// </summary>
        private readonly string _schema = "dados_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public DataAccessJobsTests()
        {
            // preco is numeric(10,2), so psql prints 1 as 1.00 later. nome is NOT NULL, so every
            // insert must supply it.
            TestPostgres.Psql(TestPostgres.Database, "CREATE SCHEMA " + _schema + "; CREATE TABLE " + _schema +
                ".produto (id int PRIMARY KEY, nome varchar(40) NOT NULL, preco numeric(10,2), ativo boolean, criado timestamp DEFAULT now())");
        }

        [Fact]
        public void ConnectionString_BuildsAndParsesEachProvidersText()
        {
            // The string is built from parts, then its text is parsed back. This checks that
            // ToString and the parser agree on each field, including an extra parameter added by
            // name.
            var npgsql = new ConnectionString(DotNetDataProvider.Npgsql, "db.local", 5433, "vendas", "joao", "s3nha");
            npgsql.AddParametroAdicional("Timeout", "30");
            var parsed = new ConnectionString("Npgsql", npgsql.ToString());

            Assert.Equal(new object[] { "db.local", 5433, "vendas", "joao", "s3nha", "Timeout=30" },
                new object[] { parsed.Servidor, parsed.Porta, parsed.NomeBanco, parsed.Usuario, parsed.Senha, parsed.ParametrosAdicionais });
            // The identification text has the form database on user@server:port.
            Assert.Equal("vendas on joao@db.local:5433", parsed.GerarTextoIdentificacaoConexao());
            // When the text has no port, the PostgreSQL port 5432 is filled in.
            Assert.Equal(5432, new ConnectionString("Npgsql", "Server=h;Database=d").Porta);

            // A SQL Server string built with port 0 parses back with port 1433.
            var sqlServer = new ConnectionString("System.Data.SqlClient", new ConnectionString(DotNetDataProvider.System_Data_SqlClient, "srv", 0, "base", "sa", "x").ToString());
            Assert.Equal(new object[] { "srv", "base", "sa", 1433 }, new object[] { sqlServer.Servidor, sqlServer.NomeBanco, sqlServer.Usuario, sqlServer.Porta });
            // The Oracle text nests host, port and service name inside a descriptor. The parser
            // must read them out as Servidor, Porta and NomeBanco.
            var oracle = new ConnectionString(DotNetDataProvider.Oracle_DataAccess_Client, "Data Source = (DESCRIPTION=(ADDRESS=(HOST=ora.local)(PORT=1522))(CONNECT_DATA=(SERVICE_NAME=vendas)));User Id = scott;Password=tiger");
            Assert.Equal(new object[] { "ora.local", 1522, "vendas", "scott" }, new object[] { oracle.Servidor, oracle.Porta, oracle.NomeBanco, oracle.Usuario });

            Assert.Equal(SGBD.PostgreSQL, ConnectionString.GetSGBD("Npgsql"));
            Assert.Equal(SGBD.MySQL, ConnectionString.GetSGBD("MySql.Data.MySqlClient"));
            // The default connection points at the test database.
            Assert.Equal("renleren", ConnectionContext.GetDefaultConnection().ExtractDataBaseFromConnectionString());
        }

        [Fact]
        public void ConnectionContext_NestedTransactionsCommitOnlyAtTheOutermostLevel()
        {
            // A name missing from configuration falls back to the default connection here.
            // LoadFromConfig with the same name returns null instead, as the last assertion
            // checks.
            var context = ConnectionContext.LoadFromConfigOrDefault("nao-existe");
            var events = new List<string>();
            context.TransactionBegin += delegate { events.Add("begin"); };
            context.TransactionCommit += delegate { events.Add("commit"); };
            context.TransactionRollback += delegate { events.Add("rollback"); };
            var db = new DataProvider(context);

            // BeginTransaction returns the context, so this chain opens two nesting levels. Only
            // one begin event fires.
            context.BeginTransaction().BeginTransaction();
            db.ExecuteNonQuery("INSERT INTO " + _schema + ".produto (id, nome) VALUES (1, 'um')");
            // The inner commit only lowers the nesting level. The context stays in a transaction,
            // and no commit event fires until the outer commit.
            context.CommitTransaction();
            Assert.True(context.InTransaction);
            context.CommitTransaction();

            context.BeginTransaction();
            db.ExecuteNonQuery("INSERT INTO " + _schema + ".produto (id, nome) VALUES (2, 'dois')");
            // Rolling back this single-level transaction discards row 2, so only id 1 stays
            // committed.
            context.RollbackTransaction();

            // Events mark only the outermost boundaries: one begin and one commit for the nested
            // pair, then one begin and one rollback.
            Assert.Equal(new[] { "begin", "commit", "begin", "rollback" }, events.ToArray());
            // psql runs in its own session, so string_agg sees only the committed id, 1.
            Assert.Equal("1", TestPostgres.Psql(TestPostgres.Database, "SELECT string_agg(id::text, ',') FROM " + _schema + ".produto"));
            Assert.Null(ConnectionContext.LoadFromConfig("nao-existe"));
        }

        [Fact]
        public void DataProvider_ExecutesAndReadsBack()
        {
            var db = new DataProvider(ConnectionContext.GetDefaultConnection());
            var completed = new List<string>();
            var failed = new List<Exception>();
            // SqlCommandComplete receives each command's text and SqlCommandError receives the
            // exception. Exactly one error is expected, from the misspelled statement below.
            db.SqlCommandComplete += (s, e) => completed.Add(e.SqlCommand);
            db.SqlCommandError += (s, e) => failed.Add(e.Exception);
            string table = _schema + ".produto";

            Assert.Equal(1, db.ExecuteNonQuery("INSERT INTO " + table + " (id, nome, preco) VALUES (1, 'caneta', 2.50)"));
            // The dictionary keys have no @ sign, while the SQL text refers to the parameters as
            // @id and @nome.
            Assert.Equal(1, db.ExecuteNonQuery("INSERT INTO " + table + " (id, nome) VALUES (@id, @nome)", new Dictionary<string, object> { { "id", 2 }, { "nome", "lápis" } }));
            // count(*) is bigint in PostgreSQL, so the scalar comes back as a long, 2L.
            Assert.Equal(2L, db.ExecuteScalar("SELECT count(*) FROM " + table));
            DataTable data = db.ExecuteDataTable("SELECT id, nome FROM " + table + " ORDER BY id");
            // Rows are ordered by id, so index 1 is the row inserted second.
            Assert.Equal("lápis", data.Rows[1]["nome"]);
            // ExecuteDictionary maps column names to values, and the numeric column comes back as
            // the decimal 2.50.
            Assert.Equal(2.50m, db.ExecuteDictionary("SELECT preco FROM " + table + " WHERE id = 1")["preco"]);
            // .Result blocks until the asynchronous call finishes.
            Assert.Equal(2L, db.ExecuteScalarAsync("SELECT count(*) FROM " + table).Result);
            // CreateCommand builds the command that ExecuteReader runs, and the using block closes
            // the reader before the provider is used again.
            using (var reader = db.ExecuteReader(db.CreateCommand("SELECT nome FROM " + table + " ORDER BY id")))
            {
                Assert.True(reader.Read());
                Assert.Equal("caneta", reader.GetString(0));
            }
            // Server time is compared with local time using a five-minute tolerance, so the clocks
            // only need to be close.
            Assert.True(Math.Abs((db.ServerCurrentDateTime() - DateTime.Now).TotalMinutes) < 5);
            Assert.Contains("renleren", db.GetAllDatabases());
            Assert.Contains("produto", db.GetAllTables());
            Assert.Equal(1, db.ExecuteNonQueryAsync("UPDATE " + table + " SET preco = 3 WHERE id = 1").Result);
            Assert.Equal(3m, db.ExecuteDictionaryAsync("SELECT preco FROM " + table + " WHERE id = 1").Result["preco"]);

            // The server rejects the misspelled keyword. The call throws the library's
            // SqlException and also raises SqlCommandError.
            Assert.Throws<SqlException>(() => db.ExecuteNonQuery("SELEC 1"));
            // ConnectionStartCommand runs when this new context opens its connection, so the first
            // query already sees the setting. Wait with a ten-second limit keeps a hung call from
            // stalling the test.
            var started = new DataProvider(new ConnectionContext("Npgsql", TestPostgres.ConnectionString()) { ConnectionStartCommand = "SET application_name = 'inicio'" });
            var name = started.ExecuteScalarAsync("SELECT current_setting('application_name')");
            Assert.True(name.Wait(10000));
            Assert.Equal("inicio", name.Result);
            // Only the syntax error reached this provider's SqlCommandError. The started provider
            // is a separate instance with no handlers attached.
            Assert.Single(failed);
            Assert.Contains("SELECT count(*) FROM " + table, completed);
        }

        [Fact]
        public void TryConnect_ReportsAWrongPassword()
        {
            // TryConnect reports the outcome as a result object instead of throwing.
            var good = new DataProvider(ConnectionContext.GetDefaultConnection()).TryConnect();
            var bad = new DataProvider(new ConnectionContext("Npgsql", TestPostgres.ConnectionString().Replace("Password=renleren", "Password=errada"))).TryConnect();

            Assert.Equal(ResultStatus.Sucess, good.Status);
            Assert.Equal(ResultStatus.Failed, bad.Status);
            // A failed result's text starts with the ERRO: prefix.
            Assert.StartsWith("ERRO: ", bad.ToString());
        }

        [Fact]
        public void SqlBuilders_ProduceSqlThatChangesTheIntendedRows()
        {
            var db = new DataProvider(ConnectionContext.GetDefaultConnection());
            // Insert produces literal SQL text rather than parameters, so the apostrophe in d'água
            // tests its quoting.
            var insert = new Insert(_schema, "produto");
            insert.Colunas.AddWithValue("id", DbType.Int32, 1);
            insert.Colunas.AddWithValue("nome", DbType.String, "d'água");
            insert.Colunas.AddWithValue("preco", DbType.Decimal, 10.5m);
            insert.Colunas.AddWithValue("ativo", DbType.Boolean, true);
            // A function value is written as the server function, not as a quoted string, so
            // criado gets the server's timestamp.
            insert.Colunas.AddWithValue("criado", DbType.DateTime, Types.DataBase.FunctionValues.CurrentTimestamp);
            db.ExecuteNonQuery(insert.ToString());
            // Clearing the columns lets the same builder produce a second, independent statement.
            insert.Colunas.Clear();
            insert.Colunas.AddWithValue("id", DbType.Int32, 2);
            insert.Colunas.AddWithValue("nome", DbType.String, "outro");
            // A null value must come out as SQL null in the generated text.
            insert.Colunas.AddWithValue("preco", DbType.Decimal, null);
            // The output column makes the statement return id, so ExecuteScalar yields the int 2
            // instead of a row count.
            insert.OutputColumns.Add("id");
            Assert.Equal(2, db.ExecuteScalar(insert.ToString()));

            var update = new Update(_schema, "produto");
            update.Colunas.AddWithValue("preco", DbType.Decimal, 1m);
            update.Where.Add(new Where("nome", DbType.String, OperadorRelacional.Igual, "d'água"));
            // The second condition, preco different from null and joined with AND, must still
            // match row 1 (preco 10.5). The update therefore changes exactly one row.
            update.Where.Add(new Where("preco", DbType.Decimal, OperadorRelacional.Diferente, null, OperadorLogico.AND));
            Assert.Equal(1, db.ExecuteNonQuery(update.ToString()));

            // psql joins fields with |, prints numeric(10,2) as 1.00 and prints true as t.
            Assert.Equal("1|d'água|1.00|t", TestPostgres.Psql(TestPostgres.Database, "SELECT id, nome, preco, ativo FROM " + _schema + ".produto WHERE criado IS NOT NULL AND id = 1"));
        }

        [Fact]
        public void Cast_ConvertsDatabaseValuesAndNulls()
        {
            // DBNull becomes 0 for the plain int and null for the nullable one.
            Assert.Equal(0, Cast.ToInt32(DBNull.Value));
            Assert.Null(Cast.ToNullableInt32(DBNull.Value));
            // A long within int range converts to an int.
            Assert.Equal(5, Cast.ToInt32(5L));
            // ToDbValue returns SQL literal text. Null becomes the keyword null, and strings are
            // quoted with each inner apostrophe doubled.
            Assert.Equal("null", Cast.ToDbValue(null, DbType.String));
            Assert.Equal("'O''Brien'", Cast.ToDbValue("O'Brien", DbType.String));
            // ToDbNumeric gives 12.5m two decimals, while ToDbValue with Decimal keeps all three
            // digits of 12.345.
            Assert.Equal("12.50", Cast.ToDbNumeric(12.5m));
            Assert.Equal("12.345", Cast.ToDbValue(12.345m, DbType.Decimal));
            // An empty int array becomes null rather than an empty list.
            Assert.Equal("null", Cast.ToDbInt(new int[0]));
            // A DateTimeOffset is written quoted, in round-trip form, with its offset kept.
            Assert.Equal("'2024-01-02T03:04:05.0000000-03:00'", Cast.ToDbValue(new DateTimeOffset(2024, 1, 2, 3, 4, 5, TimeSpan.FromHours(-3)), DbType.DateTimeOffset));
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // pt-BR uses a comma as its decimal separator, so these checks prove numeric output
            // keeps the dot. The finally block restores the thread culture for later tests.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("pt-BR");
            try
            {
                Assert.Equal("1.5", Cast.ToDbNumeric(1.5));
                // The DbColumn property gives the text 1.5 back as 1.50.
                Assert.Equal("1.50", new Attributes.DbColumn { DecimalDefaultValue = "1.5" }.DecimalDefaultValue);
            }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void SchemaInformation_FromPostgresCatalogs()
        {
            // Created through psql so that View.PegarDefinicao has a committed definition to read.
            TestPostgres.Psql(TestPostgres.Database, "CREATE VIEW " + _schema + ".ativos AS SELECT id FROM " + _schema + ".produto WHERE ativo");
            var info = new RENLEREN.Common.BLL.DbInfo(ConnectionContext.GetDefaultConnection());

            Assert.Contains(_schema, info.GetSchemaNames());
            // Only tables are listed; the view ativos does not appear.
            Assert.Equal(new[] { "produto" }, info.GetTableNames(_schema));
            var columns = info.GetColumns(_schema, "produto");
            // Columns come back in table order, which lets the indexes below pick out id, nome and
            // preco.
            Assert.Equal(new[] { "id", "nome", "preco", "ativo", "criado" }, columns.Select(c => c.ColumnName).ToArray());
            Assert.True(columns[0].IsPrimaryKey);
            Assert.True(columns[1].IsRequired);
            // A nullable numeric column maps to decimal?.
            Assert.Equal(typeof(decimal?), columns[2].Type);
            Assert.True(info.GetDbSize("renleren") > 0);
            Assert.StartsWith("PostgreSQL", info.GetDbmsDescription());
            // The returned view definition contains its filter column, ativo.
            Assert.Contains("ativo", RENLEREN.Common.BLL.BancoDados.View.PegarDefinicao(ConnectionContext.GetDefaultConnection(), _schema, "ativos"));
        }

        [Fact]
        public void SchemaInformation_MapsIntegerArrays()
        {
            TestPostgres.Psql(TestPostgres.Database, "CREATE TABLE " + _schema + ".lista (curtos int2[], inteiros int4[], longos int8[], prazo interval)");
            var columns = new RENLEREN.Common.BLL.DbInfo(ConnectionContext.GetDefaultConnection()).GetColumns(_schema, "lista");

            // int2, int4 and int8 arrays map to short, int and long arrays, and interval maps to
            // nullable TimeSpan.
            Assert.Equal(new[] { typeof(short[]), typeof(int[]), typeof(long[]), typeof(TimeSpan?) }, columns.Select(c => c.Type).ToArray());
        }

        [Fact]
        public void BllDataProvider_ReadsThroughTheDal()
        {
            // Inserted through psql, so the row is committed before the BLL provider reads it.
            TestPostgres.Psql(TestPostgres.Database, "INSERT INTO " + _schema + ".produto (id, nome, preco) VALUES (7, 'sete', 7)");
            using (var db = new RENLEREN.Common.BLL.DataProvider(ConnectionContext.GetDefaultConnection()))
            {
                // GetData fills Produto from the columns id, nome and preco, even though the
                // property names differ in case. Single asserts that only one row exists in this
                // test's schema.
                var rows = db.GetData<Produto>("SELECT id, nome, preco FROM " + _schema + ".produto");
                Assert.Equal("sete", rows.Single().Nome);
                Assert.Equal(ResultStatus.Sucess, db.TryConnect().Status);
            }
        }

        /// <summary>
        /// Row type for GetData. Preco is nullable because the preco column allows null.
        /// </summary>
        public class Produto
        {
            public int Id { get; set; }
            public string Nome { get; set; }
            public decimal? Preco { get; set; }
        }
    }
}
