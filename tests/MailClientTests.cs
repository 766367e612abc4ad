/*
 * Runs xUnit tests that drive the mail client's Form1 and its child windows (Whitelist,
 * postfaecher, empfang, config) without showing them on screen. Each test builds a fresh working
 * folder with Install, seeds databases and mails through the Suite helpers, creates the form with
 * Start, then calls private event handlers by name through Priv and checks list rows, config.ini
 * keys, database rows and produced PDFs. Message boxes and file pickers go through Dialogs.Answer,
 * which returns what was shown as "caption|text" strings and answers with the given results, while
 * Dialogs.Pick supplies the paths a picker returns and is cleared in finally blocks. Form1's
 * static fields carry over from test to test, so Install resets the folder paths and single tests
 * reset the rest themselves.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using misaLin;
using Xunit;
using static Tests.Suite;

namespace Tests
{
    public class MailClientTests
    {
        // 004's working folder as the README lays it: the shipped config.ini, rentarix.sqlite and zb.sqlite made from
        // the shipped schemas, and the folders the jobs use.
        static void Install(WorkDir w)
        {
            // File.Copy is called without overwrite, so it throws if config.ini already exists;
            // Install expects a fresh WorkDir each time.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "misaLin.config.ini"), w.File("config.ini"));
            // Each database is created by running a whole schema script, read from the copy placed
            // beside the test assembly, through Sql.
            Sql(w.File("rentarix.sqlite"), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "rentarix.sql")));
            Sql(w.File("zb.sqlite"), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "zb.sql")));
            // Folders the tests later read or fill: mails land in emls, PDFs in Incoming, held
            // mails in Quarantaene, saved attachments in messages/anhang.
            foreach (string d in new[] { "emls", "Incoming", "Quarantaene", "messages/anhang", "log" })
                Directory.CreateDirectory(w.File(d));
            // These paths are set once per process from the working folder: each test is a new start.
            Form1.configPath = Environment.CurrentDirectory + "\\config.ini";
            // The paths are joined with a backslash, and
            // StartListsMailsAndOpensWithoutReachableServer expects exactly this form back in
            // config.ini's emails key.
            Form1.emails = Environment.CurrentDirectory + "\\emls";
            Form1.xrechnungen = Environment.CurrentDirectory + "\\Incoming";
            // Install sets the PDFsharp resolver only when none is set yet, so calling it on every
            // test keeps the first resolver for the whole process.
            WindowsFonts.LiberationFontResolver.Install();
        }

        // The text a PDF draws.
        static string PdfText(string pdf)
        {
            // Collects only the literal string operands of the page content, each followed by a
            // space, so text split across several draw operators comes out as separate words and
            // the tests search with Contains.
            var text = new StringBuilder();
            // Walks the content tree recursively: a string is appended, an operator descends into
            // its operands, and a sequence descends into each child in order; any other object
            // adds nothing.
            void Collect(PdfSharp.Pdf.Content.Objects.CObject o)
            {
                if (o is PdfSharp.Pdf.Content.Objects.CString s) text.Append(s.Value).Append(' ');
                else if (o is PdfSharp.Pdf.Content.Objects.COperator op) Collect(op.Operands);
                else if (o is PdfSharp.Pdf.Content.Objects.CSequence seq) foreach (var c in seq) Collect(c);
            }
            // Import mode opens the file for reading its pages; every page's content stream is
            // parsed and walked in page order.
            foreach (var page in PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).Pages)
                Collect(PdfSharp.Pdf.Content.ContentReader.ReadContent(page));
            return text.ToString();
        }

        // Answers the input boxes (a modal form with one text box) shown while action runs with wert.
        static void Eingabe(Action action, string wert)
        {
            // A WinForms timer ticks on the UI thread's message loop, and a modal dialog pumps
            // that loop, so the tick runs while the input box is open, about every 50 ms.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The open forms are copied to a list first, because closing a form while
                // enumerating Application.OpenForms could change the collection under the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.Modal && f.Visible && f.Controls.OfType<TextBox>().Count() == 1)
                    {
                        // Single cannot fail here, since the filter above required exactly one
                        // text box on the form.
                        f.Controls.OfType<TextBox>().Single().Text = wert;
                        // Setting DialogResult on a modal form ends its ShowDialog call, and the
                        // form's caller reads OK as an answer with the typed value.
                        f.DialogResult = DialogResult.OK;
                    }
            };
            timer.Start();
            // The finally block stops and disposes the timer even when action throws, so it cannot
            // fill input boxes opened by later tests.
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
        }

        // The window a menu of Form1 opens, as its handler makes it.
        static T Menu<T>(Form1 form, string handler) where T : Form
        {
            // Opening the window must show no message box; Last picks the newest window of type T,
            // since an older one of the same type may still be open.
            Assert.Empty(Dialogs.Answer(() => Click(form, handler)));
            return Application.OpenForms.OfType<T>().Last();
        }

        /// <summary>
        /// Single fails the test when the id is missing or appears twice, so a lookup also checks
        /// the list's contents.
        /// </summary>
        static ListViewItem Zeile(ListView liste, string id) => liste.Items.Cast<ListViewItem>().Single(i => i.Text == id);

        static Form1 Start()
        {
            Form1 form = null;
            // The form is built inside Dialogs.Answer so any message shown by the constructor is
            // caught, and the test requires that there is none.
            Assert.Empty(Dialogs.Answer(() => form = new Form1()));
            // The list's selection needs its window; the form is not shown, so its Load timer does not run on
            // into the later tests.
            _ = Priv.Get<ListView>(form, "listmessage").Handle;
            // The returned form has its list handle created but was never shown, so tests drive it
            // only through handler calls.
            return form;
        }

        /// <summary>
        /// Items come back in the list's display order, which is newest id first in these tests.
        /// </summary>
        static ListViewItem[] Items(Form1 form) => Priv.Get<ListView>(form, "listmessage").Items.Cast<ListViewItem>().ToArray();

        /// <summary>
        /// Returns the id column of each checked row, for example {"2", "1"} when both seeded mails
        /// are checked.
        /// </summary>
        static string[] Checked(Form1 form) => Items(form).Where(i => i.Checked).Select(i => i.SubItems[1].Text).ToArray();

        /// <summary>
        /// Handlers are invoked with a null sender and EventArgs.Empty, so a handler that reads its
        /// sender sees null.
        /// </summary>
        static void Click(object form, string handler) => Priv.Call(form, handler, null, EventArgs.Empty);

        /// <summary>
        /// Matches the line starting with key followed by '=', so a longer key sharing the same
        /// prefix is not taken, and keeps everything after the first '=': "epassw=ab=cd" gives
        /// "ab=cd". A missing or repeated key fails the test.
        /// </summary>
        static string Ini(WorkDir w, string key) => File.ReadAllLines(w.File("config.ini")).Single(l => l.StartsWith(key + "=")).Substring(key.Length + 1);

        // Pumps the message loop for a while, so that handlers posted to it (IMAP clients, timers) run.
        static void Pump(int ms)
        {
            // Runs DoEvents with 20 ms pauses until the time is up, so Pump(3000) gives posted
            // work about 150 rounds of the message loop.
            for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end;) { Application.DoEvents(); Thread.Sleep(20); }
        }

        [Fact]
        public void StartListsMailsAndOpensWithoutReachableServer()
        {
            using var w = new WorkDir();
            Install(w);
            // Binding to port 0 makes the system choose a free port; stopping the listener right
            // away leaves nothing on it, so the mailbox's connection is refused.
            var frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            int port = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();
            // The @0 parameter receives that port, pointing mailbox 1 at the closed local port.
            Sql(w.File("zb.sqlite"), "INSERT INTO email (id, email, imap, port, user, passw) VALUES (1, 'user1@localhost', '127.0.0.1', @0, 'user1@localhost', 'pass1')", port);
            Mail(w.Path, "Angebot", 1);
            Mail(w.Path, "Rechnung 4711", 0);

            Form1 form = null;
            // The pump runs inside Dialogs.Answer, so the message about the refused connection,
            // raised after the constructor, is caught as well.
            var seen = Dialogs.Answer(() => { form = new Form1(); Pump(3000); });
            using (form)
            {
                Assert.Contains(seen, s => s.Contains("Verbindung zum eigenen E-Mail-Postfach wurde verweigert"));
                // Rows read "id|subject|sender"; the mail inserted second gets id 2 and is listed
                // first.
                Assert.Equal(new[] { "2|Rechnung 4711|lieferant@example.org", "1|Angebot|lieferant@example.org" },
                    Items(form).Select(i => i.SubItems[1].Text + "|" + i.SubItems[2].Text + "|" + i.SubItems[3].Text));
                // The mail seeded with 0 shows in bold and the one seeded with 1 in regular font.
                Assert.Equal(new[] { true, false }, Items(form).Select(i => i.Font.Bold));
                Assert.Equal(Environment.CurrentDirectory + "\\emls", Ini(w, "emails"));
                // The shipped config names the database relatively, and the start keeps that value
                // as it is.
                Assert.Equal("zb.sqlite", Form1.sqlite_pfad);
            }
        }

        [Fact]
        public void MarkMenusCheckAllReadUnreadAndReloadClears()
        {
            using var w = new WorkDir();
            Install(w);
            Mail(w.Path, "Angebot", 1);
            Mail(w.Path, "Rechnung 4711", 0);
            using var form = Start();

            // Select-all checks both rows and clearing unchecks them, both in display order.
            Click(form, "alleNachrichtenAuswählenToolStripMenuItem_Click");
            Assert.Equal(new[] { "2", "1" }, Checked(form));
            Click(form, "markierungAufhebenToolStripMenuItem_Click");
            Assert.Empty(Checked(form));
            Click(form, "geleseneMailsAuswählenToolStripMenuItem_Click");
            Assert.Equal(new[] { "1" }, Checked(form));
            Click(form, "button2_Click");
            // After button2_Click the unread selection still yields only mail 2.
            Click(form, "ungeleseneMailsAuswählenToolStripMenuItem_Click");
            Assert.Equal(new[] { "2" }, Checked(form));

            // A click ticks the mail under the pointer, not the one selected before.
            Click(form, "markierungAufhebenToolStripMenuItem_Click");
            // Row 0 is selected first, so the test can tell that the click acts on the row under
            // the pointer and not on the selection.
            Items(form)[0].Selected = true;
            var b = Items(form)[1].Bounds;
            // The pointer is placed 5 pixels inside row 1's left edge at half its height, so the
            // hit test falls on that row, the mail with id 1.
            Priv.Call(form, "Listmessage_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, b.X + 5, b.Y + b.Height / 2, 0));
            Assert.Equal(new[] { "1" }, Checked(form));
        }

        [Fact]
        public void PreviewShowsBodyAndAttachmentsUntilEnded()
        {
            using var w = new WorkDir();
            Install(w);
            Mail(w.Path, "Rechnung 4711", 0, "rechnung.pdf");
            using var form = Start();
            // The first row is selected before the click handler runs, because the preview is
            // built for the selected mail.
            Items(form)[0].Selected = true;

            Assert.Empty(Dialogs.Answer(() => Priv.Call(form, "listmessage_MouseClick", null, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0))));
            // The preview is written as tempEmail.html in the temp folder, and its body text is
            // checked there.
            Assert.Contains("Guten Tag, Rechnung 4711", File.ReadAllText(Path.Combine(Path.GetTempPath(), "tempEmail.html")));
            Assert.False(Priv.Get<SplitContainer>(form, "splitContainer1").Panel2Collapsed);
            var anhaenge = Priv.Get<ListBox>(form, "listBox1");
            // Attachment names are compared after Trim, since the list entry may carry padding.
            Assert.Equal("rechnung.pdf", anhaenge.Items.Cast<string>().Single().Trim());
            // Previewing the mail also leaves it checked.
            Assert.Equal(new[] { "1" }, Checked(form));
            // Opening the attachment is the desktop's hand-off, which Mono cannot make.
            anhaenge.SelectedIndex = 0;
            var seen = Dialogs.Answer(() => Priv.Call(form, "listBox1_MouseDoubleClick", null, null));
            // The single message names the messages\anhang folder, which shows the attachment was
            // placed there before the hand-off to the desktop failed.
            Assert.Contains("messages\\anhang", seen.Single());

            // Ending the preview collapses the second panel again and hides the attachment list.
            Click(form, "button3_Click");
            Assert.True(Priv.Get<SplitContainer>(form, "splitContainer1").Panel2Collapsed);
            Assert.False(anhaenge.Visible);
        }

        [Fact]
        public void SettingsTogglesAndFolderPickersAreSaved()
        {
            using var w = new WorkDir();
            Install(w);
            using (var form = Start())
            {
                Priv.Get<ToolStripMenuItem>(form, "vorschau").PerformClick();
                Priv.Get<ToolStripMenuItem>(form, "beiAuswahlAuchMarkierenToolStripMenuItem").PerformClick();
                // The PDF-opening toggle starts unchecked, so one click turns it on.
                Assert.False(Priv.Get<ToolStripMenuItem>(form, "konvertiertePDFsÖffnenToolStripMenuItem").Checked);
                Priv.Get<ToolStripMenuItem>(form, "konvertiertePDFsÖffnenToolStripMenuItem").PerformClick();
                // The three toggles are written to config.ini as lowercase "false" and "true".
                Assert.Equal(new[] { "false", "false", "true" }, new[] { Ini(w, "vorschau"), Ini(w, "markieren"), Ini(w, "pdf_öffnen") });
                Assert.False(Form1.markieren);
                Assert.True(Form1.pdf_öffnen);

                Directory.CreateDirectory(w.File("andere"));
                // Both folder pickers receive the same path; Pick is cleared in finally so a later
                // picker in another test gets no leftover answer.
                Dialogs.Pick = new[] { w.File("andere") };
                try
                {
                    // Each menu shows only its folder dialog and no message afterwards.
                    Assert.Equal(new[] { "dialog|FolderBrowserDialog" }, Dialogs.Answer(() => Click(form, "speicherortEMailsToolStripMenuItem_Click")));
                    Assert.Equal(new[] { "dialog|FolderBrowserDialog" }, Dialogs.Answer(() => Click(form, "speicherortXRechnungenToolStripMenuItem_Click")));
                }
                finally { Dialogs.Pick = null; }
                Assert.Equal(w.File("andere"), Ini(w, "emails"));
                Assert.Equal(w.File("andere"), Ini(w, "xrechnungen"));
                // Besides config.ini, the static path used for e-invoices changes at once.
                Assert.Equal(w.File("andere"), Form1.xrechnungen);
            }
            // The next start reads the toggles back.
            using (var form = Start())
            {
                // A new Form1 reads config.ini again, so the menu checks reflect what the first
                // form saved.
                Assert.False(Priv.Get<ToolStripMenuItem>(form, "vorschau").Checked);
                Assert.False(Priv.Get<ToolStripMenuItem>(form, "beiAuswahlAuchMarkierenToolStripMenuItem").Checked);
                Assert.True(Form1.pdf_öffnen);
            }
        }

        [Fact]
        public void OpenExternallyFromListButtonAndContextMenu()
        {
            using var w = new WorkDir();
            Install(w);
            Mail(w.Path, "Angebot", 1);
            Mail(w.Path, "Rechnung 4711", 0);
            using var form = Start();
            // With no row selected or checked the handler reports this message with an empty
            // caption and does nothing else.
            Assert.Equal(new[] { "|Keine Nachrichten ausgewählt" }, Dialogs.Answer(() => Click(form, "button5_Click")));

            // The .eml goes to the desktop's mail viewer, which Mono cannot hand it to; all up to it runs.
            Items(form)[1].Selected = true;
            // Row 1 is the mail with id 1; the handler gets as far as the hand-off and reports the
            // failure.
            var doppelklick = Dialogs.Answer(() => Priv.Call(form, "listmessage_MouseDoubleClick", null, EventArgs.Empty));
            Assert.Equal(new[] { "|EMail konnte nicht gefunden werden " }, doppelklick);
            // Form1.merk reads 1 after the single selected mail.
            Assert.Equal(1, Form1.merk);

            Items(form)[0].Checked = true;
            // With row 0 checked and row 1 selected, merk reaches 2, yet still exactly one failure
            // message is shown.
            Assert.Equal(doppelklick, Dialogs.Answer(() => Click(form, "button5_Click")));
            Assert.Equal(2, Form1.merk);
            // merk is reset to 0 so the context-menu run has to set it to 2 again by itself.
            Form1.merk = 0;
            Assert.Equal(doppelklick, Dialogs.Answer(() => Click(form, "externÖffnenToolStripMenuItem_Click")));
            Assert.Equal(2, Form1.merk);
        }

        [Fact]
        public void DeleteRemovesCheckedMailFileAndRow()
        {
            using var w = new WorkDir();
            Install(w);
            Mail(w.Path, "Angebot", 1);
            Mail(w.Path, "Rechnung 4711", 0);
            // The mail to delete is made read-only, and the test expects its deletion to succeed
            // all the same.
            File.SetAttributes(w.File("emls/Rechnung 4711.eml"), FileAttributes.ReadOnly);
            using var form = Start();
            Items(form)[0].Checked = true;

            // The two Yes answers go to the two questions in the order they are asked: local
            // deletion, then the database row.
            var seen = Dialogs.Answer(() => Click(form, "button1_Click"), DialogResult.Yes, DialogResult.Yes);
            Assert.Equal(new[] { "rentaRix|Sollen die Nachrichten lokal gelöscht werden?", "rentaRix|Soll der dazugehörige Datenbankeintrag auch gelöscht werden? (Empfohlen)" }, seen);
            Assert.False(File.Exists(w.File("emls/Rechnung 4711.eml")));
            Assert.True(File.Exists(w.File("emls/Angebot.eml")));
            Assert.Equal(new[] { "1" }, Items(form).Select(i => i.SubItems[1].Text));
            // Only the database row of the deleted mail is gone; the other mail's row remains.
            Assert.Equal(1L, Sql(w.File("rentarix.sqlite"), "SELECT count(*) FROM eml"));
        }

        [Fact]
        public void AttachmentDownloadTurnsXRechnungIntoPdf()
        {
            using var w = new WorkDir();
            Install(w);
            // Lanrera is run on the working folder before any conversion, as in the other
            // e-invoice test.
            Lanrera(w.Path);
            // The XML is placed in messages/anhang under the attachment name the mail carries.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "misaLin-xrechnung.xml"), w.File("messages/anhang/rechnung.xml"));
            Mail(w.Path, "Rechnung RE-2024-001", 0, "rechnung.xml");
            using var form = Start();
            // Without a checked mail the download handler only shows this message.
            Assert.Equal(new[] { "|Keine Nachrichten ausgewählt" }, Dialogs.Answer(() => Click(form, "button4_Click")));
            Items(form)[0].Checked = true;

            // Refreshing with the mail checked converts its XML attachment; exactly one PDF must
            // appear in Incoming.
            Assert.Empty(Dialogs.Answer(() => Click(form, "aktualisierenToolStripMenuItem_Click")));
            string text = PdfText(Directory.GetFiles(w.File("Incoming"), "*.pdf").Single());
            Assert.Contains("Lieferant AG", text);
            Assert.Contains("RE-2024-001", text);
        }

        [Fact]
        public void EInvoiceMenuConvertsXmlAndAsc()
        {
            using var w = new WorkDir();
            Install(w);
            Lanrera(w.Path);
            using var form = Start();
            File.Copy(Path.Combine(AppContext.BaseDirectory, "misaLin-xrechnung.xml"), w.File("rechnung.xml"));
            Dialogs.Pick = new[] { w.File("rechnung.xml") };
            try { Assert.Equal(new[] { "dialog|OpenFileDialog" }, Dialogs.Answer(() => Click(form, "eRechnungManuellKonvertierenButton_Click"))); }
            finally { Dialogs.Pick = null; }
            Assert.Contains("Lieferant AG", PdfText(Directory.GetFiles(w.File("Incoming"), "*.pdf").Single()));
            // After converting, the source XML lies in Incoming/ablage and the records written for
            // it lie in Incoming as rechnung.asc.
            Assert.True(File.Exists(w.File("Incoming/ablage/rechnung.xml")));
            Assert.True(File.Exists(w.File("Incoming/rechnung.asc")));

            // The ASCII records lanrera wrote are drawn directly.
            foreach (string pdf in Directory.GetFiles(w.File("Incoming"), "*.pdf")) File.Delete(pdf);
            // The .asc written by the first run is converted on its own, with the earlier PDFs
            // removed so Single finds the new one.
            Dialogs.Pick = new[] { w.File("Incoming/rechnung.asc") };
            try { Assert.Equal(new[] { "dialog|OpenFileDialog" }, Dialogs.Answer(() => Click(form, "eRechnungManuellKonvertierenButton_Click"))); }
            finally { Dialogs.Pick = null; }
            Assert.Contains("Kunde GmbH", PdfText(Directory.GetFiles(w.File("Incoming"), "*.pdf").Single()));

            // A PDF without invoice data, while an earlier rechnung.asc lies in the working folder: a message, nothing drawn.
            File.Copy(w.File("Incoming/rechnung.asc"), w.File("rechnung.asc"));
            // PdfA3Tests.Pdf writes a PDF that holds no invoice data.
            PdfA3Tests.Pdf(w.File("brief.pdf"));
            Dialogs.Pick = new[] { w.File("brief.pdf") };
            // The picker is followed by one message, and the rechnung.asc lying in the working
            // folder is not drawn instead.
            try { Assert.Equal(new[] { "dialog|OpenFileDialog", "|PDF-Datei nicht als ZUGFeRD-Datei erkannt" }, Dialogs.Answer(() => Click(form, "eRechnungManuellKonvertierenButton_Click"))); }
            finally { Dialogs.Pick = null; }
            // Still only the PDF from the .asc run is present.
            Assert.Single(Directory.GetFiles(w.File("Incoming"), "*.pdf"));

            // Records as a hand-written .asc may hold them: addresses of five fields, a delivery address without a
            // recipient, a 0 % tax line, and an allowance (100/103) on the second position, drawn under it.
            string Zeichnen(params string[] saetze)
            {
                // Each call clears the PDFs first so the Single below finds the one just drawn.
                foreach (string pdf in Directory.GetFiles(w.File("Incoming"), "*.pdf")) File.Delete(pdf);
                File.WriteAllLines(w.File("x.asc"), new[] { "00E", "00P" }.Concat(saetze));
                Dialogs.Pick = new[] { w.File("x.asc") };
                try { Assert.Equal(new[] { "dialog|OpenFileDialog" }, Dialogs.Answer(() => Click(form, "eRechnungManuellKonvertierenButton_Click"))); }
                finally { Dialogs.Pick = null; }
                return PdfText(Directory.GetFiles(w.File("Incoming"), "*.pdf").Single());
            }
            string text = Zeichnen("043;Muster GmbH;;Hauptstr. 1;DE", "028;Kunde GmbH;;Kundenstr. 1;DE", "031;Empfang KG;;Weg 3;DE",
                "0684012345000017;1", "072Artikel A", "086850.00", "09919", "0684012345000024;2", "072Montage", "086217.00", "09919",
                "100Treuerabatt", "1035.00", "104217.00", "1450.00", "1560", "1570.00", "1580.00");
            // The delivery recipient's name appears in the drawn text.
            Assert.Contains("Empfang KG", text);
            // The zero tax line is drawn with a decimal comma.
            Assert.Contains("0,00", text);
            // The allowance text is drawn after the second position's text, which places it under
            // that position.
            Assert.True(text.IndexOf("Treuerabatt") > text.IndexOf("Montage"));
            // Addresses with seven fields, including a delivery address, are drawn as well.
            Assert.Contains("Lieferweg 2", Zeichnen("043;Muster GmbH;;Hauptstr. 1;DE;80331;München", "034;Lager Nord;;Lieferweg 2;DE;10117;Berlin"));
        }

        [Fact]
        public void JunkAboutAndQuitMenus()
        {
            using var w = new WorkDir();
            Install(w);
            // A PDF lies in Incoming so the cache menu has something to delete.
            File.WriteAllText(w.File("Incoming/20250201100000.pdf"), "x");
            using var form = Start();

            // Cancelling the single question keeps the file; answering OK empties Incoming.
            Assert.Single(Dialogs.Answer(() => Click(form, "cacheLeerenToolStripMenuItem_Click_1"), DialogResult.Cancel));
            Assert.True(File.Exists(w.File("Incoming/20250201100000.pdf")));
            Assert.Single(Dialogs.Answer(() => Click(form, "cacheLeerenToolStripMenuItem_Click_1"), DialogResult.OK));
            Assert.Empty(Directory.GetFiles(w.File("Incoming")));

            // The about box shows exactly one message, which carries the version text.
            Assert.Contains("Version 01.1.025", Dialogs.Answer(() => Click(form, "überUnsToolStripMenuItem_Click")).Single());
            // Answering No to the quit question keeps the application running.
            Assert.Equal(new[] { "rentaRix|Soll die Anwendung wirklich beendet werden?" }, Dialogs.Answer(() => Click(form, "beenden_Click"), DialogResult.No));
        }
    
        // zb.sqlite with two senders: one waiting for its code with a mail in quarantine, one hidden.
        static void Absender(WorkDir w)
        {
            // Sender 1 is inactive with a code and one held mail; sender 2 is active and has view
            // set, which hides it from the default list.
            string zb = w.File("zb.sqlite");
            Sql(zb, "INSERT INTO whitelist (id, returnpath, received, mfrom, code, active, datum) VALUES (1, 'lieferant@example.org', 'from mx', 'lieferant@example.org', 12345, 0, '01.02.2025')");
            Sql(zb, "INSERT INTO whitelist (id, mfrom, code, active, view) VALUES (2, 'versteckt@example.org', 4711, 1, 1)");
            Sql(zb, "INSERT INTO mailliste (whitelist_id, betreff, datum, mailname, absender, empfaenger) VALUES (1, 'Angebot', '01.02.2025 09:59:00', '2025020109590000.eml', 'lieferant@example.org', 'user1@localhost')");
            // The file in Quarantaene carries the name stored in the mail list row, with a subject
            // header and a one-line body.
            File.WriteAllText(w.File("Quarantaene/2025020109590000.eml"), "Subject: Angebot\r\n\r\nGuten Tag");
        }

        [Fact]
        public void WhitelistListsAndTogglesReleasingQuarantine()
        {
            using var w = new WorkDir();
            Install(w);
            Absender(w);
            using var form = Start();
            using var liste = Menu<Whitelist>(form, "whitelistAufrufenToolStripMenuItem_Click");
            var daten = Priv.Get<ListView>(liste, "whitelistdata");
            // The default list shows only sender 1; btn_anzeigen adds the hidden sender 2.
            Assert.Equal(new[] { "1" }, daten.Items.Cast<ListViewItem>().Select(i => i.Text));
            Click(liste, "btn_anzeigen_Click");
            Assert.Equal(new[] { "1", "2" }, daten.Items.Cast<ListViewItem>().Select(i => i.Text));

            string zb = w.File("zb.sqlite");
            Zeile(daten, "1").Selected = true;
            // Releasing sender 1 sets it active, moves its held mail into emls under the subject
            // as file name, empties the mail list and adds a row with the sender to the eml table.
            Assert.Empty(Dialogs.Answer(() => Click(liste, "freigeben_Click")));
            Assert.Equal(1L, Sql(zb, "SELECT active FROM whitelist WHERE id = 1"));
            // The last line of the moved file is the body, showing it is the held mail.
            Assert.Equal("Guten Tag", File.ReadAllText(w.File("emls/Angebot.eml")).Split('\n').Last());
            Assert.Empty(Directory.GetFiles(w.File("Quarantaene")));
            Assert.Equal(0L, Sql(zb, "SELECT count(*) FROM mailliste"));
            Assert.Equal("lieferant@example.org", Sql(w.File("rentarix.sqlite"), "SELECT von FROM eml WHERE betreff = 'Angebot'"));
            // A second release click turns the sender inactive again.
            Click(liste, "freigeben_Click");
            Assert.Equal(0L, Sql(zb, "SELECT active FROM whitelist WHERE id = 1"));

            Click(liste, "btn_mdn_Click");
            Click(liste, "nDRÄndernToolStripMenuItem_Click");
            // The button and the menu each switch one flag from 0 to 1.
            Assert.Equal("1|1", Sql(zb, "SELECT mdn || '|' || ndr FROM whitelist WHERE id = 1"));
            Click(liste, "btn_ndr_Click");
            Click(liste, "btn_changeView_Click");
            // A second switch of ndr returns it to 0, and changing the view sets view to 1, which
            // removes the row from the default list.
            Assert.Equal("0|1", Sql(zb, "SELECT ndr || '|' || view FROM whitelist WHERE id = 1"));
            Assert.Empty(daten.Items);
        }

        [Fact]
        public void WhitelistReleaseKeepsAStoredMailOfTheSameSubject()
        {
            using var w = new WorkDir();
            Install(w);
            Absender(w);
            // A stored mail already uses the subject's file name.
            File.WriteAllText(w.File("emls/Angebot.eml"), "Subject: Angebot\r\n\r\nAlt");
            using var form = Start();
            using var liste = Menu<Whitelist>(form, "whitelistAufrufenToolStripMenuItem_Click");
            Zeile(Priv.Get<ListView>(liste, "whitelistdata"), "1").Selected = true;
            Assert.Empty(Dialogs.Answer(() => Click(liste, "freigeben_Click")));
            Assert.Equal("Alt", File.ReadAllText(w.File("emls/Angebot.eml")).Split('\n').Last());
            // The released mail is stored with a 1 appended to the name, and the old file keeps
            // its body.
            Assert.Equal("Guten Tag", File.ReadAllText(w.File("emls/Angebot1.eml")).Split('\n').Last());
            Assert.Empty(Directory.GetFiles(w.File("Quarantaene")));
            // The eml row of the released mail carries the changed subject with its 1.
            Assert.Equal("lieferant@example.org", Sql(w.File("rentarix.sqlite"), "SELECT von FROM eml WHERE betreff = 'Angebot1'"));
        }

        [Fact]
        public void WhitelistEditsCertificateZipPasswordDeletesAndPicksDatabase()
        {
            using var w = new WorkDir();
            Install(w);
            Absender(w);
            using var form = Start();
            // No using here: the reload below disposes this window itself.
            var liste = Menu<Whitelist>(form, "whitelistAufrufenToolStripMenuItem_Click");
            var daten = Priv.Get<ListView>(liste, "whitelistdata");
            string zb = w.File("zb.sqlite");
            Zeile(daten, "1").Selected = true;

            // Both values are typed into input boxes by Eingabe and saved to sender 1's row.
            Eingabe(() => Click(liste, "zertifikatÄndernToolStripMenuItem_Click"), "OpenPGP_lieferant@example.org.asc");
            Eingabe(() => Click(liste, "zIPPasswortÄndernToolStripMenuItem_Click"), "geheim");
            Assert.Equal("OpenPGP_lieferant@example.org.asc|geheim", Sql(zb, "SELECT zertifikat || '|' || zippassw FROM whitelist WHERE id = 1"));
            // The list row shows the new ZIP password in column 9.
            Assert.Equal("geheim", Zeile(daten, "1").SubItems[9].Text);

            // Deleting with Yes removes sender 1 together with its mail list rows.
            Assert.Single(Dialogs.Answer(() => Click(liste, "button2_Click"), DialogResult.Yes));
            Assert.Equal(0L, Sql(zb, "SELECT count(*) FROM whitelist WHERE id = 1"));
            Assert.Equal(0L, Sql(zb, "SELECT count(*) FROM mailliste"));

            // Reload: a new window in place of this one.
            Click(liste, "aktualisieren_Click");
            // Reloading disposes this window and opens a new one; Single requires that exactly one
            // Whitelist window remains.
            Assert.True(liste.IsDisposed);
            using var neu = Application.OpenForms.OfType<Whitelist>().Single();
            File.Copy(zb, w.File("andere.sqlite"));
            Dialogs.Pick = new[] { w.File("andere.sqlite") };
            // Picking another database writes its path to config.ini and to Form1's static field.
            try { Assert.Equal(new[] { "dialog|OpenFileDialog" }, Dialogs.Answer(() => Click(neu, "dateipfadSQLite_Click"))); }
            finally { Dialogs.Pick = null; }
            Assert.Equal(w.File("andere.sqlite"), Ini(w, "sqlite_pfad"));
            Assert.Equal(w.File("andere.sqlite"), Form1.sqlite_pfad);
        }

        [Fact]
        public void PostfaecherSavesMailboxAndSmtpAndWritesSignature()
        {
            using var w = new WorkDir();
            Install(w);
            using var form = Start();
            using (var postfach = Menu<postfaecher>(form, "postfächerBearbeitenToolStripMenuItem_Click"))
            {
                // The SMTP box starts with the value from the shipped config.
                Assert.Equal("127.0.0.1", Priv.Get<TextBox>(postfach, "txtSmtp").Text);
                // btn_change_Click is clicked once before the fields are filled and once after;
                // the second click saves and asks about a restart, answered No.
                Click(postfach, "btn_change_Click");
                Priv.Get<TextBox>(postfach, "emailTxt").Text = "user1@localhost";
                Priv.Get<TextBox>(postfach, "imapTxt").Text = "127.0.0.1";
                Priv.Get<TextBox>(postfach, "portTxt").Text = "10143";
                Priv.Get<TextBox>(postfach, "benutzerTxt").Text = "user1@localhost";
                Priv.Get<TextBox>(postfach, "passwortTxt").Text = "pass1";
                Priv.Get<TextBox>(postfach, "txtSMTPPort").Text = "10025";
                var seen = Dialogs.Answer(() => Click(postfach, "btn_change_Click"), DialogResult.No);
                Assert.StartsWith("Neustart|", seen.Single());

                // The signature is typed into an input box and written to signature.html in the
                // working folder.
                Eingabe(() => Click(postfach, "button1_Click"), "<b>Mit freundlichen Grüßen</b>");
                Assert.Equal("<b>Mit freundlichen Grüßen</b>", File.ReadAllText(w.File("signatur.html")).Trim());
            }
            // The saved mailbox is row 1, active, with autoResponse set to 1.
            Assert.Equal("1|1|user1@localhost|127.0.0.1|10143|user1@localhost|pass1|1", Sql(w.File("zb.sqlite"), "SELECT id || '|' || active || '|' || email || '|' || imap || '|' || port || '|' || user || '|' || passw || '|' || autoResponse FROM email"));
            // User, password and SMTP port go to config.ini rather than the database.
            Assert.Equal(new[] { "user1@localhost", "pass1", "10025" }, new[] { Ini(w, "euser"), Ini(w, "epassw"), Ini(w, "mailport") });
            // Reopening the window loads the saved port back into its box.
            using (var postfach = Menu<postfaecher>(form, "postfächerBearbeitenToolStripMenuItem_Click"))
                Assert.Equal("10143", Priv.Get<TextBox>(postfach, "portTxt").Text);
        }

        [Fact]
        public void EmpfaengerlisteAddsEditsAndDeletesRecipients()
        {
            using var w = new WorkDir();
            Install(w);
            using var form = Start();
            using var fenster = Menu<empfang>(form, "empfängerlisteToolStripMenuItem_Click");
            Priv.Get<TextBox>(fenster, "mailTxt").Text = "kunde@example.org";
            Priv.Get<TextBox>(fenster, "betreffTxt").Text = "Ihre Rechnung";
            Priv.Get<TextBox>(fenster, "inhaltTxt").Text = "Guten Tag";
            // The first save inserts a new recipient row.
            Click(fenster, "btn_speichern_Click");
            string zb = w.File("zb.sqlite");
            Assert.Equal("kunde@example.org|Ihre Rechnung|Guten Tag", Sql(zb, "SELECT mail || '|' || betreff || '|' || inhalt FROM empfaenger"));

            var daten = Priv.Get<ListView>(fenster, "empfaengerdata");
            daten.Items[0].Selected = true;
            // Selecting a row fills the text boxes with its values.
            Assert.Equal("Ihre Rechnung", Priv.Get<TextBox>(fenster, "betreffTxt").Text);
            Priv.Get<TextBox>(fenster, "betreffTxt").Text = "Ihre Unterlagen";
            Click(fenster, "btn_speichern_Click");
            // Saving with a row selected updates that row, so the count stays at 1.
            Assert.Equal("1|Ihre Unterlagen", Sql(zb, "SELECT count(*) || '|' || betreff FROM empfaenger"));

            daten.Items[0].Selected = true;
            // Deleting with Yes empties both the table and the list.
            Assert.Single(Dialogs.Answer(() => Click(fenster, "btn_loeschen_Click"), DialogResult.Yes));
            Assert.Equal(0L, Sql(zb, "SELECT count(*) FROM empfaenger"));
            Assert.Empty(daten.Items);
        }

        [Fact]
        public void KonfigurationWritesTheChosenKeyOnly()
        {
            using var w = new WorkDir();
            Install(w);
            using var form = Start();
            using var fenster = Menu<config>(form, "configToolStripMenuItem_Click");
            var daten = Priv.Get<ListView>(fenster, "configdata");
            // The list shows every key of config.ini in file order, with blank lines skipped.
            Assert.Equal(File.ReadAllLines(w.File("config.ini")).Where(l => l != "").Select(l => l.Split('=')[0]), daten.Items.Cast<ListViewItem>().Select(i => i.Text));

            Zeile(daten, "b2x").Selected = true;
            Priv.Get<TextBox>(fenster, "wertTxt").Text = "true";
            // Saving shows one message and rewrites only the chosen key.
            Assert.Single(Dialogs.Answer(() => Click(fenster, "btn_speichern_Click")));
            Assert.Equal("true", Ini(w, "b2x"));
            // b2xpath keeps its empty value although it shares the b2x prefix.
            Assert.Equal("", Ini(w, "b2xpath"));
            Assert.Equal("true", Zeile(daten, "b2x").SubItems[1].Text);
        }

        [Fact]
        public void ConfigValuesKeepEqualSignsAndDatabaseLineMayLack()
        {
            using var w = new WorkDir();
            Install(w);
            // The database line is dropped and the password gets a value that itself contains '='.
            File.WriteAllLines(w.File("config.ini"), File.ReadAllLines(w.File("config.ini")).Where(l => !l.StartsWith("sqlite_pfad="))
                .Select(l => l == "epassw=" ? "epassw=ab=cd" : l));
            // The static path is cleared, since an earlier test may have set it, so the start has
            // to find the database on its own.
            Form1.sqlite_pfad = null;
            using var form = Start();
            Assert.Equal("ab=cd", Form1.epassw);
            // Without the config line the database path falls back to one ending in zb.sqlite.
            Assert.EndsWith("zb.sqlite", Form1.sqlite_pfad);
        }
    }
}
