/*
 * Shows a fixed-size help window whose menu entries each replace the contents of one read-only
 * text box with a block of help text. Each click handler builds a ten-element string array, fills
 * only some indices, and assigns it to the Lines property. InitializeComponent builds the menu,
 * text box and Ok button and wires each menu item to its handler. The form keeps no state between
 * clicks. Every click rebuilds its text from scratch, so the menu entries can be pressed in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace misaLin

{
    public class Form2 : Form
    {
        private Button button1;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem interfaceToolStripMenuItem;
        private ToolStripMenuItem funktionenToolStripMenuItem;
        private ToolStripMenuItem fehlermeldungenToolStripMenuItem;
        private TextBox textBox1;
        private ToolStripMenuItem whitelistToolStripMenuItem;
        /// <summary>
        /// Container for designer-created components. Dispose releases it only when it was actually
        /// created.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public Form2()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Ok closes the form. This also disposes it when it was shown modelessly with Show.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void interfaceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The array always has ten slots, and indices that are never assigned stay null. The
            // Lines setter treats a null entry as an empty line, so slot 1 here becomes a blank
            // line under the heading. Slots 6 to 9 become trailing empty lines. Adding a line
            // beyond index 9 needs a larger array, or it throws IndexOutOfRangeException.
            string[] myLine = new string[10];
            myLine[0] = ("Die Benutzeroberfläche:");
            myLine[2] = ("- In dem im Mittelpunkt stehendem Element werden empfangene Nachrichten nach Datum sortiert angezeigt.");
            myLine[3] = ("- Durch einen einzelnen Klick auf eine EMail wird die Mail als Vorschau geöffnet, wobei Bilder nicht angezeigt werden können.");
            myLine[4] = ("- Ein doppelter Klick auf eine E-Mail öffnet diese im externen, standardmäßigen Mailprogramm.");
            myLine[5] = ("- Das Auswählen mancher Mails durch die vorhandenen Checkboxen bewirkt die Markierung von Mails für die weiteren Funktionen.");
            // ResetText clears the previous section before the new array is assigned. Assigning
            // Lines would replace the text anyway, so the visible result does not depend on this
            // call.
            textBox1.ResetText();
            textBox1.Lines = myLine;
            return;
        }

        private void funktionenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string[] myLine = new string[10];
            myLine[0] = ("Die Funktionen:");
            // Some entries contain embedded "\n" or "\r\n". The text box splits only at line
            // breaks it recognises, so one array entry can show as several visual lines.
            myLine[2] = ("- Datei-Tab: \n- Hier lässt sich die Vorschau deaktivieren und das Programm beenden. \n Die Option 'Bei Auswahl auch markieren' steuert das Verhalten, dass bei Einzelklick auf eine Nachricht diese auch 'gechecked' wird. \r\nDurch 'eRechnung als PDF anzeigen' lassen sich unterstützte Formate direkt, ohne Verwendung der Oberfläche, auswählen und in das PDF-Format konvertieren. ");
            myLine[3] = ("- Markieren-Tab: \n- Wählen Sie einfach mehrere Elemente per Knopfdruck aus oder heben Sie diese wieder auf.");
            myLine[4] = ("Die Whitelist, welche durch das 'Whitelist einsehen' -Menü aufgerufen werden kann, zeigt Nachrichtensender an, die mit dem rentarix -System interagiert haben. Es werden also jene angezeigt, die sich entweder Authentifiziert haben, oder jene, bei denen keine Authentifizierung registriert wurde. \r\n");
            myLine[5] = ("- Konfiguration-Tab: \n- Hier lassen sich die Dateipfade anpassen, welche bestimmen, wo sowohl die eml-Dateien gespeichert werden als auch wo die PDF-Dateien gespeichert werden sollen. Dabei kann auch angegeben werden, ob die konvertierten Dateien automatisch geöffnet werden sollten. \r\nAuch lässt Sich hier die Verbindung zu dem Postfach, welches abgerufen werden soll, konfiguriert werden.\r\n");
            myLine[6] = ("- Sonstiges-Tab: \n- Durch die 'Junk-Dateien löschen'-Methode werden die umgewandelten Dateien, die bei dem Öffnen von XRechnungen entstehen, gelöscht.");
            myLine[7] = ("- Durch 'Extern öffnen' lassen sich die ausgewählten Elemente öffnen. Nützlich, wenn mehrere EMails geöffnet werden sollen");
            myLine[8] = ("- 'Anhang herunterladen' läd alle Anhänge der ausgewählten EMails.");
            myLine[9] = ("- Die 'Löschen' - Funktion löscht ausgewählte Mails lokal und, wenn angegeben, aus der Datenbank.");
            textBox1.ResetText();
            textBox1.Lines = myLine;
            return;
        }

        private void fehlermeldungenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Slots 1, 4 and 7 are left null, which puts a blank line between each quoted message
            // and its explanation.
            string[] myLine = new string[10];
            myLine[0] = ("Fehlermeldungen:");
            myLine[2] = ("'Die Email konnte lokal nicht gefunden werden'");
            myLine[3] = ("Die EMail wurde  aus dem Verzeichnis entfernt, ohne das der Datenbankeintrag gelöscht wurde. Dadurch kann diese nicht geöffnet werden.");
            myLine[5] = ("'EMail konnte nicht gefunden werden'");
            myLine[6] = ("Die ausgewählte Datei befindet sich nicht in der Datenbank. Aktualisieren Sie das Programm.");
            myLine[8] = ("'Es liegt eine leere Mail vor'");
            myLine[9] = ("Die Mail hat keinen Inhalt. Öffnen Sie die Mail extern oder ihren Anhang.");
            textBox1.ResetText();
            textBox1.Lines = myLine;
        }

        /// <summary>
        /// Wired to TextChanged by InitializeComponent, so it runs on every Lines assignment.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {

        }

        private void whitelistToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Slot 5 is left null to separate the database paragraph from the note about changing
            // the release status.
            string[] myLine = new string[10];
            myLine[0] = ("Die Whitelist");
            myLine[2] = ("Die Whitelist zeigt die Liste derer an, die entweder authorisiert sind und Mails an Sie senden können, oder bei denen eine Authorisierung noch aussteht.");
            myLine[3] = ("Da diese Daten sich in ihrer Datenbank befinden, welche durch MariaDB oder MySQL verwendet wird, bietet 'Datenbankverbindung einstellen' die nötigen Konfigurationsmöglichkeiten.");
            myLine[4] = ("Die angeforderten Daten entsprechen dabei den Daten, die Sie selbst im Unternehmen bei der Einrichtung des dazugehörigen Programmes festgelegt haben.");
            myLine[6] = ("'Freigabe ändern' ermöglicht es Ihnen außerdem, Absender manuell anzuerkennen, um Mailverkehr zu ermöglichen.");
            textBox1.ResetText();
            textBox1.Lines = myLine;
            return;
        }

        /// <summary>
        /// Standard designer disposal. Components are released only on an explicit dispose, and the
        /// base class then disposes the controls themselves.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout code. SuspendLayout and ResumeLayout bracket the property
        /// changes so layout runs once at the end. The text box's starting text and the window icon
        /// are loaded from the form's resource file. The fixed border and disabled maximise and
        /// minimise boxes keep the absolute control positions valid.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form2));
            button1 = new Button();
            menuStrip1 = new MenuStrip();
            interfaceToolStripMenuItem = new ToolStripMenuItem();
            funktionenToolStripMenuItem = new ToolStripMenuItem();
            fehlermeldungenToolStripMenuItem = new ToolStripMenuItem();
            textBox1 = new TextBox();
            whitelistToolStripMenuItem = new ToolStripMenuItem();
            menuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // button1
            // 
            button1.Location = new Point(755, 558);
            button1.Name = "button1";
            button1.Size = new Size(75, 23);
            button1.TabIndex = 4;
            button1.Text = "Ok";
            button1.UseVisualStyleBackColor = true;
            button1.Click += button1_Click;
            // 
            // menuStrip1
            // 
            menuStrip1.Items.AddRange(new ToolStripItem[] { interfaceToolStripMenuItem, funktionenToolStripMenuItem, whitelistToolStripMenuItem, fehlermeldungenToolStripMenuItem });
            menuStrip1.Location = new Point(0, 0);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Size = new Size(842, 24);
            menuStrip1.TabIndex = 5;
            menuStrip1.Text = "menuStrip1";
            // 
            // interfaceToolStripMenuItem
            // 
            interfaceToolStripMenuItem.Name = "interfaceToolStripMenuItem";
            interfaceToolStripMenuItem.Size = new Size(121, 20);
            interfaceToolStripMenuItem.Text = "Benutzeroberfläche";
            interfaceToolStripMenuItem.Click += interfaceToolStripMenuItem_Click;
            // 
            // funktionenToolStripMenuItem
            // 
            funktionenToolStripMenuItem.Name = "funktionenToolStripMenuItem";
            funktionenToolStripMenuItem.Size = new Size(79, 20);
            funktionenToolStripMenuItem.Text = "Funktionen";
            funktionenToolStripMenuItem.Click += funktionenToolStripMenuItem_Click;
            // 
            // fehlermeldungenToolStripMenuItem
            // 
            fehlermeldungenToolStripMenuItem.Name = "fehlermeldungenToolStripMenuItem";
            fehlermeldungenToolStripMenuItem.Size = new Size(112, 20);
            fehlermeldungenToolStripMenuItem.Text = "Fehlermeldungen";
            fehlermeldungenToolStripMenuItem.Click += fehlermeldungenToolStripMenuItem_Click;
            // 
            // textBox1
            // 
            textBox1.Cursor = Cursors.Default;
            textBox1.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            textBox1.Location = new Point(13, 27);
            textBox1.Multiline = true;
            textBox1.Name = "textBox1";
            textBox1.ReadOnly = true;
            textBox1.Size = new Size(817, 525);
            textBox1.TabIndex = 6;
            textBox1.Text = resources.GetString("textBox1.Text");
            textBox1.TextChanged += textBox1_TextChanged;
            // 
            // whitelistToolStripMenuItem
            // 
            whitelistToolStripMenuItem.Name = "whitelistToolStripMenuItem";
            whitelistToolStripMenuItem.Size = new Size(65, 20);
            whitelistToolStripMenuItem.Text = "Whitelist";
            whitelistToolStripMenuItem.Click += whitelistToolStripMenuItem_Click;
            // 
            // Form2
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Menu;
            ClientSize = new Size(842, 593);
            Controls.Add(textBox1);
            Controls.Add(button1);
            Controls.Add(menuStrip1);
            Cursor = Cursors.Default;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MainMenuStrip = menuStrip1;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Form2";
            Text = "Hilfe";
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
