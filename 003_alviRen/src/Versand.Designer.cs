namespace alviRen {
    partial class Versand {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.Windows.Forms.RichTextBox eingabeFeld;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonBold;
        private System.Windows.Forms.ToolStripButton toolStripButtonKursiv;
        private System.Windows.Forms.ToolStripButton toolStripButtonUnterstrichen;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonHeader1;
        private System.Windows.Forms.ToolStripButton toolStripButtonHeader2;
        private System.Windows.Forms.ToolStripButton toolStripButtonHeader3;
        private System.Windows.Forms.Label an_lbl;
        private System.Windows.Forms.Label anhang_lbl;
        private System.Windows.Forms.ComboBox empfaenger_cb;
        private System.Windows.Forms.Button senden_btn;
        private System.Windows.Forms.Button exit_btn;
        private System.Windows.Forms.Label betreff_lbl;
        private System.Windows.Forms.TextBox betreff_tb;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton fontSmaller_btn;
        private System.Windows.Forms.ToolStripButton fontBigger_btn;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Button anhangAendern_btn;
        private System.Windows.Forms.OpenFileDialog anhangDialog;
        private System.Windows.Forms.ComboBox anhang_tb;
        private System.Windows.Forms.Label zipPw_lbl;
        private System.Windows.Forms.TextBox zipPw_tb;
        private System.Windows.Forms.Label help;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Versand));
            eingabeFeld = new System.Windows.Forms.RichTextBox();
            toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            toolStrip1 = new System.Windows.Forms.ToolStrip();
            toolStripButtonBold = new System.Windows.Forms.ToolStripButton();
            toolStripButtonKursiv = new System.Windows.Forms.ToolStripButton();
            toolStripButtonUnterstrichen = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            toolStripButtonHeader1 = new System.Windows.Forms.ToolStripButton();
            toolStripButtonHeader2 = new System.Windows.Forms.ToolStripButton();
            toolStripButtonHeader3 = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            fontSmaller_btn = new System.Windows.Forms.ToolStripButton();
            fontBigger_btn = new System.Windows.Forms.ToolStripButton();
            an_lbl = new System.Windows.Forms.Label();
            anhang_lbl = new System.Windows.Forms.Label();
            empfaenger_cb = new System.Windows.Forms.ComboBox();
            senden_btn = new System.Windows.Forms.Button();
            exit_btn = new System.Windows.Forms.Button();
            betreff_lbl = new System.Windows.Forms.Label();
            betreff_tb = new System.Windows.Forms.TextBox();
            toolTip1 = new System.Windows.Forms.ToolTip(components);
            anhang_tb = new System.Windows.Forms.ComboBox();
            zipPw_tb = new System.Windows.Forms.TextBox();
            anhangAendern_btn = new System.Windows.Forms.Button();
            folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            anhangDialog = new System.Windows.Forms.OpenFileDialog();
            zipPw_lbl = new System.Windows.Forms.Label();
            help = new System.Windows.Forms.Label();
            toolStripContainer1.ContentPanel.SuspendLayout();
            toolStripContainer1.SuspendLayout();
            toolStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // eingabeFeld
            // 
            eingabeFeld.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            eingabeFeld.Cursor = System.Windows.Forms.Cursors.IBeam;
            eingabeFeld.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            eingabeFeld.Location = new System.Drawing.Point(12, 177);
            eingabeFeld.Name = "eingabeFeld";
            eingabeFeld.Size = new System.Drawing.Size(394, 283);
            eingabeFeld.TabIndex = 4;
            eingabeFeld.Text = "";
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.ContentPanel
            // 
            toolStripContainer1.ContentPanel.Controls.Add(toolStrip1);
            toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(392, 1);
            toolStripContainer1.Location = new System.Drawing.Point(14, 145);
            toolStripContainer1.Name = "toolStripContainer1";
            toolStripContainer1.Size = new System.Drawing.Size(392, 26);
            toolStripContainer1.TabIndex = 5;
            toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStrip1
            // 
            toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { toolStripButtonBold, toolStripButtonKursiv, toolStripButtonUnterstrichen, toolStripSeparator1, toolStripButtonHeader1, toolStripButtonHeader2, toolStripButtonHeader3, toolStripSeparator2, fontSmaller_btn, fontBigger_btn });
            toolStrip1.Location = new System.Drawing.Point(0, -1);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new System.Drawing.Size(252, 27);
            toolStrip1.Stretch = true;
            toolStrip1.TabIndex = 0;
            // 
            // toolStripButtonBold
            // 
            toolStripButtonBold.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            toolStripButtonBold.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            toolStripButtonBold.Image = (System.Drawing.Image)resources.GetObject("toolStripButtonBold.Image");
            toolStripButtonBold.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonBold.Name = "toolStripButtonBold";
            toolStripButtonBold.Size = new System.Drawing.Size(23, 24);
            toolStripButtonBold.Text = "B";
            // 
            // toolStripButtonKursiv
            // 
            toolStripButtonKursiv.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            toolStripButtonKursiv.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point);
            toolStripButtonKursiv.Image = (System.Drawing.Image)resources.GetObject("toolStripButtonKursiv.Image");
            toolStripButtonKursiv.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonKursiv.Name = "toolStripButtonKursiv";
            toolStripButtonKursiv.Size = new System.Drawing.Size(23, 24);
            toolStripButtonKursiv.Text = "K";
            // 
            // toolStripButtonUnterstrichen
            // 
            toolStripButtonUnterstrichen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            toolStripButtonUnterstrichen.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point);
            toolStripButtonUnterstrichen.Image = (System.Drawing.Image)resources.GetObject("toolStripButtonUnterstrichen.Image");
            toolStripButtonUnterstrichen.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonUnterstrichen.Name = "toolStripButtonUnterstrichen";
            toolStripButtonUnterstrichen.Size = new System.Drawing.Size(23, 24);
            toolStripButtonUnterstrichen.Text = "U";
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // toolStripButtonHeader1
            // 
            toolStripButtonHeader1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            toolStripButtonHeader1.Font = new System.Drawing.Font("Segoe UI Black", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            toolStripButtonHeader1.Image = (System.Drawing.Image)resources.GetObject("toolStripButtonHeader1.Image");
            toolStripButtonHeader1.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonHeader1.Name = "toolStripButtonHeader1";
            toolStripButtonHeader1.Size = new System.Drawing.Size(32, 24);
            toolStripButtonHeader1.Text = "H1";
            // 
            // toolStripButtonHeader2
            // 
            toolStripButtonHeader2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            toolStripButtonHeader2.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            toolStripButtonHeader2.Image = (System.Drawing.Image)resources.GetObject("toolStripButtonHeader2.Image");
            toolStripButtonHeader2.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonHeader2.Name = "toolStripButtonHeader2";
            toolStripButtonHeader2.Size = new System.Drawing.Size(33, 24);
            toolStripButtonHeader2.Text = "H2";
            // 
            // toolStripButtonHeader3
            // 
            toolStripButtonHeader3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            toolStripButtonHeader3.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            toolStripButtonHeader3.Image = (System.Drawing.Image)resources.GetObject("toolStripButtonHeader3.Image");
            toolStripButtonHeader3.ImageTransparentColor = System.Drawing.Color.Magenta;
            toolStripButtonHeader3.Name = "toolStripButtonHeader3";
            toolStripButtonHeader3.Size = new System.Drawing.Size(32, 24);
            toolStripButtonHeader3.Text = "H3";
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // fontSmaller_btn
            // 
            fontSmaller_btn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            fontSmaller_btn.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            fontSmaller_btn.Image = (System.Drawing.Image)resources.GetObject("fontSmaller_btn.Image");
            fontSmaller_btn.ImageTransparentColor = System.Drawing.Color.Magenta;
            fontSmaller_btn.Name = "fontSmaller_btn";
            fontSmaller_btn.Size = new System.Drawing.Size(29, 24);
            fontSmaller_btn.Text = "A-";
            // 
            // fontBigger_btn
            // 
            fontBigger_btn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            fontBigger_btn.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            fontBigger_btn.Image = (System.Drawing.Image)resources.GetObject("fontBigger_btn.Image");
            fontBigger_btn.ImageTransparentColor = System.Drawing.Color.Magenta;
            fontBigger_btn.Name = "fontBigger_btn";
            fontBigger_btn.Size = new System.Drawing.Size(33, 24);
            fontBigger_btn.Text = "A+";
            // 
            // an_lbl
            // 
            an_lbl.AutoSize = true;
            an_lbl.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            an_lbl.Location = new System.Drawing.Point(12, 17);
            an_lbl.Name = "an_lbl";
            an_lbl.Size = new System.Drawing.Size(27, 20);
            an_lbl.TabIndex = 6;
            an_lbl.Text = "An";
            // 
            // anhang_lbl
            // 
            anhang_lbl.AutoSize = true;
            anhang_lbl.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            anhang_lbl.Location = new System.Drawing.Point(12, 46);
            anhang_lbl.Name = "anhang_lbl";
            anhang_lbl.Size = new System.Drawing.Size(60, 20);
            anhang_lbl.TabIndex = 7;
            anhang_lbl.Text = "Anhang";
            // 
            // empfaenger_cb
            // 
            empfaenger_cb.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            empfaenger_cb.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            empfaenger_cb.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            empfaenger_cb.FormattingEnabled = true;
            empfaenger_cb.Location = new System.Drawing.Point(78, 14);
            empfaenger_cb.Name = "empfaenger_cb";
            empfaenger_cb.Size = new System.Drawing.Size(289, 23);
            empfaenger_cb.TabIndex = 1;
            toolTip1.SetToolTip(empfaenger_cb, "Die Mailaddresse des Empfängers");
            empfaenger_cb.SelectedValueChanged += empfaenger_cb_SelectedValueChanged;
            // 
            // senden_btn
            // 
            senden_btn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            senden_btn.Location = new System.Drawing.Point(331, 466);
            senden_btn.Name = "senden_btn";
            senden_btn.Size = new System.Drawing.Size(75, 23);
            senden_btn.TabIndex = 5;
            senden_btn.Text = "Senden";
            senden_btn.UseVisualStyleBackColor = true;
            senden_btn.Click += senden_btn_Click;
            // 
            // exit_btn
            // 
            exit_btn.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            exit_btn.Location = new System.Drawing.Point(14, 466);
            exit_btn.Name = "exit_btn";
            exit_btn.Size = new System.Drawing.Size(75, 23);
            exit_btn.TabIndex = 6;
            exit_btn.Text = "Abbrechen";
            exit_btn.UseVisualStyleBackColor = true;
            exit_btn.Click += exit_btn_Click;
            // 
            // betreff_lbl
            // 
            betreff_lbl.AutoSize = true;
            betreff_lbl.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            betreff_lbl.Location = new System.Drawing.Point(12, 75);
            betreff_lbl.Name = "betreff_lbl";
            betreff_lbl.Size = new System.Drawing.Size(54, 20);
            betreff_lbl.TabIndex = 12;
            betreff_lbl.Text = "Betreff";
            // 
            // betreff_tb
            // 
            betreff_tb.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            betreff_tb.Cursor = System.Windows.Forms.Cursors.IBeam;
            betreff_tb.Location = new System.Drawing.Point(78, 72);
            betreff_tb.Name = "betreff_tb";
            betreff_tb.Size = new System.Drawing.Size(328, 23);
            betreff_tb.TabIndex = 3;
            toolTip1.SetToolTip(betreff_tb, "Der Betreff der gesendeten Nachricht");
            betreff_tb.WordWrap = false;
            // 
            // anhang_tb
            // 
            anhang_tb.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            anhang_tb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            anhang_tb.FormattingEnabled = true;
            anhang_tb.Location = new System.Drawing.Point(78, 43);
            anhang_tb.Name = "anhang_tb";
            anhang_tb.Size = new System.Drawing.Size(247, 23);
            anhang_tb.TabIndex = 13;
            anhang_tb.TabStop = false;
            toolTip1.SetToolTip(anhang_tb, "Die zur Übermittlung bereitgestellten Dateien. Ordner sollten gezippt werden.");
            anhang_tb.SelectedIndexChanged += anhang_tb_SelectedIndexChanged;
            // 
            // zipPw_tb
            // 
            zipPw_tb.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            zipPw_tb.Cursor = System.Windows.Forms.Cursors.IBeam;
            zipPw_tb.Location = new System.Drawing.Point(78, 101);
            zipPw_tb.Name = "zipPw_tb";
            zipPw_tb.Size = new System.Drawing.Size(328, 23);
            zipPw_tb.TabIndex = 15;
            toolTip1.SetToolTip(zipPw_tb, "Das Passwort, mit der ggf. erstellte ZIP Dateien verschlüsselt werden sollen.");
            zipPw_tb.WordWrap = false;
            // 
            // anhangAendern_btn
            // 
            anhangAendern_btn.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            anhangAendern_btn.Location = new System.Drawing.Point(331, 43);
            anhangAendern_btn.Name = "anhangAendern_btn";
            anhangAendern_btn.Size = new System.Drawing.Size(75, 23);
            anhangAendern_btn.TabIndex = 2;
            anhangAendern_btn.Text = "Ändern";
            toolTip1.SetToolTip(anhangAendern_btn, "Wählen Sie hier Dateien aus, welche verschickt werden sollen");
            anhangAendern_btn.UseVisualStyleBackColor = true;
            anhangAendern_btn.Click += anhangAendern_btn_Click;
            // 
            // anhangDialog
            // 
            anhangDialog.FileName = "Wählen Sie eine Datei aus";
            // 
            // zipPw_lbl
            // 
            zipPw_lbl.AutoSize = true;
            zipPw_lbl.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            zipPw_lbl.Location = new System.Drawing.Point(12, 104);
            zipPw_lbl.Name = "zipPw_lbl";
            zipPw_lbl.Size = new System.Drawing.Size(58, 20);
            zipPw_lbl.TabIndex = 14;
            zipPw_lbl.Text = "ZIP-PW";
            // 
            // help
            // 
            help.AutoSize = true;
            help.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            help.Image = (System.Drawing.Image)resources.GetObject("help.Image");
            help.Location = new System.Drawing.Point(373, 9);
            help.Name = "help";
            help.Size = new System.Drawing.Size(33, 20);
            help.TabIndex = 16;
            help.Text = "      ";
            toolTip1.SetToolTip(help, "Hilfe");
            help.MouseClick += help_MouseClick;
            // 
            // Versand
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(418, 501);
            Controls.Add(help);
            Controls.Add(zipPw_tb);
            Controls.Add(zipPw_lbl);
            Controls.Add(anhang_tb);
            Controls.Add(anhangAendern_btn);
            Controls.Add(betreff_tb);
            Controls.Add(betreff_lbl);
            Controls.Add(exit_btn);
            Controls.Add(senden_btn);
            Controls.Add(empfaenger_cb);
            Controls.Add(anhang_lbl);
            Controls.Add(an_lbl);
            Controls.Add(toolStripContainer1);
            Controls.Add(eingabeFeld);
            MaximizeBox = false;
            MaximumSize = new System.Drawing.Size(434, 540);
            MinimumSize = new System.Drawing.Size(434, 540);
            Name = "Versand";
            ShowIcon = false;
            Text = "rentarix Versand";
            toolStripContainer1.ContentPanel.ResumeLayout(false);
            toolStripContainer1.ContentPanel.PerformLayout();
            toolStripContainer1.ResumeLayout(false);
            toolStripContainer1.PerformLayout();
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
