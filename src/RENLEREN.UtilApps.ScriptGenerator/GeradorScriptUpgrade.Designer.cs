namespace RENLEREN.UtilApps.ScriptGenerator
{
    partial class GeradorScriptUpgrade
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GeradorScriptUpgrade));
            this.btnGerar = new System.Windows.Forms.Button();
            this.txtOrigem = new System.Windows.Forms.TextBox();
            this.lblOrigem = new System.Windows.Forms.Label();
            this.radUsarArquvo = new System.Windows.Forms.RadioButton();
            this.btnAbrirOrigem = new System.Windows.Forms.Button();
            this.radUsarDiretorio = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cboCodificao = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.chkApenasUnir = new System.Windows.Forms.CheckBox();
            this.chkSubDir = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnGerar
            // 
            this.btnGerar.Location = new System.Drawing.Point(527, 185);
            this.btnGerar.Name = "btnGerar";
            this.btnGerar.Size = new System.Drawing.Size(177, 58);
            this.btnGerar.TabIndex = 0;
            this.btnGerar.Text = "Gerar Script de Atualização";
            this.btnGerar.UseVisualStyleBackColor = true;
            this.btnGerar.Click += new System.EventHandler(this.btnGerar_Click);
            // 
            // txtOrigem
            // 
            this.txtOrigem.Location = new System.Drawing.Point(129, 15);
            this.txtOrigem.Name = "txtOrigem";
            this.txtOrigem.Size = new System.Drawing.Size(369, 20);
            this.txtOrigem.TabIndex = 1;
            // 
            // lblOrigem
            // 
            this.lblOrigem.AutoSize = true;
            this.lblOrigem.Location = new System.Drawing.Point(16, 17);
            this.lblOrigem.Name = "lblOrigem";
            this.lblOrigem.Size = new System.Drawing.Size(94, 13);
            this.lblOrigem.TabIndex = 2;
            this.lblOrigem.Text = "Arquivo de Origem";
            // 
            // radUsarArquvo
            // 
            this.radUsarArquvo.AutoSize = true;
            this.radUsarArquvo.Location = new System.Drawing.Point(21, 30);
            this.radUsarArquvo.Name = "radUsarArquvo";
            this.radUsarArquvo.Size = new System.Drawing.Size(75, 17);
            this.radUsarArquvo.TabIndex = 3;
            this.radUsarArquvo.Text = "do arquivo";
            this.radUsarArquvo.UseVisualStyleBackColor = true;
            this.radUsarArquvo.CheckedChanged += new System.EventHandler(this.radUsarArquvo_CheckedChanged);
            // 
            // btnAbrirOrigem
            // 
            this.btnAbrirOrigem.Location = new System.Drawing.Point(498, 14);
            this.btnAbrirOrigem.Name = "btnAbrirOrigem";
            this.btnAbrirOrigem.Size = new System.Drawing.Size(24, 20);
            this.btnAbrirOrigem.TabIndex = 4;
            this.btnAbrirOrigem.Text = "...";
            this.btnAbrirOrigem.UseVisualStyleBackColor = true;
            this.btnAbrirOrigem.Click += new System.EventHandler(this.btnAbrirOrigem_Click);
            // 
            // radUsarDiretorio
            // 
            this.radUsarDiretorio.AutoSize = true;
            this.radUsarDiretorio.Checked = true;
            this.radUsarDiretorio.Location = new System.Drawing.Point(21, 53);
            this.radUsarDiretorio.Name = "radUsarDiretorio";
            this.radUsarDiretorio.Size = new System.Drawing.Size(77, 17);
            this.radUsarDiretorio.TabIndex = 5;
            this.radUsarDiretorio.TabStop = true;
            this.radUsarDiretorio.Text = "do diretório";
            this.radUsarDiretorio.UseVisualStyleBackColor = true;
            this.radUsarDiretorio.CheckedChanged += new System.EventHandler(this.radUsarDiretorio_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cboCodificao);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.radUsarArquvo);
            this.groupBox1.Controls.Add(this.radUsarDiretorio);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(138, 146);
            this.groupBox1.TabIndex = 6;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Buscar script";
            // 
            // cboCodificao
            // 
            this.cboCodificao.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboCodificao.FormattingEnabled = true;
            this.cboCodificao.Items.AddRange(new object[] {
            "Default",
            "UNICODE",
            "UTF8",
            "ASCII"});
            this.cboCodificao.Location = new System.Drawing.Point(21, 101);
            this.cboCodificao.Name = "cboCodificao";
            this.cboCodificao.Size = new System.Drawing.Size(96, 21);
            this.cboCodificao.TabIndex = 9;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(18, 85);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(99, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Codificação Origem";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.chkSubDir);
            this.panel1.Controls.Add(this.chkApenasUnir);
            this.panel1.Controls.Add(this.lblOrigem);
            this.panel1.Controls.Add(this.txtOrigem);
            this.panel1.Controls.Add(this.btnAbrirOrigem);
            this.panel1.Location = new System.Drawing.Point(156, 21);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(548, 137);
            this.panel1.TabIndex = 7;
            // 
            // chkApenasUnir
            // 
            this.chkApenasUnir.AutoSize = true;
            this.chkApenasUnir.Location = new System.Drawing.Point(19, 45);
            this.chkApenasUnir.Name = "chkApenasUnir";
            this.chkApenasUnir.Size = new System.Drawing.Size(84, 17);
            this.chkApenasUnir.TabIndex = 8;
            this.chkApenasUnir.Text = "Apenas Unir";
            this.chkApenasUnir.UseVisualStyleBackColor = true;
            // 
            // chkSubDir
            // 
            this.chkSubDir.AutoSize = true;
            this.chkSubDir.Location = new System.Drawing.Point(19, 68);
            this.chkSubDir.Name = "chkSubDir";
            this.chkSubDir.Size = new System.Drawing.Size(127, 17);
            this.chkSubDir.TabIndex = 9;
            this.chkSubDir.Text = "Incluir Sub-diuretórios";
            this.chkSubDir.UseVisualStyleBackColor = true;
            // 
            // GeradorScriptUpgrade
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(731, 255);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnGerar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GeradorScriptUpgrade";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RENLEREN: Gerador de Scripts de Atualização";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.GeradorScriptUpgrade_FormClosing);
            this.Shown += new System.EventHandler(this.GeradorScriptUpgrade_Shown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnGerar;
        private System.Windows.Forms.TextBox txtOrigem;
        private System.Windows.Forms.Label lblOrigem;
        private System.Windows.Forms.RadioButton radUsarArquvo;
        private System.Windows.Forms.Button btnAbrirOrigem;
        private System.Windows.Forms.RadioButton radUsarDiretorio;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.CheckBox chkApenasUnir;
        private System.Windows.Forms.ComboBox cboCodificao;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkSubDir;
    }
}
