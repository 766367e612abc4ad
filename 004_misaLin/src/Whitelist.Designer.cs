namespace misaLin
{
    partial class Whitelist
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Whitelist));
            this.exit = new System.Windows.Forms.Button();
            this.whitelistdata = new System.Windows.Forms.ListView();
            this.datenbankzugriff = new System.Windows.Forms.GroupBox();
            this.sqlitePfad = new System.Windows.Forms.TextBox();
            this.sqlite = new System.Windows.Forms.RadioButton();
            this.mariadb = new System.Windows.Forms.RadioButton();
            this.dateipfadSQLite = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.datenbankZugriffAnpassen = new System.Windows.Forms.Button();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.txtUser = new System.Windows.Forms.TextBox();
            this.txtPW = new System.Windows.Forms.TextBox();
            this.txtDB = new System.Windows.Forms.TextBox();
            this.txtHost = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btn_anzeigen = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.freigeben = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.aktualisieren = new System.Windows.Forms.Button();
            this.btn_mdn = new System.Windows.Forms.Button();
            this.btn_ndr = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.ausblendenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.freigabeÄndernToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.löschenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mDNÄndernToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.nDRÄndernToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zertifikatÄndernToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zIPPasswortÄndernToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btn_changeView = new System.Windows.Forms.Button();
            this.datenbankzugriff.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // exit
            // 
            this.exit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.exit.Location = new System.Drawing.Point(1051, 406);
            this.exit.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.exit.Name = "exit";
            this.exit.Size = new System.Drawing.Size(61, 27);
            this.exit.TabIndex = 0;
            this.exit.Text = "OK";
            this.exit.UseVisualStyleBackColor = true;
            this.exit.Click += new System.EventHandler(this.exit_Click);
            // 
            // whitelistdata
            // 
            this.whitelistdata.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.whitelistdata.Location = new System.Drawing.Point(15, 15);
            this.whitelistdata.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.whitelistdata.Name = "whitelistdata";
            this.whitelistdata.Size = new System.Drawing.Size(847, 417);
            this.whitelistdata.TabIndex = 1;
            this.whitelistdata.UseCompatibleStateImageBehavior = false;
            this.whitelistdata.SelectedIndexChanged += new System.EventHandler(this.whitelistdata_SelectedIndexChanged);
            this.whitelistdata.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Whitelistdata_MouseDown);
            // 
            // datenbankzugriff
            // 
            this.datenbankzugriff.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.datenbankzugriff.Controls.Add(this.sqlitePfad);
            this.datenbankzugriff.Controls.Add(this.sqlite);
            this.datenbankzugriff.Controls.Add(this.mariadb);
            this.datenbankzugriff.Controls.Add(this.dateipfadSQLite);
            this.datenbankzugriff.Controls.Add(this.label8);
            this.datenbankzugriff.Controls.Add(this.datenbankZugriffAnpassen);
            this.datenbankzugriff.Controls.Add(this.txtPort);
            this.datenbankzugriff.Controls.Add(this.txtUser);
            this.datenbankzugriff.Controls.Add(this.txtPW);
            this.datenbankzugriff.Controls.Add(this.txtDB);
            this.datenbankzugriff.Controls.Add(this.txtHost);
            this.datenbankzugriff.Controls.Add(this.label5);
            this.datenbankzugriff.Controls.Add(this.label4);
            this.datenbankzugriff.Controls.Add(this.label3);
            this.datenbankzugriff.Controls.Add(this.label2);
            this.datenbankzugriff.Controls.Add(this.label1);
            this.datenbankzugriff.Location = new System.Drawing.Point(870, 48);
            this.datenbankzugriff.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.datenbankzugriff.Name = "datenbankzugriff";
            this.datenbankzugriff.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.datenbankzugriff.Size = new System.Drawing.Size(243, 230);
            this.datenbankzugriff.TabIndex = 2;
            this.datenbankzugriff.TabStop = false;
            this.datenbankzugriff.Text = "Datenbankzugriff anpassen";
            this.datenbankzugriff.Visible = false;
            // 
            // sqlitePfad
            // 
            this.sqlitePfad.Location = new System.Drawing.Point(85, 47);
            this.sqlitePfad.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.sqlitePfad.Name = "sqlitePfad";
            this.sqlitePfad.ReadOnly = true;
            this.sqlitePfad.Size = new System.Drawing.Size(150, 23);
            this.sqlitePfad.TabIndex = 16;
            // 
            // sqlite
            // 
            this.sqlite.AutoSize = true;
            this.sqlite.Location = new System.Drawing.Point(8, 22);
            this.sqlite.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.sqlite.Name = "sqlite";
            this.sqlite.Size = new System.Drawing.Size(59, 19);
            this.sqlite.TabIndex = 15;
            this.sqlite.TabStop = true;
            this.sqlite.Text = "SQLite";
            this.sqlite.UseVisualStyleBackColor = true;
            this.sqlite.CheckedChanged += new System.EventHandler(this.sqlite_CheckedChanged);
            // 
            // mariadb
            // 
            this.mariadb.AutoSize = true;
            this.mariadb.Enabled = false;
            this.mariadb.Location = new System.Drawing.Point(154, 22);
            this.mariadb.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.mariadb.Name = "mariadb";
            this.mariadb.Size = new System.Drawing.Size(70, 19);
            this.mariadb.TabIndex = 14;
            this.mariadb.TabStop = true;
            this.mariadb.Text = "MariaDB";
            this.mariadb.UseVisualStyleBackColor = true;
            // 
            // dateipfadSQLite
            // 
            this.dateipfadSQLite.Enabled = false;
            this.dateipfadSQLite.Location = new System.Drawing.Point(85, 77);
            this.dateipfadSQLite.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.dateipfadSQLite.Name = "dateipfadSQLite";
            this.dateipfadSQLite.Size = new System.Drawing.Size(150, 27);
            this.dateipfadSQLite.TabIndex = 13;
            this.dateipfadSQLite.Text = "Dateipfad festlegen";
            this.dateipfadSQLite.UseVisualStyleBackColor = true;
            this.dateipfadSQLite.Click += new System.EventHandler(this.dateipfadSQLite_Click);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(5, 50);
            this.label8.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(58, 15);
            this.label8.TabIndex = 12;
            this.label8.Text = "Dateipfad";
            // 
            // datenbankZugriffAnpassen
            // 
            this.datenbankZugriffAnpassen.Location = new System.Drawing.Point(85, 196);
            this.datenbankZugriffAnpassen.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.datenbankZugriffAnpassen.Name = "datenbankZugriffAnpassen";
            this.datenbankZugriffAnpassen.Size = new System.Drawing.Size(150, 27);
            this.datenbankZugriffAnpassen.TabIndex = 10;
            this.datenbankZugriffAnpassen.Text = "Änderungen speichern";
            this.datenbankZugriffAnpassen.UseVisualStyleBackColor = true;
            this.datenbankZugriffAnpassen.Click += new System.EventHandler(this.datenbankZugriffAnpassen_Click);
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(85, 77);
            this.txtPort.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(150, 23);
            this.txtPort.TabIndex = 6;
            // 
            // txtUser
            // 
            this.txtUser.Location = new System.Drawing.Point(85, 137);
            this.txtUser.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(150, 23);
            this.txtUser.TabIndex = 8;
            // 
            // txtPW
            // 
            this.txtPW.Location = new System.Drawing.Point(85, 167);
            this.txtPW.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.txtPW.Name = "txtPW";
            this.txtPW.Size = new System.Drawing.Size(150, 23);
            this.txtPW.TabIndex = 9;
            // 
            // txtDB
            // 
            this.txtDB.Location = new System.Drawing.Point(85, 107);
            this.txtDB.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.txtDB.Name = "txtDB";
            this.txtDB.Size = new System.Drawing.Size(150, 23);
            this.txtDB.TabIndex = 7;
            // 
            // txtHost
            // 
            this.txtHost.Location = new System.Drawing.Point(85, 47);
            this.txtHost.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.txtHost.Name = "txtHost";
            this.txtHost.ReadOnly = true;
            this.txtHost.Size = new System.Drawing.Size(150, 23);
            this.txtHost.TabIndex = 5;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(7, 170);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(57, 15);
            this.label5.TabIndex = 4;
            this.label5.Text = "Passwort:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(7, 140);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(56, 15);
            this.label4.TabIndex = 3;
            this.label4.Text = "Benutzer:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(7, 110);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(67, 15);
            this.label3.TabIndex = 2;
            this.label3.Text = "Datenbank:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 80);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 15);
            this.label2.TabIndex = 1;
            this.label2.Text = "Port:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 50);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "Host:";
            // 
            // btn_anzeigen
            // 
            this.btn_anzeigen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_anzeigen.Location = new System.Drawing.Point(996, 307);
            this.btn_anzeigen.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btn_anzeigen.Name = "btn_anzeigen";
            this.btn_anzeigen.Size = new System.Drawing.Size(117, 27);
            this.btn_anzeigen.TabIndex = 37;
            this.btn_anzeigen.Text = "alle anzeigen";
            this.btn_anzeigen.UseVisualStyleBackColor = true;
            this.btn_anzeigen.Click += new System.EventHandler(this.btn_anzeigen_Click);
            // 
            // label12
            // 
            this.label12.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label12.Image = ((System.Drawing.Image)(resources.GetObject("label12.Image")));
            this.label12.Location = new System.Drawing.Point(1112, 15);
            this.label12.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(18, 21);
            this.label12.TabIndex = 33;
            this.label12.Text = "  ";
            this.label12.TextAlign = System.Drawing.ContentAlignment.TopRight;
            this.label12.Click += new System.EventHandler(this.label12_Click);
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Enabled = false;
            this.button1.Location = new System.Drawing.Point(874, 15);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(236, 27);
            this.button1.TabIndex = 3;
            this.button1.Text = "Datenbankverbindung einstellen";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // freigeben
            // 
            this.freigeben.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.freigeben.Location = new System.Drawing.Point(870, 340);
            this.freigeben.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.freigeben.Name = "freigeben";
            this.freigeben.Size = new System.Drawing.Size(117, 27);
            this.freigeben.TabIndex = 4;
            this.freigeben.Text = "Freigabe ändern";
            this.freigeben.UseVisualStyleBackColor = true;
            this.freigeben.Click += new System.EventHandler(this.freigeben_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // aktualisieren
            // 
            this.aktualisieren.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.aktualisieren.Enabled = false;
            this.aktualisieren.Location = new System.Drawing.Point(870, 406);
            this.aktualisieren.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.aktualisieren.Name = "aktualisieren";
            this.aktualisieren.Size = new System.Drawing.Size(174, 27);
            this.aktualisieren.TabIndex = 5;
            this.aktualisieren.Text = "Neue Verbindung aufbauen";
            this.aktualisieren.UseVisualStyleBackColor = true;
            this.aktualisieren.Click += new System.EventHandler(this.aktualisieren_Click);
            // 
            // btn_mdn
            // 
            this.btn_mdn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_mdn.Location = new System.Drawing.Point(870, 373);
            this.btn_mdn.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btn_mdn.Name = "btn_mdn";
            this.btn_mdn.Size = new System.Drawing.Size(117, 27);
            this.btn_mdn.TabIndex = 34;
            this.btn_mdn.Text = "MDN ändern";
            this.btn_mdn.UseVisualStyleBackColor = true;
            this.btn_mdn.Click += new System.EventHandler(this.btn_mdn_Click);
            // 
            // btn_ndr
            // 
            this.btn_ndr.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_ndr.Location = new System.Drawing.Point(995, 373);
            this.btn_ndr.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btn_ndr.Name = "btn_ndr";
            this.btn_ndr.Size = new System.Drawing.Size(117, 27);
            this.btn_ndr.TabIndex = 35;
            this.btn_ndr.Text = "NDR ändern";
            this.btn_ndr.UseVisualStyleBackColor = true;
            this.btn_ndr.Click += new System.EventHandler(this.btn_ndr_Click);
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button2.Location = new System.Drawing.Point(996, 340);
            this.button2.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(117, 27);
            this.button2.TabIndex = 36;
            this.button2.Text = "Löschen";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ausblendenToolStripMenuItem,
            this.freigabeÄndernToolStripMenuItem,
            this.löschenToolStripMenuItem,
            this.mDNÄndernToolStripMenuItem,
            this.nDRÄndernToolStripMenuItem,
            this.zertifikatÄndernToolStripMenuItem,
            this.zIPPasswortÄndernToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(184, 158);
            // 
            // ausblendenToolStripMenuItem
            // 
            this.ausblendenToolStripMenuItem.Name = "ausblendenToolStripMenuItem";
            this.ausblendenToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.ausblendenToolStripMenuItem.Text = "Aus- / Einblenden";
            this.ausblendenToolStripMenuItem.Click += new System.EventHandler(this.ausblendenToolStripMenuItem_Click);
            // 
            // freigabeÄndernToolStripMenuItem
            // 
            this.freigabeÄndernToolStripMenuItem.Name = "freigabeÄndernToolStripMenuItem";
            this.freigabeÄndernToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.freigabeÄndernToolStripMenuItem.Text = "Freigabe ändern";
            this.freigabeÄndernToolStripMenuItem.Click += new System.EventHandler(this.freigabeÄndernToolStripMenuItem_Click);
            // 
            // löschenToolStripMenuItem
            // 
            this.löschenToolStripMenuItem.Name = "löschenToolStripMenuItem";
            this.löschenToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.löschenToolStripMenuItem.Text = "Löschen";
            this.löschenToolStripMenuItem.Click += new System.EventHandler(this.löschenToolStripMenuItem_Click);
            // 
            // mDNÄndernToolStripMenuItem
            // 
            this.mDNÄndernToolStripMenuItem.Name = "mDNÄndernToolStripMenuItem";
            this.mDNÄndernToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.mDNÄndernToolStripMenuItem.Text = "MDN ändern";
            this.mDNÄndernToolStripMenuItem.Click += new System.EventHandler(this.mDNÄndernToolStripMenuItem_Click);
            // 
            // nDRÄndernToolStripMenuItem
            // 
            this.nDRÄndernToolStripMenuItem.Name = "nDRÄndernToolStripMenuItem";
            this.nDRÄndernToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.nDRÄndernToolStripMenuItem.Text = "NDR ändern";
            this.nDRÄndernToolStripMenuItem.Click += new System.EventHandler(this.nDRÄndernToolStripMenuItem_Click);
            // 
            // zertifikatÄndernToolStripMenuItem
            // 
            this.zertifikatÄndernToolStripMenuItem.Name = "zertifikatÄndernToolStripMenuItem";
            this.zertifikatÄndernToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.zertifikatÄndernToolStripMenuItem.Text = "Zertifikat ändern";
            this.zertifikatÄndernToolStripMenuItem.Click += new System.EventHandler(this.zertifikatÄndernToolStripMenuItem_Click);
            // 
            // zIPPasswortÄndernToolStripMenuItem
            // 
            this.zIPPasswortÄndernToolStripMenuItem.Name = "zIPPasswortÄndernToolStripMenuItem";
            this.zIPPasswortÄndernToolStripMenuItem.Size = new System.Drawing.Size(183, 22);
            this.zIPPasswortÄndernToolStripMenuItem.Text = "ZIP-Passwort ändern";
            this.zIPPasswortÄndernToolStripMenuItem.Click += new System.EventHandler(this.zIPPasswortÄndernToolStripMenuItem_Click);
            // 
            // btn_changeView
            // 
            this.btn_changeView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btn_changeView.Location = new System.Drawing.Point(870, 307);
            this.btn_changeView.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.btn_changeView.Name = "btn_changeView";
            this.btn_changeView.Size = new System.Drawing.Size(117, 27);
            this.btn_changeView.TabIndex = 37;
            this.btn_changeView.Text = "Aus- / Einblenden";
            this.btn_changeView.UseVisualStyleBackColor = true;
            this.btn_changeView.Click += new System.EventHandler(this.btn_changeView_Click);
            // 
            // Whitelist
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1132, 447);
            this.Controls.Add(this.btn_anzeigen);
            this.Controls.Add(this.btn_changeView);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.btn_ndr);
            this.Controls.Add(this.btn_mdn);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.aktualisieren);
            this.Controls.Add(this.freigeben);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.datenbankzugriff);
            this.Controls.Add(this.whitelistdata);
            this.Controls.Add(this.exit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "Whitelist";
            this.Text = "Absenderliste";
            this.datenbankzugriff.ResumeLayout(false);
            this.datenbankzugriff.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button exit;
        private System.Windows.Forms.ListView whitelistdata;
        private System.Windows.Forms.GroupBox datenbankzugriff;
        private System.Windows.Forms.TextBox txtHost;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtPW;
        private System.Windows.Forms.TextBox txtUser;
        private System.Windows.Forms.TextBox txtDB;
        private System.Windows.Forms.TextBox txtPort;
        private System.Windows.Forms.Button datenbankZugriffAnpassen;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button freigeben;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Button dateipfadSQLite;
        private System.Windows.Forms.RadioButton sqlite;
        private System.Windows.Forms.RadioButton mariadb;
        private System.Windows.Forms.TextBox sqlitePfad;
        private System.Windows.Forms.Button aktualisieren;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Button btn_mdn;
        private System.Windows.Forms.Button btn_ndr;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem mDNÄndernToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem nDRÄndernToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem freigabeÄndernToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem löschenToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zIPPasswortÄndernToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem zertifikatÄndernToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ausblendenToolStripMenuItem;
        private System.Windows.Forms.Button btn_anzeigen;
        private System.Windows.Forms.Button btn_changeView;
    }
}
