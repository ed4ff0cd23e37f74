/*
 * Each test instance creates a new schema on the test PostgreSQL database holding a table cliente
 * and a view v, then sets the context's Sgbd to Outro so DbInfo answers through the
 * information_schema queries. The tests check schema, table and column names, the column type and
 * key mapping, the DBMS description and the unsupported size call.
 */
using System;
using System.Linq;
using RENLEREN.Common.DAL;
using RENLEREN.Common.Enums;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Common.Tests
{
    /// <summary>A context whose Sgbd is not PostgreSQL reaches AnsiDbInfo (information_schema) through DbInfo.</summary>
    public class AnsiDbInfoTests
    {
        /// <summary>
        /// An 8-character hex suffix from a new Guid gives every test instance its own schema, so
        /// tests do not see each other's tables.
        /// </summary>
        private readonly string _schema = "ansi_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly DbInfo _info;

        public AnsiDbInfoTests()
        {
            TestPostgres.Psql(TestPostgres.Database, "CREATE SCHEMA " + _schema + "; CREATE TABLE " + _schema +
                ".cliente (id bigint PRIMARY KEY, nome varchar(60) NOT NULL, saldo numeric(12,2), criado timestamp); CREATE VIEW " + _schema + ".v AS SELECT 1 AS x");
            var context = ConnectionContext.GetDefaultConnection();
            // Setting Sgbd to Outro sends DbInfo to the standard-views path even though the server
            // is PostgreSQL.
            context.Sgbd = SGBD.Outro;
            _info = new DbInfo(context);
        }

        [Fact]
        public void SchemaTableAndColumnNames()
        {
            Assert.Contains(_schema, _info.GetSchemaNames());
            // The view v is absent because only base tables are listed.
            Assert.Equal(new[] { "cliente" }, _info.GetTableNames(_schema));
            Assert.Equal(new[] { "id", "nome", "saldo", "criado" }, _info.GetColumnNames(_schema, "cliente"));
        }

        [Fact]
        public void GetColumns_ReadsTypesKeysAndNullability()
        {
            var columns = _info.GetColumns(_schema, "cliente");

            Assert.Equal(new[] { "id", "nome", "saldo", "criado" }, columns.Select(c => c.ColumnName).ToArray());
            Assert.True(columns[0].IsPrimaryKey);
            Assert.Equal(typeof(long), columns[0].Type);
            Assert.True(columns[1].IsRequired);
            // varchar(60) reports 60 as character_maximum_length, which is stored in Precision.
            Assert.Equal(60, columns[1].Precision);
            Assert.Equal(typeof(string), columns[1].Type);
            // saldo has no NOT NULL, so its numeric type becomes decimal?.
            Assert.Equal(typeof(decimal?), columns[2].Type);
            Assert.Equal(12, columns[2].NumericPrecision);
            Assert.Equal(2, columns[2].DecimalPrecision);
            Assert.Equal(typeof(DateTime?), columns[3].Type);
        }

        [Fact]
        public void DbmsDescription_AndSizeIsNotInTheStandardViews()
        {
            Assert.StartsWith("PostgreSQL ", _info.GetDbmsDescription());
            Assert.Throws<NotSupportedException>(() => _info.GetDbSize(TestPostgres.Database));
        }
    }
}
