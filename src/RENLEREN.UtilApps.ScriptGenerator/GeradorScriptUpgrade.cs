/*
 * Drives the upgrade-script form: the user picks a source file or directory, an encoding and
 * options, and the generate button either hands the source to ScriptFactory or concatenates the
 * directory's files into a temporary .sql file, then opens the result. Form state is copied into
 * Settings.Current by SaveSettings before every generation and on closing, and copied back by
 * LoadSettings when the form is first shown. Folder choices made with the browse button are stored
 * separately in Properties.Settings.Default.LastDirectory.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace RENLEREN.UtilApps.ScriptGenerator
{
    public partial class GeradorScriptUpgrade : Form
    {
        public GeradorScriptUpgrade()
        {
            InitializeComponent();
            // This value is only a starting point, because the Shown handler later runs
            // LoadSettings, which overwrites the text box with Settings.Current.SourcePath.
            txtOrigem.Text = Properties.Settings.Default.LastDirectory;
            cboCodificao.SelectedIndex = 0;
        }

        /// <summary>
        /// Maps the combo's position to an encoding, in the order its items were added: 1 gives
        /// "UNICODE" (UTF-16), 2 gives "UTF8" and 3 gives "ASCII". Index 0 ("Default"), or -1 with
        /// nothing selected, falls to Encoding.Default.
        /// </summary>
        private System.Text.Encoding GetEncoding()
        {
            switch (cboCodificao.SelectedIndex)
            {
                case 1:
                    return System.Text.Encoding.Unicode;
                case 2:
                    return System.Text.Encoding.UTF8;
                case 3:
                    return System.Text.Encoding.ASCII;
                default:
                    return System.Text.Encoding.Default;
            }
        }

        /// <summary>
        /// Which dialog opens follows the radio buttons. Only an OK result changes the text box and
        /// the stored last directory; for a file, just its folder is stored.
        /// </summary>
        private void btnAbrirOrigem_Click(object sender, EventArgs e)
        {
            if (radUsarDiretorio.Checked)
            {
                var browser = new FolderBrowserDialog();
                if (!string.IsNullOrEmpty(Properties.Settings.Default.LastDirectory))
                {
                    browser.SelectedPath = Properties.Settings.Default.LastDirectory;
                }
                if (browser.ShowDialog(this) == DialogResult.OK)
                {
                    txtOrigem.Text = browser.SelectedPath;
                    Properties.Settings.Default.LastDirectory = browser.SelectedPath;
                    Properties.Settings.Default.Save();
                }
            }
            else
            {
                var browser = new OpenFileDialog();
                if (!string.IsNullOrEmpty(Properties.Settings.Default.LastDirectory))
                {
                    browser.InitialDirectory = Properties.Settings.Default.LastDirectory;
                }
                browser.Filter = "Arquivos Sql|*.sql;*.psql";
                if (browser.ShowDialog(this) == DialogResult.OK)
                {
                    txtOrigem.Text = browser.FileName;
                    Properties.Settings.Default.LastDirectory = Path.GetDirectoryName(browser.FileName);
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Every validation failure warns the user and moves focus to the browse button, so nothing
        /// is generated from a missing path.
        /// </summary>
        private void btnGerar_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtOrigem.Text))
            {
                MessageBox.Show(this, "Informe um arquivo ou diretorio de origem", "Atenção",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                btnAbrirOrigem.Focus();
                return;
            }

            if (radUsarArquvo.Checked)
            {
                if (!System.IO.File.Exists(txtOrigem.Text))
                {
                    MessageBox.Show(this, "O arquivo selecionado não existe", "Atenção",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    btnAbrirOrigem.Focus();
                    return;
                }
            }
            else
            {
                if (!System.IO.Directory.Exists(txtOrigem.Text))
                {
                    MessageBox.Show(this, "O diretorio selecionado não existe", "Atenção",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    btnAbrirOrigem.Focus();
                    return;
                }
            }

            // Settings are saved before generation, so the user's choices persist even if
            // generation throws below.
            SaveSettings();

            var factory = new ScriptFactory() { IncludeSubDirectories = chkSubDir.Checked };

            try
            {
                // Join mode with a file source makes JoinFiles return null, so nothing is opened
                // and no error is shown.
                if (chkApenasUnir.Checked)
                {   //Apenas Unir
                    string destFile = JoinFiles();
                    if (destFile != null)
                    {
                        new FileInfo(destFile).OpenForUser();
                    }
                }
                else
                {
                    FileInfo info;
                    if (radUsarArquvo.Checked)
                    {
                        info = factory.CreateFromFile(txtOrigem.Text);
                    }
                    else
                    {
                        // Only the directory path passes the chosen encoding to the factory.
                        info = factory.CreateFromDirectory(txtOrigem.Text,
                            GetEncoding());
                    }
                    info.OpenForUser();
                }
            }
            catch (Exception ex)
            {
                // The message shows the exception text followed by its inner exception, which
                // formats as empty when there is none.
                MessageBox.Show(this, string.Format(@"Ocorreu um erro: {0}	{1}", ex.Message, ex.InnerException), "Erro",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Concatenates every non-directory entry under the source folder, in IOHelper's order and
        /// whatever its extension, into a new randomly named .sql file in the temp folder. Each
        /// file is read with the chosen encoding and followed by a blank line, and the output uses
        /// StreamWriter's default UTF-8. The caller owns the returned path.
        /// </summary>
        public string JoinFiles()
        {
            if (radUsarArquvo.Checked)
            {
                return null;
            }
            string[] files = IOHelper.EnumerateFiles(txtOrigem.Text,
                chkSubDir.Checked).ToArray();
            string destFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".sql");
            using (var sw = new StreamWriter(destFile))
            {
                sw.AutoFlush = true;
                foreach (string fileName in files)
                {
                    sw.WriteLine(File.ReadAllText(fileName, GetEncoding()));
                    sw.WriteLine();

                }
                sw.Close();
            }
            return destFile;
        }

        private void radUsarArquvo_CheckedChanged(object sender, EventArgs e)
        {
            AlteraLabel();
        }

        private void radUsarDiretorio_CheckedChanged(object sender, EventArgs e)
        {
            AlteraLabel();
        }

        /// <summary>
        /// Both radio buttons raise CheckedChanged on one switch, so this runs twice; it reads only
        /// radUsarArquvo, so both calls set the same text.
        /// </summary>
        void AlteraLabel()
        {
            if (radUsarArquvo.Checked)
            {
                lblOrigem.Text = "Arquivo de Origem";
            }
            else
            {
                lblOrigem.Text = "Diretório de Origem";
            }
        }

        /// <summary>
        /// Any Source other than File selects the directory button. The encoding is applied only
        /// when one was stored, so the index set in the constructor stays otherwise.
        /// </summary>
        void LoadSettings()
        {
            if (Settings.Current.Source == Settings.SourceTypes.File)
            {
                radUsarArquvo.Checked = true;
            }
            else
            {
                radUsarDiretorio.Checked = true;
            }

            if (Settings.Current.SourceEncoding != null)
            {
                cboCodificao.Text = Settings.Current.SourceEncoding;
            }
            txtOrigem.Text = Settings.Current.SourcePath;
            chkApenasUnir.Checked = Settings.Current.JoinOnly;
            chkSubDir.Checked = Settings.Current.SearchAllDirectories;
        }

        /// <summary>
        /// Writes every option to Settings.Current and persists it. It is called before each
        /// generation and again when the form closes.
        /// </summary>
        void SaveSettings()
        {
            Settings.Current.Source = radUsarArquvo.Checked ? Settings.SourceTypes.File : Settings.SourceTypes.Directory;
            Settings.Current.SourceEncoding = cboCodificao.Text;
            Settings.Current.SourcePath = txtOrigem.Text;
            Settings.Current.JoinOnly = chkApenasUnir.Checked;
            Settings.Current.SearchAllDirectories = chkSubDir.Checked;
            Settings.Current.Save();
        }

        private void GeradorScriptUpgrade_Shown(object sender, EventArgs e)
        {
            LoadSettings();
        }

        private void GeradorScriptUpgrade_FormClosing(object sender, FormClosingEventArgs e)
        {
            SaveSettings();
        }
    }
}
