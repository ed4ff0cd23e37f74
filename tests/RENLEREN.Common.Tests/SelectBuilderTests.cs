/*
 * Builds SQL with the Select, Insert, Where and helper formatting classes, then checks the text or
 * runs it on the test Postgres database. Tables and columns are named by enums: the enum type name
 * is the table and its members are the columns. The first test creates those tables itself, and
 * the other tests compare only generated strings.
 */
using System.Data;
using RENLEREN.Common.DAL;
using RENLEREN.Common.DAL.ComandoSql;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.Common.Tests
{
    public class SelectBuilderTests
    {
        /// <summary>
        /// The enum names must match the tables created in the first test, since the builder uses
        /// them as table and column names.
        /// </summary>
        public enum selcliente { id, nome }

        public enum selpedido { id, idcliente, valor }

        [Fact]
        public void Select_JoinWhereAndOrderBy_RunOnPostgres()
        {
            // The tables are dropped and recreated so every run starts from the same four orders.
            TestPostgres.Psql(TestPostgres.Database,
                "DROP TABLE IF EXISTS selpedido, selcliente; CREATE TABLE selcliente (id int, nome text); CREATE TABLE selpedido (id int, idcliente int, valor numeric);" +
                "INSERT INTO selcliente VALUES (1, 'ana'), (2, 'bia'), (3, 'caio'); INSERT INTO selpedido VALUES (10, 1, 5), (11, 2, 50), (12, 3, 500), (13, 2, 70)");

            // Clients are joined to orders on c.id = p.idcliente and sorted by nome. Between 2 and
            // 3 keeps bia and caio; the literal p.valor > 60 then drops bia's order of 50. That
            // leaves bia with 70 and caio with 500.
            var select = new Select<selcliente>("c").AddColumn(selcliente.nome).OrderBy(selcliente.nome);
            select.Join<selpedido>("p").AddOn(selcliente.id, selpedido.idcliente).Select().AddColumn(selpedido.valor);
            select.Where.AddBetween(selcliente.id, DbType.Int32, 2, 3);
            select.Where.AddLiteral("p.valor > 60", OperadorLogico.AND);

            DataTable rows = new DataProvider(ConnectionContext.GetDefaultConnection()).ExecuteDataTable(select.ToString());

            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal("bia", rows.Rows[0]["nome"]);
            Assert.Equal(70m, rows.Rows[0]["valor"]);
            Assert.Equal("caio", rows.Rows[1]["nome"]);

            // SetAlias sets the alias after construction, as an alternative to passing it to the
            // constructor.
            var byAlias = new Select<selcliente>().SetAlias("x").AddColumn(selcliente.nome);
            byAlias.Where.Add(selcliente.id, DbType.Int32, OperadorRelacional.Igual, 2);
            Assert.Equal("bia", new DataProvider(ConnectionContext.GetDefaultConnection()).ExecuteScalar(byAlias.ToString()));
        }

        [Fact]
        public void ValueFormatting_ForWhereAndArgumentLists()
        {
            Assert.Equal("'O''Brien'", "O'Brien".ToSqlValue());
            Assert.Equal("preco >= 10.5", 10.5m.SqlFormat("preco", OperadorRelacional.MaiorOuIgual).Trim());
            // A string for an anyelement argument gets its quote doubled and a ::TEXT cast.
            Assert.Equal("'d''água'::TEXT", Helper.Format("anyelement", "d'água"));
            // A numeric given as text with a comma is rewritten with a dot and kept quoted.
            Assert.Equal("'1.5'", Helper.Format("numeric", "1,5"));
            Assert.Equal("'{}'", Helper.Format("text[]", new string[0]));
            // A null value with the Igual operator is written as IS Null rather than = NULL.
            Assert.Equal("nome IS Null", Where<string>.Format(new Attributes.DbColumn { ColumnName = "nome", SqlDataType = "varchar", MaxLength = 40 }, OperadorRelacional.Igual, null).Trim());

            var args = new ArgumentBuilder();
            args.Append("int", 1);
            args.Append("varchar", "a");
            Assert.Equal("1, 'a'", args.ToString());
        }

        [Fact]
        public void Insert_WritesTheClockTimestampFunction()
        {
            var insert = new Insert("public", "registro");
            // The ClockTimestamp function value is written as a call without quotes, not as a
            // literal.
            insert.Colunas.AddWithValue("criado", DbType.DateTime, Types.DataBase.FunctionValues.ClockTimestamp);

            Assert.Equal("INSERT INTO public.registro (criado) VALUES (CLOCK_TIMESTAMP())", insert.ToString());
        }
    }
}
