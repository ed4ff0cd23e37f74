/*
 * Integration tests against the test Postgres database for the local data layer and its errors.
 * The first test reads a query through DataProvider into an LDataTable and checks column naming,
 * the row limit, row access and row removal. The second test checks what SqlException and
 * DbConnectionException carry, then what ErrorList builds from them.
 */
using System;
using System.Linq;
using RENLEREN.Common.DAL;
using RENLEREN.Common.Data;
using RENLEREN.Common.Exceptions;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Common.Tests
{
    public class LocalDataTests
    {
        [Fact]
        public void LDataTable_ConsumesAReaderUpToTheLimit()
        {
            TestPostgres.Psql(TestPostgres.Database, "SELECT 1");
            var db = new DataProvider(ConnectionContext.GetDefaultConnection());
            LDataTable table;
            using (var reader = db.ExecuteReader(db.CreateCommand("SELECT g AS n, 'v' || g AS n, NULL AS vazio FROM generate_series(1, 5) g")))
                table = LDataTable.ConsumeDataReader(reader, 3);
            db.CloseConnection();

            Assert.Equal(new[] { "n", "n1", "vazio" }, table.GetColumnNames());
            Assert.Equal(3, table.Rows.Count);
            // Rows[1] is the row for g = 2, so the n1 column holds 'v' || 2 = "v2".
            Assert.Equal("v2", table.Rows[1]["n1"]);
            Assert.Equal(DBNull.Value, table.Rows[2].ToDictionary()["vazio"]);
            // GetColumnIndex reports an unknown name as -1, but the row indexer throws
            // ArgumentOutOfRangeException for the same name.
            Assert.Equal(-1, table.GetColumnIndex("nada"));
            Assert.Throws<ArgumentOutOfRangeException>(() => table.Rows[0]["nada"]);

            table.Rows[0].Remove();
            // After the first row is removed, the g = 2 row moves to index 0; ToString lists its
            // values in braces, and the DBNull column prints as nothing.
            Assert.Equal("{2, v2, }", table.Rows[0].ToString());
            Assert.Throws<ArgumentException>(() => new LDataTable());
        }

        [Fact]
        public void DataExceptions_CarryTheSqlAndTheConnection()
        {
            var context = ConnectionContext.GetDefaultConnection();
            // ExecuteScalar is called on a table that does not exist. The exception keeps the
            // server's message, the SQL that failed and the name of the connection.
            var sqlError = Assert.Throws<SqlException>(() => new DataProvider(context).ExecuteScalar("SELECT * FROM nao_existe"));
            Assert.Equal("relation \"nao_existe\" does not exist", sqlError.Message);
            Assert.Equal("SELECT * FROM nao_existe", sqlError.SqlContext);
            Assert.Equal("default", sqlError.ConnectionName);

            // Swapping the password makes the login fail, and the context is named "errada" so the
            // later messages can be told apart.
            var wrong = new ConnectionContext("Npgsql", TestPostgres.ConnectionString().Replace("Password=renleren", "Password=errada")) { Name = "errada" };
            var connError = Assert.Throws<DbConnectionException>(() => DataProvider.OpenConnection(wrong));
            Assert.Equal("renleren", connError.DataBaseName);
            Assert.Equal("Npgsql", connError.Provider);

            // ErrorList picks the message prefix from the exception type and the connection name:
            // "do Cliente" for a SQL error, the quoted database name for a connection named
            // "errada", "do RENLEREN" for "wecdb", no suffix for a null name, and "não
            // identificado" for any other exception.
            Assert.StartsWith("Ocorreu um erro ao acessar o banco de dados do Cliente:", ErrorList.DetectExceptionAndGetMessage(sqlError, Enums.ErrorTypes.GenericError));
            Assert.StartsWith("Ocorreu um erro ao acessar o banco de dados \"renleren\":", ErrorList.DetectExceptionAndGetMessage(connError, Enums.ErrorTypes.GenericError));
            wrong.Name = "wecdb";
            Assert.StartsWith("Ocorreu um erro ao acessar o banco de dados do RENLEREN:", ErrorList.DetectExceptionAndGetMessage(new DbConnectionException(wrong, connError), Enums.ErrorTypes.GenericError));
            wrong.Name = null;
            Assert.StartsWith("Ocorreu um erro ao acessar o banco de dados:", ErrorList.DetectExceptionAndGetMessage(new DbConnectionException(wrong, connError), Enums.ErrorTypes.GenericError));
            Assert.StartsWith("Ocorreu um erro não identificado:", ErrorList.DetectExceptionAndGetMessage(new Exception("x"), Enums.ErrorTypes.GenericError));
        }
    }
}
