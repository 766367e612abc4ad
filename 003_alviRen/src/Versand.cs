/*
 * Drives a form for composing one message: a recipient, attachments, a subject, an optional ZIP
 * password and a rich-text body. Recipient suggestions and per-recipient templates come from
 * MailDispatch, and SQLite errors are caught and reported. Toolbar buttons change the font of the
 * current selection in the body. On send, the recipient and subject are validated, the RTF body is
 * converted to HTML with RtfPipe, and the attachment paths are collected. These go through
 * MailDispatch.anhaengeVerwalten and erstelleOutgoingDatei, and the returned answer decides
 * between exiting and clearing the form for the next message. The attachment combo keeps a count
 * line at index 0, with real paths from index 1 on.
 */
using RtfPipe;
using System.Diagnostics;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using Font = System.Drawing.Font;

namespace alviRen
{
    public partial class Versand : Form
    {
        /// <summary>
        /// Order matters: InitializeComponent creates the controls that the toolbar events and
        /// initData then wire up and fill.
        /// </summary>
        public Versand()
        {
            InitializeComponent();
            InitToolstripEvents();
            MailDispatch.addLinkToContext();
            initData();
        }

        /// <summary>
        /// initiert die Daten, Checkbox, Labels und Textboxen für den Benutzer
        /// </summary>
        private void initData()
        {
            // readConfig receives the form itself. If the outgoing path is then missing, the whole
            // process ends with exit code 0 and no message.
            MailDispatch.readConfig(this);
            if (!MailDispatch.getOutgoingPathExists())
            {
                Environment.Exit(0);
            }
            try
            {
                // A SQLite failure here only costs the suggestions. The combo stays empty but
                // editable, so an address can still be typed.
                List<String> empfaengerliste = MailDispatch.getEmpfaenger();
                this.empfaenger_cb.Items.AddRange(empfaengerliste.ToArray());
            }
            catch (System.Data.SQLite.SQLiteException ex)
            {
                // Three cases are told apart: a missing table, a busy or locked database, and
                // anything else, which shows the full exception text.
                if (ex.ResultCode == System.Data.SQLite.SQLiteErrorCode.Error && ex.Message.Contains("no such table"))
                {
                    MessageBox.Show("Überprüfen Sie, ob ihre Datenbank in dem richtigen Verzeichnis vorliegt oder wenden Sie sich an ihren Administrator.", "Fehlercode 487");
                }
                else if (ex.ResultCode == System.Data.SQLite.SQLiteErrorCode.Busy || ex.Message.Contains("database is locked"))
                {
                    MessageBox.Show("Die Datenbank ist in Verwendung, Empfänger müssen manuell eingegeben werden.", "Datenbankzugriff fehlgeschlagen");
                }
                else
                {
                    MessageBox.Show(ex.ToString(), "Fehlercode 480");
                }
            }
            

            String[] dateien = MailDispatch.getDateipfad();
            foreach (String pfad in dateien)
            {
                this.anhang_tb.Items.Add(pfad);
            }
            // The count is taken before the count line is inserted. Example: two paths give "2
            // Datei[en] ausgewählt" at index 0 and the paths at indexes 1 and 2.
            this.anhang_tb.Items.Insert(0, this.anhang_tb.Items.Count.ToString() + " Datei[en] ausgewählt");
            anhang_tb.SelectedIndex = 0;
        }

        #region inputToolstrip
        private void InitToolstripEvents()
        {
            toolStripButtonBold.Click += (s, e) => ToggleStyle(FontStyle.Bold);
            toolStripButtonKursiv.Click += (s, e) => ToggleStyle(FontStyle.Italic);
            toolStripButtonUnterstrichen.Click += (s, e) => ToggleStyle(FontStyle.Underline);
            // Every header button passes bold as true and none removes style flags, so H3 after H1
            // gives 14 pt and still bold.
            toolStripButtonHeader1.Click += (s, e) => ApplyHeader(24, true);
            toolStripButtonHeader2.Click += (s, e) => ApplyHeader(18, true);
            toolStripButtonHeader3.Click += (s, e) => ApplyHeader(14, true);
            fontBigger_btn.Click += (s, e) => ChangeFontSize(2);
            fontSmaller_btn.Click += (s, e) => ChangeFontSize(-2);
        }

        /// <summary>
        /// schaltet einen Stil um (fett, kursiv, unterstrichen)
        /// </summary>
        /// <param name="style">, die zu ändernde Schriftart</param>
        private void ToggleStyle(FontStyle style)
        {
            // SelectionFont is null when the selection mixes fonts. The box's base font is used
            // instead, so a mixed selection ends up with one font.
            var currentFont = eingabeFeld.SelectionFont ?? eingabeFeld.Font;
            // Example: toggling Bold on Bold|Italic gives Italic; toggling Bold on Italic gives
            // Bold|Italic.
            FontStyle newStyle = currentFont.Style.HasFlag(style)
                ? currentFont.Style & ~style
                : currentFont.Style | style;

            eingabeFeld.SelectionFont = new Font(currentFont.FontFamily, currentFont.Size, newStyle);
        }

        /// <summary>
        /// setzt die Überschrift/Header auf die gewünschte Schriftgröße und Stil
        /// </summary>
        /// <param name="size">gewünschte Schriftgröße</param>
        /// <param name="bold">ob fett oder nicht</param>
        private void ApplyHeader(float size, bool bold)
        {
            // The family and existing style flags are kept; the size is replaced, and bold can be
            // added here but never removed.
            var currentFont = eingabeFeld.SelectionFont ?? eingabeFeld.Font;
            FontStyle style = bold ? currentFont.Style | FontStyle.Bold : currentFont.Style;
            eingabeFeld.SelectionFont = new Font(currentFont.FontFamily, size, style);
        }
        /// <summary>
        /// ändert die Schriftgröße um den Parameter
        /// </summary>
        /// <param name="delta">vorzeichenbehaftet, zeigt an, um wieviel die Schriftgröße geändert werden soll</param>
        private void ChangeFontSize(float delta)
        {
            var currentFont = eingabeFeld.SelectionFont ?? eingabeFeld.Font;
            // Sizes never go below 6 pt: at 7 pt, A- gives max(6, 5) = 6. There is no upper limit.
            float newSize = Math.Max(6, currentFont.Size + delta);
            eingabeFeld.SelectionFont = new Font(currentFont.FontFamily, newSize, currentFont.Style);
        }
        #endregion

        #region UI-Events

        /// <summary>
        /// sorgt dafür, das Kunden-Standardtexte gesetzt werden, falls vorhanden
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void empfaenger_cb_SelectedValueChanged(object sender, EventArgs e)
        {
            // The event also fires when the selection is cleared after sending (index -1), which
            // this return covers.
            if (this.empfaenger_cb.SelectedItem == null)
            {
                return;
            }
            // Both entries start as null, so a failed lookup skips both template checks below.
            // Index 0 is used as the subject and index 1 as the body.
            String[] vorlage = new String[2];
            try
            {
                vorlage = MailDispatch.getEmpfaengerData(this.empfaenger_cb.SelectedItem.ToString());
            }
            catch 
            {
                MessageBox.Show("Die Datenbank ist in Verwendung. Voreingestellter Betreff und Text kann nicht geladen werden.", "Datenbankzugriff fehlgeschlagen");
            }

            if ((vorlage[0] != null) && (!vorlage[0].Equals("")))
            {
                DialogResult wollenSieWirklichBetreffUeberschreiben = DialogResult.None;
                // A non-empty subject is replaced only after Yes. An empty box is filled without
                // asking, because the result stays None.
                if (!(this.betreff_tb.Text.Equals("")) && this.betreff_tb.Text != null)
                {
                    wollenSieWirklichBetreffUeberschreiben = MessageBox.Show("Für diesen Empfänger liegen Vorlagen vor. Soll der Betreff ersetzt werden?", "Vorlage vorhanden", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                }
                if (wollenSieWirklichBetreffUeberschreiben == DialogResult.Yes || wollenSieWirklichBetreffUeberschreiben == DialogResult.None)
                {
                    this.betreff_tb.Text = vorlage[0];
                }

            }
            if (vorlage[1] != null && vorlage[1] != "")
            {
                DialogResult wollenSieWirklichInhaltUeberschreiben = DialogResult.None;
                if (!(this.eingabeFeld.Text.Equals("")) && this.eingabeFeld.Text != null)
                {
                    wollenSieWirklichInhaltUeberschreiben = MessageBox.Show("Für diesen Empfänger liegen Vorlagen vor. Soll der Mailinhalt ersetzt werden?", "Vorlage vorhanden", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                }
                if (wollenSieWirklichInhaltUeberschreiben == DialogResult.Yes || wollenSieWirklichInhaltUeberschreiben == DialogResult.None)
                {
                    // Setting Text puts the template in as plain text, so any formatting already
                    // in the body is lost.
                    this.eingabeFeld.Text = vorlage[1];
                }
            }
        }
        /// <summary>
        /// öffnet das Filebrowserdialog, welcher eine oder mehrere Dateien als Input entgegennimmt
        /// </summary>
        private void anhangAendern_btn_Click(object sender, EventArgs e)
        {

            this.anhangDialog.InitialDirectory = "C:";
            this.anhangDialog.Multiselect = true;
            // A cancelled dialog keeps the attachments as they are.
            if (this.anhangDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            String[] dateipfade = new string[5];
            try
            {
                dateipfade = this.anhangDialog.FileNames;
            }
            catch (IndexOutOfRangeException)
            {
                MessageBox.Show("Bitte wählen Sie maximal 5 Dateien per Versand aus.");
            }
            catch
            {
                return;
            }
            // The list is rebuilt from scratch: earlier attachments are dropped, and the new count
            // line goes to index 0.
            this.anhang_tb.Items.Clear();
            foreach (String dateipfad in dateipfade)
            {
                // This text is the dialog's preset FileName from the designer, and it ends the
                // loop if it comes back as a path.
                if (dateipfad.Equals("Wählen Sie eine Datei aus"))
                {
                    break;
                }
                this.anhang_tb.Items.Add(dateipfad);
            }
            this.anhang_tb.Items.Insert(0, this.anhang_tb.Items.Count.ToString() + " Datei[en] ausgewählt");
            this.anhang_tb.SelectedIndex = 0;
        }

        /// <summary>
        /// handelt den Ausstieg des Nutzers dieser GUI Anwendung, ohne Sicherung des Entwurfes
        /// </summary>
        /// <param name="sender">automatischer Input</param>
        /// <param name="e">automatischer Input</param>
        private void exit_btn_Click(object sender, EventArgs e)
        {
            DialogResult dialogResult = MessageBox.Show("Wollen Sie die Anwendung wirklich verlassen? \nDer Entwurf wird nicht gespeichert.", "Anwendung beenden?", MessageBoxButtons.OKCancel);
            // Only OK exits; Cancel keeps the draft open.
            if (dialogResult == DialogResult.OK)
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Sendeknopf, welche alle Betreff- /Mail- und Dateiinformationen sammelt und gebündelt an MailDispatch weiterleitet
        /// </summary>
        /// <param name="sender">automatischer Input</param>
        /// <param name="e">automatischer Input</param>
        private void senden_btn_Click(object sender, EventArgs e)
        {
            String empfaengerCombobox;
            try
            {
                // SelectedItem is null when the address was typed rather than picked, so the typed
                // text is used instead.
                empfaengerCombobox = this.empfaenger_cb.SelectedItem.ToString();
            }
            catch (NullReferenceException)
            {
                empfaengerCombobox = this.empfaenger_cb.Text;
            }
            String betreffText = this.betreff_tb.Text;

            // The only address check is the presence of '@'. The subject must be non-empty, while
            // the body may be empty.
            if (empfaengerCombobox == null || empfaengerCombobox == "" || !empfaengerCombobox.Contains("@") || betreffText == null || betreffText == "")
            {
                MessageBox.Show("Unvollständige Daten!\nÜberprüfen Sie den Mailempfänger und den Betreff!", "Unvollständige Nachricht", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                String passwort = this.zipPw_tb.Text;

                // Registers the legacy code pages, which .NET Core lacks by default, before
                // RtfPipe decodes RTF text that can declare ANSI code pages.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                String awkString = "{" + Rtf.ToHtml(eingabeFeld.Rtf) + "}";

                // One less than the item count because index 0 is the count line. Example: the
                // count line plus three paths gives an array of three.
                int anzahlAnhaenge = this.anhang_tb.Items.Count - 1;
                String[] anhaenge = new string[anzahlAnhaenge];

                for (int i = 0; i < anzahlAnhaenge + 1; i++)
                {
                    String itemAnhang = this.anhang_tb.Items[i].ToString();
                    // The count line is filtered out by its text, and each path at index i is
                    // stored at i - 1.
                    if (itemAnhang != null && itemAnhang != "" && !itemAnhang.Contains(" Datei[en] ausgewählt"))
                    {
                        anhaenge[i - 1] = itemAnhang;
                    }
                }
                // A null result from MailDispatch ends the application without writing an outgoing
                // file.
                anhaenge = MailDispatch.anhaengeVerwalten(anhaenge);

                if (anhaenge == null)
                {
                    Application.Exit();
                    return;
                }

                DialogResult dialogResult;
                dialogResult = MailDispatch.erstelleOutgoingDatei(empfaengerCombobox, betreffText, awkString, anhaenge, passwort);
                // Yes ends the program. Any other answer resets every field so another message can
                // be written.
                if (dialogResult == DialogResult.Yes)
                {
                    Application.Exit();
                }
                else
                {
                    this.empfaenger_cb.SelectedIndex = -1;
                    this.empfaenger_cb.Text = "";
                    this.anhang_tb.Items.Clear();
                    // Mirrors the state initData leaves with no paths: a count line of 0 at index
                    // 0, selected.
                    this.anhang_tb.Items.Insert(0, "0 Datei[en] ausgewählt");
                    this.anhang_tb.SelectedIndex = 0;
                    this.betreff_tb.Text = "";
                    this.zipPw_tb.Text = "";
                    this.eingabeFeld.Text = "";
                }
            }
        }
        
        /// <summary>
        /// setzt die Auswahl immer auf den Eintrag mit der Anzahl der Dateien zurück
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void anhang_tb_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Any pick from the list snaps back to the count line, so the dropdown only serves to
            // view the chosen paths.
            this.anhang_tb.SelectedIndex = 0;
        }
        /// <summary>
        /// öffnet die Hilfeseite, sobald auf das Fragezeichen UI-Element geklickt wurde
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void help_MouseClick(object sender, MouseEventArgs e)
        {
            // UseShellExecute is needed on .NET Core for a URL to open in the default browser.
            Process.Start(new ProcessStartInfo { FileName = @"https://docs.example/wiki/index.php?title=Versand_Hilfe", UseShellExecute = true });
        }
        #endregion
        /// <summary>
        /// fragt den Benutzer nach dem Pfad zum Outgoing-Verzeichnis
        /// </summary>
        /// <returns>den ausgewählten Pfad</returns>
        public String askForNewOutgoing()
        {
            // Program checks the returned path through MailDispatch, so this method only reports
            // SelectedPath after the dialog closes.
            folderBrowserDialog1.ShowNewFolderButton = false;
            folderBrowserDialog1.Description = "Geben Sie den Pfad zu dem 'Outgoing' -Verzeichnis an!";
            folderBrowserDialog1.ShowDialog();

            String pathDir = folderBrowserDialog1.SelectedPath;
            return pathDir;
        }
    }
}
