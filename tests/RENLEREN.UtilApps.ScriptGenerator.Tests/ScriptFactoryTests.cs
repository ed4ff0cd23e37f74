/*
 * Feeds raw SQL text to ScriptFactory.CreateFromUnpreparedScript, which writes an upgrade script
 * into the temp folder, and checks how each statement is rewritten. Statements are wrapped in
 * calls to public._tmp_fnc_objectexists(kind, table, object): IF NOT guards creations and IF
 * guards changes and drops. The last test runs a generated script twice on PostgreSQL to show that
 * the guards keep the objects and the data unchanged.
 */
using System.IO;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.UtilApps.ScriptGenerator.Tests
{
    public class ScriptFactoryTests
    {
        private static string Generate(string sql)
        {
            // CreateFromUnpreparedScript returns the FileInfo of the written script, and its text
            // is read back.
            return File.ReadAllText(new ScriptFactory().CreateFromUnpreparedScript(sql, Path.GetTempPath()).FullName);
        }

        [Fact]
        public void EachStatementKind_IsWrappedInItsExistenceCheck()
        {
            string script = Generate(
                "CREATE SEQUENCE s.seq_a;\n" +
                "ALTER SEQUENCE s.seq_a RESTART 1;\n" +
                "ALTER TABLE s.t RENAME TO t2;\n" +
                "DROP TABLE s.old;\n" +
                "COMMENT ON TABLE s.t IS 'x';\n" +
                "COMMENT ON COLUMN s.t.c IS 'y';\n" +
                "ALTER TABLE s.t RENAME c TO d;\n" +
                "UPDATE s.t SET c = 1;\n" +
                "DELETE FROM s.t;\n" +
                "ALTER TABLE s.t ADD CONSTRAINT uq_t UNIQUE (c);\n" +
                "ALTER TABLE s.t ADD CONSTRAINT ck_t CHECK (c > 0);\n" +
                "ALTER TABLE s.t RENAME CONSTRAINT uq_t TO uq_t2;\n" +
                "ALTER TABLE s.t DROP CONSTRAINT ck_t;\n" +
                "ALTER TABLE s.t DROP COLUMN c;\n" +
                "SELECT s.fnc_recalcula(1);\n" +
                "CREATE VIEW s.v AS SELECT s.fnc_total(id) FROM s.t;\n" +
                "SELECT s.fnc_total(abs(id)) FROM s.t WHERE id > 0;\n");

            // Creating a sequence is guarded by IF NOT exists, while the ALTER SEQUENCE and DROP
            // TABLE below are guarded by IF exists.
            Assert.Contains("IF NOT public._tmp_fnc_objectexists('SEQUENCE', 's.seq_a', '') THEN", script);
            // Carriage returns are removed so the tab-indented statement under its IF matches
            // whichever line ending the script uses.
            Assert.Contains("IF public._tmp_fnc_objectexists('SEQUENCE', 's.seq_a', '') THEN\n\tALTER SEQUENCE", script.Replace("\r", ""));
            Assert.Contains("IF public._tmp_fnc_objectexists('TABLE', 's.old', '') THEN", script);
            // A column name is split from its table: COMMENT ON COLUMN s.t.c becomes table 's.t'
            // and object 'c'.
            Assert.Contains("IF public._tmp_fnc_objectexists('COLUMN', 's.t', 'c') THEN\n\tCOMMENT ON COLUMN", script.Replace("\r", ""));
            Assert.Contains("IF public._tmp_fnc_objectexists('COLUMN', 's.t', 'c') THEN\n\tALTER TABLE s.t RENAME c TO d;", script.Replace("\r", ""));
            // The script includes a PL/pgSQL handler for the undefined_column and
            // foreign_key_violation conditions.
            Assert.Contains("WHEN undefined_column OR foreign_key_violation THEN", script);
            Assert.Contains("IF NOT public._tmp_fnc_objectexists('UNIQUE CONSTRAINT', 's.t', 'uq_t') THEN", script);
            Assert.Contains("IF NOT public._tmp_fnc_objectexists('CHECK CONSTRAINT', 's.t', 'ck_t') THEN", script);
            // Constraint renames and drops are checked with the general kind 'CONSTRAINT' and run
            // through EXECUTE as a quoted string, two tabs deep.
            Assert.Contains("IF public._tmp_fnc_objectexists('CONSTRAINT', 's.t', 'uq_t') THEN\n\t\tEXECUTE 'ALTER TABLE s.t RENAME CONSTRAINT uq_t TO uq_t2';", script.Replace("\r", ""));
            Assert.Contains("IF public._tmp_fnc_objectexists('CONSTRAINT', 's.t', 'ck_t') THEN\n\t\tEXECUTE 'ALTER TABLE s.t DROP CONSTRAINT ck_t';", script.Replace("\r", ""));
            Assert.Contains("\tIF public._tmp_fnc_objectexists('COLUMN', 's.t', 'c') THEN\n\t\tALTER TABLE s.t DROP COLUMN c;", script.Replace("\r", ""));
            // A bare SELECT becomes PERFORM, which PL/pgSQL requires to discard a result; the
            // SELECT inside CREATE VIEW is left unchanged.
            Assert.Contains("PERFORM s.fnc_recalcula(1);", script);
            Assert.Contains("CREATE VIEW s.v AS SELECT s.fnc_total(id) FROM s.t;", script);
            Assert.Contains("PERFORM s.fnc_total(abs(id)) FROM s.t WHERE id > 0;", script);
            // The helper is created at the start and dropped by its full signature at the very
            // end.
            Assert.EndsWith("DROP FUNCTION public._tmp_fnc_objectexists(pctipo text, pcnometabela text, pcnomeobjeto text);", script);
        }

        [Fact]
        public void SearchPath_CarriesItsSchemaToUnqualifiedNames()
        {
            // The schema set in search_path is created with a guard and then applied to
            // unqualified names: item becomes estoque.item.
            string script = Generate("SET search_path = estoque;\nCREATE TABLE item (id int);\nCREATE INDEX idx_item ON item (id);\n");

            Assert.Contains("\tCREATE SCHEMA estoque;", script);
            Assert.Contains("IF NOT public._tmp_fnc_objectexists('TABLE', 'estoque.item', '') THEN", script);
            // Index checks pass the table and the index name separately.
            Assert.Contains("IF NOT public._tmp_fnc_objectexists('INDEX', 'estoque.item', 'idx_item') THEN", script);
        }

        [Fact]
        public void FunctionsAndTriggers_AreKeptWholeOutsideTheUpgradeBlocks()
        {
            const string trigger = "CREATE OR REPLACE FUNCTION s.trg_t() RETURNS SETOF TRIGGER AS $$ BEGIN RETURN NEW; END; $$ LANGUAGE plpgsql; " +
                "CREATE TRIGGER trg_t BEFORE INSERT ON s.t FOR EACH ROW EXECUTE PROCEDURE s.trg_t();";
            const string function = "CREATE FUNCTION s.soma(a int, b int) RETURNS int AS $$ SELECT a + b; $$ LANGUAGE sql;";
            string script = Generate("CREATE TABLE s.t (id int);\n" + trigger + "\n" + function + "\nINSERT INTO s.t VALUES (1);\n");

            // Function and trigger texts are kept verbatim, with their inner semicolons, and not
            // broken into guarded parts.
            Assert.Contains(trigger, script);
            Assert.Contains(function, script);
            // The function keeps its position before the INSERT that follows it in the source.
            Assert.True(script.IndexOf(function) < script.IndexOf("INSERT INTO s.t VALUES (1);"));
        }

        [Fact]
        public void GeneratedScript_KeepsObjectsWhenRunTwice()
        {
            string file = new ScriptFactory().CreateFromUnpreparedScript(
                "CREATE SCHEMA loja;\nCREATE TABLE loja.cor (id int PRIMARY KEY, nome text);\n" +
                "INSERT INTO loja.cor VALUES (1, 'azul; -- /* nao e comentario */\nclaro');\n" +
                "ALTER TABLE loja.cor ADD COLUMN codigo text;\nCREATE UNIQUE INDEX uq_cor_codigo ON loja.cor (codigo);\n", Path.GetTempPath()).FullName;
            string db = TestPostgres.NewDatabase("rules");

            TestPostgres.Psql(db, file: file);
            TestPostgres.Psql(db, file: file);

            // A single row shows that the second run inserted nothing; the trailing '|' is the
            // null codigo column.
            Assert.Equal("1|azul; -- /* nao e comentario */\nclaro|", TestPostgres.Psql(db, "SELECT * FROM loja.cor"));
            // The unique index exists once with its original name.
            Assert.Equal("uq_cor_codigo", TestPostgres.Psql(db, "SELECT indexname FROM pg_indexes WHERE tablename = 'cor' AND indexname LIKE 'uq%'"));
        }
    }
}
