/*
 * Drives the GeradorScriptUpgrade window through its named controls, the way a user would. Each
 * test clicks "Gerar" and then finds the file that was produced in the temp folder by name pattern
 * and write time. The test then either reads that file or runs it twice on a new PostgreSQL
 * database. The constructor points Settings at a file in this test's own folder before loading, so
 * values saved when a form closes stay local. Message boxes are caught and closed by a timer that
 * polls the open forms, and Dispose closes any form that is left open.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RENLEREN.Tests;
using Xunit;

namespace RENLEREN.UtilApps.ScriptGenerator.Tests
{
    /// <summary>
    /// The window's jobs, through the form as Program builds it (needs DISPLAY; .ci/run starts Xvfb).
    /// </summary>
    public class GeradorScriptUpgradeTests : IDisposable
    {
        /// <summary>
        /// A fresh temporary folder for each test instance, holding its settings file and its SQL
        /// sources.
        /// </summary>
        private readonly string _work = TestPostgres.NewTempDirectory();
        /// <summary>
        /// The one-second margin lets a file whose stored write time is rounded down below
        /// DateTime.Now still pass the filter in Generate.
        /// </summary>
        private readonly DateTime _start = DateTime.Now.AddSeconds(-1);

        public GeradorScriptUpgradeTests()
        {
            // FileName must be set before Load, so that Load and the later save on close both use
            // this test's file instead of the default one.
            Settings.FileName = Path.Combine(_work, "settings.xml");
            Settings.Load();
        }

        public void Dispose()
        {
            // The list is copied with ToList first, because closing a form removes it from
            // OpenForms while it is being walked.
            Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
        }

        private static T Control<T>(Form form, string name) where T : Control
        {
            // Find with searchAllChildren set looks inside nested containers; Single throws if the
            // name is missing or used twice.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Clicks "Gerar" and returns the file it wrote to the temp folder. OpenForUser then hands the file to
        /// Process.Start; Mono 6.8 cannot open a document that way and the window shows its error box, which is closed here.
        /// </summary>
        private string Generate(Form form, string pattern)
        {
            // Among the temp files that match the pattern and were written since _start, the
            // newest one is taken; Last throws if no file qualifies.
            DismissMessageBox(Control<Button>(form, "btnGerar").PerformClick);
            return new DirectoryInfo(Path.GetTempPath()).GetFiles(pattern)
                .Where(f => f.LastWriteTime >= _start).OrderBy(f => f.LastWriteTime).Last().FullName;
        }

        private GeradorScriptUpgrade ShowForm()
        {
            var form = new GeradorScriptUpgrade();
            form.Show();
            // Lets the window messages queued by Show be handled before the test reads or changes
            // the controls.
            Application.DoEvents();
            return form;
        }

        /// <summary>Runs the action; the first message box it shows is closed and its caption and text returned.</summary>
        private static string[] DismissMessageBox(Action action)
        {
            string[] shown = null;
            // A Forms timer ticks on the UI thread, so it also fires inside the modal loop of a
            // message box opened by action.
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // The message box form is matched by its type name, because the code checks it
                // only by name.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null)
                    return;
                // The message text is read from a non-public field through reflection; the caption
                // comes from the form's Text.
                FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                shown = new[] { box.Text, (string)text.GetValue(box) };
                // The timer is stopped before Close, so only the first box is captured and a later
                // box in the same action is left alone.
                timer.Stop();
                box.Close();
            };
            timer.Start();
            action();
            // Stopped again in case no box appeared; shown then stays null.
            timer.Stop();
            return shown;
        }

        private string WriteSqlDirectory()
        {
            string dir = Path.Combine(_work, "sql");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            // The semicolon inside the INSERT literal and the dollar-quoted function body make
            // statement splitting respect quotes. The second file sits under "sub", so it is only
            // read when subdirectories are included.
            File.WriteAllText(Path.Combine(dir, "01_schema.sql"),
                "CREATE SCHEMA vendas;\n" +
                "CREATE TABLE vendas.cliente (id integer NOT NULL, nome varchar(60));\n" +
                "ALTER TABLE vendas.cliente ADD CONSTRAINT pk_cliente PRIMARY KEY (id);\n" +
                "CREATE TABLE vendas.pedido (id integer NOT NULL, idcliente integer, obs text);\n" +
                "ALTER TABLE vendas.pedido ADD CONSTRAINT pk_pedido PRIMARY KEY (id);\n" +
                "ALTER TABLE vendas.pedido ADD CONSTRAINT fk_pedido_cliente FOREIGN KEY (idcliente) REFERENCES vendas.cliente (id);\n");
            File.WriteAllText(Path.Combine(dir, "sub", "02_alter.sql"),
                "ALTER TABLE vendas.pedido ADD COLUMN valor numeric(10,2);\n" +
                "CREATE INDEX idx_pedido_cliente ON vendas.pedido (idcliente);\n" +
                "INSERT INTO vendas.cliente (id, nome) VALUES (1, 'Maria; da Silva');\n" +
                "CREATE OR REPLACE FUNCTION vendas.fnc_total(pid integer) RETURNS numeric AS $$\n" +
                "BEGIN\n  RETURN (SELECT coalesce(sum(valor), 0) FROM vendas.pedido WHERE idcliente = pid);\nEND;\n$$ LANGUAGE plpgsql;\n");
            return dir;
        }

        [Fact]
        public void GenerateFromDirectory_ScriptRunsTwiceOnPostgres()
        {
            string dir = WriteSqlDirectory();
            var form = ShowForm();
            Control<RadioButton>(form, "radUsarDiretorio").Checked = true;
            Control<TextBox>(form, "txtOrigem").Text = dir;
            // Index 2 selects the third encoding entry; the settings test saves and restores this
            // same index.
            Control<ComboBox>(form, "cboCodificao").SelectedIndex = 2;
            // Including subdirectories brings in sub/02_alter.sql, whose index, row and function
            // are checked below.
            Control<CheckBox>(form, "chkSubDir").Checked = true;

            string script = Generate(form, "upgrade-script_*.sql");
            form.Close();

            string db = TestPostgres.NewDatabase("gen");
            // The same script runs twice on one new database; the queries afterwards check that
            // the objects exist exactly once.
            TestPostgres.Psql(db, file: script);
            TestPostgres.Psql(db, file: script);

            Assert.Equal("vendas.cliente|vendas.pedido", TestPostgres.Psql(db,
                "SELECT string_agg(schemaname || '.' || tablename, '|' ORDER BY tablename) FROM pg_tables WHERE schemaname = 'vendas'"));
            Assert.Equal("Maria; da Silva", TestPostgres.Psql(db, "SELECT nome FROM vendas.cliente"));
            Assert.Equal("1", TestPostgres.Psql(db, "SELECT count(*) FROM pg_indexes WHERE indexname = 'idx_pedido_cliente'"));
            // contype sorts as 'f' before 'p': one foreign key and the two primary keys, with
            // nothing added by the second run.
            Assert.Equal("f,p,p", TestPostgres.Psql(db, "SELECT string_agg(contype::text, ',' ORDER BY contype) FROM pg_constraint WHERE connamespace = 'vendas'::regnamespace"));
            // No pedido rows exist, so coalesce turns the null sum into 0.
            Assert.Equal("0", TestPostgres.Psql(db, "SELECT vendas.fnc_total(1)"));
            // Underscores are escaped because '_' is a LIKE wildcard; an empty result means the
            // script dropped its _tmp_ helper functions.
            Assert.Equal("", TestPostgres.Psql(db, "SELECT proname FROM pg_proc WHERE proname LIKE '\\_tmp\\_%'"));
        }

        [Fact]
        public void GenerateFromFile_WritesTheUpgradeScript()
        {
            string file = Path.Combine(_work, "one.sql");
            File.WriteAllText(file, "CREATE TABLE produto (id integer);\n");
            var form = ShowForm();
            Control<RadioButton>(form, "radUsarArquvo").Checked = true;
            Control<TextBox>(form, "txtOrigem").Text = file;

            // In file mode the output also matches upgrade-script_*.sql.
            string script = File.ReadAllText(Generate(form, "upgrade-script_*.sql"));
            form.Close();

            Assert.StartsWith("CREATE OR REPLACE FUNCTION public._tmp_fnc_objectexists", script);
            // The unqualified table name is checked as public.produto.
            Assert.Contains("IF NOT public._tmp_fnc_objectexists('TABLE', 'public.produto', '') THEN", script);
            // The source file's name appears as a comment line in the script.
            Assert.Contains("-- one.sql", script);
        }

        [Fact]
        public void JoinOnly_ConcatenatesTheDirectoryFiles()
        {
            string dir = Path.Combine(_work, "join");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllText(Path.Combine(dir, "a.sql"), "SELECT 1;");
            File.WriteAllText(Path.Combine(dir, "sub", "b.sql"), "SELECT 2;");
            var form = ShowForm();
            Control<RadioButton>(form, "radUsarDiretorio").Checked = true;
            Control<TextBox>(form, "txtOrigem").Text = dir;
            // chkSubDir is left as the fresh settings file gives it; the assertions show that
            // sub/b.sql is not joined.
            Control<CheckBox>(form, "chkApenasUnir").Checked = true;

            // The joined output is found with the broad "*.sql" pattern, so it is simply the
            // newest .sql written since _start.
            string joined = File.ReadAllText(Generate(form, "*.sql"));
            form.Close();

            Assert.Contains("SELECT 1;", joined);
            Assert.DoesNotContain("SELECT 2;", joined);
        }

        [Fact]
        public void Generate_WarnsOnEmptyOrMissingSource()
        {
            var form = ShowForm();
            var button = Control<Button>(form, "btnGerar");
            var source = Control<TextBox>(form, "txtOrigem");

            source.Text = "";
            // With empty text, the source check comes before the mode checks and gives its own
            // warning.
            Assert.Equal(new[] { "Atenção", "Informe um arquivo ou diretorio de origem" }, DismissMessageBox(button.PerformClick));

            Control<RadioButton>(form, "radUsarArquvo").Checked = true;
            source.Text = Path.Combine(_work, "missing.sql");
            // The mode is chosen before the path is set, so each warning matches the radio button
            // that is checked.
            Assert.Equal(new[] { "Atenção", "O arquivo selecionado não existe" }, DismissMessageBox(button.PerformClick));

            Control<RadioButton>(form, "radUsarDiretorio").Checked = true;
            source.Text = Path.Combine(_work, "missing");
            Assert.Equal(new[] { "Atenção", "O diretorio selecionado não existe" }, DismissMessageBox(button.PerformClick));
            form.Close();
        }

        [Fact]
        public void Settings_AreSavedOnCloseAndComeBackAtTheNextStart()
        {
            var form = ShowForm();
            Control<RadioButton>(form, "radUsarDiretorio").Checked = true;
            // The path is never used to generate, so it does not need to exist.
            Control<TextBox>(form, "txtOrigem").Text = "/srv/scripts";
            Control<ComboBox>(form, "cboCodificao").SelectedIndex = 2;
            Control<CheckBox>(form, "chkApenasUnir").Checked = true;
            Control<CheckBox>(form, "chkSubDir").Checked = true;
            // Closing the form writes the control values to the settings file set in the
            // constructor.
            form.Close();

            // Re-reading the file before the second form is built makes that form start from what
            // was saved.
            Settings.Load();
            var again = ShowForm();
            Assert.True(Control<RadioButton>(again, "radUsarDiretorio").Checked);
            Assert.Equal("/srv/scripts", Control<TextBox>(again, "txtOrigem").Text);
            Assert.Equal(2, Control<ComboBox>(again, "cboCodificao").SelectedIndex);
            Assert.True(Control<CheckBox>(again, "chkApenasUnir").Checked);
            Assert.True(Control<CheckBox>(again, "chkSubDir").Checked);
            again.Close();
        }
    }
}
