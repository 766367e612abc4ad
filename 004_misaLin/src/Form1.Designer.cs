namespace misaLin
{
    // Designer part of Form1: the controls declared in Form1.cs, created and wired to the handlers of
    // the other parts. Dispose is in Form1.Config.cs.
    partial class Form1
    {
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            listmessage = new System.Windows.Forms.ListView();
            button1 = new System.Windows.Forms.Button();
            button2 = new System.Windows.Forms.Button();
            menuStrip1 = new System.Windows.Forms.MenuStrip();
            toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            vorschau = new System.Windows.Forms.ToolStripMenuItem();
            beiAuswahlAuchMarkierenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            eRechnungManuellKonvertierenButton = new System.Windows.Forms.ToolStripMenuItem();
            beendenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            markierenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            alleNachrichtenAuswählenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            geleseneMailsAuswählenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ungeleseneMailsAuswählenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            markierungAufhebenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            konfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            speicherortEMailsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            speicherortXRechnungenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            konvertiertePDFsÖffnenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            whitelistEinsehenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            postfächerBearbeitenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            empfängerlisteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            configToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            sonstigesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            hilfeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            überUnsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            cacheLeerenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            webBrowser1 = new System.Windows.Forms.WebBrowser();
            button3 = new System.Windows.Forms.Button();
            sqLiteCommand1 = new System.Data.SQLite.SQLiteCommand();
            splitContainer1 = new System.Windows.Forms.SplitContainer();
            button6 = new System.Windows.Forms.Button();
            listBox1 = new System.Windows.Forms.ListBox();
            button4 = new System.Windows.Forms.Button();
            button5 = new System.Windows.Forms.Button();
            button7 = new System.Windows.Forms.Button();
            toolTip1 = new System.Windows.Forms.ToolTip(components);
            eRechnungWaehlen = new System.Windows.Forms.OpenFileDialog();
            idLabel = new System.Windows.Forms.Label();
            contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(components);
            aktualisierenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            externÖffnenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            contextMenuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // listmessage
            // 
            listmessage.CheckBoxes = true;
            listmessage.Dock = System.Windows.Forms.DockStyle.Fill;
            listmessage.FullRowSelect = true;
            listmessage.Location = new System.Drawing.Point(0, 0);
            listmessage.MultiSelect = false;
            listmessage.Name = "listmessage";
            listmessage.Size = new System.Drawing.Size(1022, 538);
            listmessage.TabIndex = 4;
            listmessage.UseCompatibleStateImageBehavior = false;
            listmessage.View = System.Windows.Forms.View.Details;
            listmessage.SelectedIndexChanged += new System.EventHandler(listmessage_SelectedIndexChanged);
            listmessage.MouseClick += new System.Windows.Forms.MouseEventHandler(listmessage_MouseClick);
            listmessage.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(listmessage_MouseDoubleClick);
            listmessage.MouseDown += new System.Windows.Forms.MouseEventHandler(Listmessage_MouseDown);
            // 
            // button1
            // 
            button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            button1.Location = new System.Drawing.Point(258, 656);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 5;
            button1.Text = "Löschen";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new System.EventHandler(button1_Click);
            // 
            // button2
            // 
            button2.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            button2.Location = new System.Drawing.Point(945, 656);
            button2.Name = "button2";
            button2.Size = new System.Drawing.Size(89, 23);
            button2.TabIndex = 6;
            button2.Text = "Aktualisieren";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new System.EventHandler(button2_Click);
            // 
            // menuStrip1
            // 
            menuStrip1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { toolStripMenuItem1, markierenToolStripMenuItem, konfigurationToolStripMenuItem, sonstigesToolStripMenuItem });
            menuStrip1.Location = new System.Drawing.Point(0, 0);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Size = new System.Drawing.Size(1078, 24);
            menuStrip1.TabIndex = 7;
            menuStrip1.Text = "menuStrip1";
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { vorschau, beiAuswahlAuchMarkierenToolStripMenuItem, eRechnungManuellKonvertierenButton, beendenToolStripMenuItem });
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new System.Drawing.Size(46, 20);
            toolStripMenuItem1.Text = "Datei";
            // 
            // vorschau
            // 
            vorschau.Checked = true;
            vorschau.CheckOnClick = true;
            vorschau.CheckState = System.Windows.Forms.CheckState.Checked;
            vorschau.Name = "vorschau";
            vorschau.Size = new System.Drawing.Size(225, 22);
            vorschau.Text = "Vorschau aktivieren";
            vorschau.Click += new System.EventHandler(vorschau_Click);
            // 
            // beiAuswahlAuchMarkierenToolStripMenuItem
            // 
            beiAuswahlAuchMarkierenToolStripMenuItem.Checked = true;
            beiAuswahlAuchMarkierenToolStripMenuItem.CheckOnClick = true;
            beiAuswahlAuchMarkierenToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            beiAuswahlAuchMarkierenToolStripMenuItem.Name = "beiAuswahlAuchMarkierenToolStripMenuItem";
            beiAuswahlAuchMarkierenToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            beiAuswahlAuchMarkierenToolStripMenuItem.Text = "Bei Auswahl auch markieren";
            beiAuswahlAuchMarkierenToolStripMenuItem.Click += new System.EventHandler(beiAuswahlAuchMarkierenToolStripMenuItem_Click);
            // 
            // eRechnungManuellKonvertierenButton
            // 
            eRechnungManuellKonvertierenButton.Name = "eRechnungManuellKonvertierenButton";
            eRechnungManuellKonvertierenButton.Size = new System.Drawing.Size(225, 22);
            eRechnungManuellKonvertierenButton.Text = "eRechnung als PDF anzeigen";
            eRechnungManuellKonvertierenButton.Click += new System.EventHandler(eRechnungManuellKonvertierenButton_Click);
            // 
            // beendenToolStripMenuItem
            // 
            beendenToolStripMenuItem.Name = "beendenToolStripMenuItem";
            beendenToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            beendenToolStripMenuItem.Text = "Beenden";
            beendenToolStripMenuItem.Click += new System.EventHandler(beenden_Click);
            // 
            // markierenToolStripMenuItem
            // 
            markierenToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { alleNachrichtenAuswählenToolStripMenuItem, geleseneMailsAuswählenToolStripMenuItem, ungeleseneMailsAuswählenToolStripMenuItem, markierungAufhebenToolStripMenuItem });
            markierenToolStripMenuItem.Name = "markierenToolStripMenuItem";
            markierenToolStripMenuItem.Size = new System.Drawing.Size(72, 20);
            markierenToolStripMenuItem.Text = "Markieren";
            // 
            // alleNachrichtenAuswählenToolStripMenuItem
            // 
            alleNachrichtenAuswählenToolStripMenuItem.Name = "alleNachrichtenAuswählenToolStripMenuItem";
            alleNachrichtenAuswählenToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            alleNachrichtenAuswählenToolStripMenuItem.Text = "Alle Nachrichten auswählen";
            alleNachrichtenAuswählenToolStripMenuItem.Click += new System.EventHandler(alleNachrichtenAuswählenToolStripMenuItem_Click);
            // 
            // geleseneMailsAuswählenToolStripMenuItem
            // 
            geleseneMailsAuswählenToolStripMenuItem.Name = "geleseneMailsAuswählenToolStripMenuItem";
            geleseneMailsAuswählenToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            geleseneMailsAuswählenToolStripMenuItem.Text = "Gelesene Mails auswählen";
            geleseneMailsAuswählenToolStripMenuItem.Click += new System.EventHandler(geleseneMailsAuswählenToolStripMenuItem_Click);
            // 
            // ungeleseneMailsAuswählenToolStripMenuItem
            // 
            ungeleseneMailsAuswählenToolStripMenuItem.Name = "ungeleseneMailsAuswählenToolStripMenuItem";
            ungeleseneMailsAuswählenToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            ungeleseneMailsAuswählenToolStripMenuItem.Text = "Ungelesene Mails auswählen";
            ungeleseneMailsAuswählenToolStripMenuItem.Click += new System.EventHandler(ungeleseneMailsAuswählenToolStripMenuItem_Click);
            // 
            // markierungAufhebenToolStripMenuItem
            // 
            markierungAufhebenToolStripMenuItem.Name = "markierungAufhebenToolStripMenuItem";
            markierungAufhebenToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            markierungAufhebenToolStripMenuItem.Text = "Markierung aufheben";
            markierungAufhebenToolStripMenuItem.Click += new System.EventHandler(markierungAufhebenToolStripMenuItem_Click);
            // 
            // konfigurationToolStripMenuItem
            // 
            konfigurationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { speicherortEMailsToolStripMenuItem, speicherortXRechnungenToolStripMenuItem, konvertiertePDFsÖffnenToolStripMenuItem, whitelistEinsehenToolStripMenuItem, postfächerBearbeitenToolStripMenuItem, empfängerlisteToolStripMenuItem, configToolStripMenuItem });
            konfigurationToolStripMenuItem.Name = "konfigurationToolStripMenuItem";
            konfigurationToolStripMenuItem.Size = new System.Drawing.Size(92, 20);
            konfigurationToolStripMenuItem.Text = "Konfiguration";
            // 
            // speicherortEMailsToolStripMenuItem
            // 
            speicherortEMailsToolStripMenuItem.Name = "speicherortEMailsToolStripMenuItem";
            speicherortEMailsToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            speicherortEMailsToolStripMenuItem.Text = "Speicherort E-Mails";
            speicherortEMailsToolStripMenuItem.Click += new System.EventHandler(speicherortEMailsToolStripMenuItem_Click);
            // 
            // speicherortXRechnungenToolStripMenuItem
            // 
            speicherortXRechnungenToolStripMenuItem.Name = "speicherortXRechnungenToolStripMenuItem";
            speicherortXRechnungenToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            speicherortXRechnungenToolStripMenuItem.Text = "Speicherort XRechnungen";
            speicherortXRechnungenToolStripMenuItem.Click += new System.EventHandler(speicherortXRechnungenToolStripMenuItem_Click);
            // 
            // konvertiertePDFsÖffnenToolStripMenuItem
            // 
            konvertiertePDFsÖffnenToolStripMenuItem.Checked = true;
            konvertiertePDFsÖffnenToolStripMenuItem.CheckOnClick = true;
            konvertiertePDFsÖffnenToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            konvertiertePDFsÖffnenToolStripMenuItem.Name = "konvertiertePDFsÖffnenToolStripMenuItem";
            konvertiertePDFsÖffnenToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            konvertiertePDFsÖffnenToolStripMenuItem.Text = "konvertierte PDFs öffnen";
            konvertiertePDFsÖffnenToolStripMenuItem.Click += new System.EventHandler(konvertiertePDFsÖffnenToolStripMenuItem_Click);
            // 
            // whitelistEinsehenToolStripMenuItem
            // 
            whitelistEinsehenToolStripMenuItem.Name = "whitelistEinsehenToolStripMenuItem";
            whitelistEinsehenToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            whitelistEinsehenToolStripMenuItem.Text = "Whitelist einsehen";
            whitelistEinsehenToolStripMenuItem.Click += new System.EventHandler(whitelistAufrufenToolStripMenuItem_Click);
            // 
            // postfächerBearbeitenToolStripMenuItem
            // 
            postfächerBearbeitenToolStripMenuItem.Name = "postfächerBearbeitenToolStripMenuItem";
            postfächerBearbeitenToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            postfächerBearbeitenToolStripMenuItem.Text = "Postfächer bearbeiten";
            postfächerBearbeitenToolStripMenuItem.Click += new System.EventHandler(postfächerBearbeitenToolStripMenuItem_Click);
            // 
            // empfängerlisteToolStripMenuItem
            // 
            empfängerlisteToolStripMenuItem.Name = "empfängerlisteToolStripMenuItem";
            empfängerlisteToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            empfängerlisteToolStripMenuItem.Text = "Empfängerliste";
            empfängerlisteToolStripMenuItem.Click += new System.EventHandler(empfängerlisteToolStripMenuItem_Click);
            // 
            // configToolStripMenuItem
            // 
            configToolStripMenuItem.Name = "configToolStripMenuItem";
            configToolStripMenuItem.Size = new System.Drawing.Size(225, 22);
            configToolStripMenuItem.Text = "Konfiguration bearbeiten";
            configToolStripMenuItem.Click += new System.EventHandler(configToolStripMenuItem_Click);
            // 
            // sonstigesToolStripMenuItem
            // 
            sonstigesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { hilfeToolStripMenuItem, überUnsToolStripMenuItem, cacheLeerenToolStripMenuItem });
            sonstigesToolStripMenuItem.Name = "sonstigesToolStripMenuItem";
            sonstigesToolStripMenuItem.Size = new System.Drawing.Size(69, 20);
            sonstigesToolStripMenuItem.Text = "Sonstiges";
            // 
            // hilfeToolStripMenuItem
            // 
            hilfeToolStripMenuItem.Name = "hilfeToolStripMenuItem";
            hilfeToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            hilfeToolStripMenuItem.Text = "Hilfe";
            hilfeToolStripMenuItem.Click += new System.EventHandler(hilfeToolStripMenuItem_Click);
            // 
            // überUnsToolStripMenuItem
            // 
            überUnsToolStripMenuItem.Name = "überUnsToolStripMenuItem";
            überUnsToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            überUnsToolStripMenuItem.Text = "Über uns";
            überUnsToolStripMenuItem.Click += new System.EventHandler(überUnsToolStripMenuItem_Click);
            // 
            // cacheLeerenToolStripMenuItem
            // 
            cacheLeerenToolStripMenuItem.Name = "cacheLeerenToolStripMenuItem";
            cacheLeerenToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            cacheLeerenToolStripMenuItem.Text = "Junk-Dateien löschen";
            cacheLeerenToolStripMenuItem.Click += new System.EventHandler(cacheLeerenToolStripMenuItem_Click_1);
            // 
            // webBrowser1
            // 
            webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
            webBrowser1.Location = new System.Drawing.Point(0, 0);
            webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            webBrowser1.Name = "webBrowser1";
            webBrowser1.Size = new System.Drawing.Size(150, 46);
            webBrowser1.TabIndex = 9;
            webBrowser1.Visible = false;
            // 
            // button3
            // 
            button3.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            button3.Location = new System.Drawing.Point(824, 656);
            button3.Name = "button3";
            button3.Size = new System.Drawing.Size(115, 23);
            button3.TabIndex = 10;
            button3.Text = "Vorschau beenden";
            button3.UseVisualStyleBackColor = true;
            button3.Visible = false;
            button3.Click += new System.EventHandler(button3_Click);
            // 
            // sqLiteCommand1
            // 
            sqLiteCommand1.CommandText = null;
            // 
            // splitContainer1
            // 
            splitContainer1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            splitContainer1.Location = new System.Drawing.Point(12, 32);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(listmessage);
            splitContainer1.Panel1.Controls.Add(button6);
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(webBrowser1);
            splitContainer1.Panel2Collapsed = true;
            splitContainer1.Size = new System.Drawing.Size(1022, 538);
            splitContainer1.SplitterDistance = 289;
            splitContainer1.SplitterWidth = 12;
            splitContainer1.TabIndex = 12;
            // 
            // button6
            // 
            button6.Location = new System.Drawing.Point(49, 37);
            button6.Name = "button6";
            button6.Size = new System.Drawing.Size(75, 23);
            button6.TabIndex = 21;
            // 
            // listBox1
            // 
            listBox1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            listBox1.ForeColor = System.Drawing.SystemColors.WindowText;
            listBox1.FormattingEnabled = true;
            listBox1.ItemHeight = 15;
            listBox1.Location = new System.Drawing.Point(10, 571);
            listBox1.Name = "listBox1";
            listBox1.Size = new System.Drawing.Size(1024, 49);
            listBox1.TabIndex = 20;
            listBox1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(listBox1_MouseDoubleClick);
            // 
            // button4
            // 
            button4.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            button4.Location = new System.Drawing.Point(110, 656);
            button4.Name = "button4";
            button4.Size = new System.Drawing.Size(142, 23);
            button4.TabIndex = 13;
            button4.Text = "Anhänge herunterladen";
            button4.UseVisualStyleBackColor = true;
            button4.Click += new System.EventHandler(button4_Click);
            // 
            // button5
            // 
            button5.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            button5.Location = new System.Drawing.Point(13, 656);
            button5.Name = "button5";
            button5.Size = new System.Drawing.Size(91, 23);
            button5.TabIndex = 14;
            button5.Text = "Extern öffnen";
            button5.UseVisualStyleBackColor = true;
            button5.Click += new System.EventHandler(button5_Click);
            // 
            // button7
            // 
            button7.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            button7.Location = new System.Drawing.Point(684, 657);
            button7.Name = "button7";
            button7.Size = new System.Drawing.Size(134, 22);
            button7.TabIndex = 16;
            button7.Text = "Xrechnung -> pdf";
            button7.UseVisualStyleBackColor = true;
            button7.Visible = false;
            button7.Click += new System.EventHandler(button7_Click);
            // 
            // eRechnungWaehlen
            // 
            eRechnungWaehlen.FileName = "eRechnung wählen";
            // 
            // idLabel
            // 
            idLabel.AutoSize = true;
            idLabel.Dock = System.Windows.Forms.DockStyle.Right;
            idLabel.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            idLabel.Location = new System.Drawing.Point(1044, 24);
            idLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            idLabel.Name = "idLabel";
            idLabel.Size = new System.Drawing.Size(34, 21);
            idLabel.TabIndex = 18;
            idLabel.Text = "?";
            idLabel.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            idLabel.Click += new System.EventHandler(idLabel_Click);
            // 
            // contextMenuStrip1
            // 
            contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { aktualisierenToolStripMenuItem, externÖffnenToolStripMenuItem, toolStripMenuItem2 });
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.Size = new System.Drawing.Size(200, 70);
            // 
            // aktualisierenToolStripMenuItem
            // 
            aktualisierenToolStripMenuItem.Name = "aktualisierenToolStripMenuItem";
            aktualisierenToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            aktualisierenToolStripMenuItem.Text = "Anhänge herunterladen";
            aktualisierenToolStripMenuItem.Click += new System.EventHandler(aktualisierenToolStripMenuItem_Click);
            // 
            // externÖffnenToolStripMenuItem
            // 
            externÖffnenToolStripMenuItem.Name = "externÖffnenToolStripMenuItem";
            externÖffnenToolStripMenuItem.Size = new System.Drawing.Size(199, 22);
            externÖffnenToolStripMenuItem.Text = "Extern öffnen";
            externÖffnenToolStripMenuItem.Click += new System.EventHandler(externÖffnenToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            toolStripMenuItem2.Name = "toolStripMenuItem2";
            toolStripMenuItem2.Size = new System.Drawing.Size(199, 22);
            toolStripMenuItem2.Text = "Löschen";
            toolStripMenuItem2.Click += new System.EventHandler(toolStripMenuItem2_Click);
            // 
            // Form1
            // 
            ClientSize = new System.Drawing.Size(1078, 692);
            Controls.Add(listBox1);
            Controls.Add(idLabel);
            Controls.Add(button7);
            Controls.Add(button5);
            Controls.Add(button4);
            Controls.Add(button3);
            Controls.Add(button2);
            Controls.Add(button1);
            Controls.Add(menuStrip1);
            Controls.Add(splitContainer1);
            MainMenuStrip = menuStrip1;
            Name = "Form1";
            Text = "dordevex-eMail-Client";
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(Form1_FormClosing);
            Load += new System.EventHandler(Form1_Load);
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            contextMenuStrip1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
