/*
 * Drives the mail viewer form end to end from xUnit. Each test makes a fresh WorkDir, builds a
 * main installation of SQLite rows and read-only .eml files with Suite.Mail, starts Form1 through
 * Start, and then calls the form's private handlers by name through Priv. Modal boxes and dialogs
 * are answered by Dialogs.Answer, with Dialogs.Pick set before the call and reset to null in a
 * finally block so later tests do not inherit the pick. Results are checked in the list view,
 * config.ini, the file system, the database and, for invoices, the text PdfText reads back. Mails
 * written after Start appear only after the reload handler, as ReloadAndMarking shows.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MimeKit;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using rentarix_User_Version;
using Xunit;
using static Tests.Suite;

namespace Tests
{
    /// <summary>
    /// Each test disposes its WorkDir with using, which only restores the previous current folder;
    /// the temp folder stays on disk.
    /// </summary>
    public class ViewerTests
    {
        // 004's main installation (server_path): rentarix.sqlite with the schema 004_misaLin/rentarix.sql and

        // 001's working folder: config.ini pointing at the main installation, tmp/; the form as Program starts it.
        static Form1 Start(WorkDir w, string serverPath)
        {
            // Lines end in \n and server_path is filled in; with an empty server_path the form
            // asks for a folder instead, as StartAsksForMainInstallationWhenNotSet shows.
            File.WriteAllText(w.File("config.ini"), "vorschau=true\nmarkieren=true\nemails=\nxrechnungen=\npdf_öffnen=false\nserver_path=" + serverPath + "\n");
            // tmp/ must exist; the extern-open test reads its copy from here and the junk test
            // expects it emptied.
            Directory.CreateDirectory(w.File("tmp"));
            // configPath is set once per process from the working folder: each test is a new start.
            Form1.configPath = Environment.CurrentDirectory + "\\config.ini";
            // The font resolver is installed before the form is built, ahead of any PDF the
            // invoice handlers draw.
            WindowsFonts.LiberationFontResolver.Install();
            Form1 form = null;
            // With no answers given, any box would be answered OK rather than block; Assert.Empty
            // then fails the test if starting showed any box or dialog at all.
            Assert.Empty(Dialogs.Answer(() => { form = new Form1(); form.Show(); }));
            return form;
        }

        /// <summary>
        /// listmessage is the form's private ListView; its items are copied to an array so callers
        /// can filter them more than once.
        /// </summary>
        static ListViewItem[] Items(Form1 form) => Priv.Get<ListView>(form, "listmessage").Items.Cast<ListViewItem>().ToArray();

        /// <summary>
        /// SubItems[1] holds the mail id, and Mail numbers rows in insertion order (first call 1,
        /// second 2); Single throws if no row or several match.
        /// </summary>
        static ListViewItem Item(Form1 form, string id) => Items(form).Single(i => i.SubItems[1].Text == id);

        /// <summary>
        /// Ids come in display order, newest first, so ticking both rows of a two-mail list gives
        /// {"2", "1"}.
        /// </summary>
        static string[] Checked(Form1 form) => Items(form).Where(i => i.Checked).Select(i => i.SubItems[1].Text).ToArray();

        /// <summary>
        /// Calls a handler with a null sender and empty args; handlers that need the sender or a
        /// mouse position are called through Priv.Call directly.
        /// </summary>
        static void Click(Form1 form, string handler) => Priv.Call(form, handler, null, EventArgs.Empty);

        // The text a PDF draws, each string followed by a space.
        static string PdfText(string pdf)
        {
            var text = new StringBuilder();
            // Walks the content tree recursively: strings are appended, operators descend into
            // their operands, sequences into each element; numbers and names are skipped.
            void Collect(CObject o)
            {
                if (o is CString s) text.Append(s.Value).Append(' ');
                else if (o is COperator op) Collect(op.Operands);
                else if (o is CSequence seq) foreach (var c in seq) Collect(c);
            }
            // Pages are read in order, so text of page one comes before page two.
            foreach (var page in PdfReader.Open(pdf, PdfDocumentOpenMode.Import).Pages) Collect(ContentReader.ReadContent(page));
            return text.ToString();
        }

        [Fact]
        public void StartListsMailsWithUnreadBold()
        {
            using var w = new WorkDir();
            string srv = w.File("srv");
            Mail(srv, "Angebot", 1);
            Mail(srv, "Rechnung 4711", 0);
            using var form = Start(w, srv);

            // Each expected row joins every subitem after the first: id, subject, sender,
            // recipient, date and mail date, as Mail inserts them; the newest row, id 2, is first.
            Assert.Equal(new[] { "2|Rechnung 4711|lieferant@example.org|kunde@example.org|01.02.2025 10:00:00|Sat, 01 Feb 2025 09:59:00 +0100", "1|Angebot|lieferant@example.org|kunde@example.org|01.02.2025 10:00:00|Sat, 01 Feb 2025 09:59:00 +0100" },
                Items(form).Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text))));
            // Bold follows gelesen: Rechnung 4711 was stored with 0 and is bold, Angebot with 1 is
            // not.
            Assert.Equal(new[] { true, false }, Items(form).Select(i => i.Font.Bold));
            Assert.Contains("server_path=" + srv, File.ReadAllLines(w.File("config.ini")));
        }

        [Fact]
        public void StartAsksForMainInstallationWhenNotSet()
        {
            using var w = new WorkDir();
            string srv = w.File("srv");
            Mail(srv, "Angebot", 1);
            // Written by hand because Start always fills in server_path.
            File.WriteAllText(w.File("config.ini"), "vorschau=true\nserver_path=\n");
            Directory.CreateDirectory(w.File("tmp"));
            Form1.configPath = Environment.CurrentDirectory + "\\config.ini";
            // Pick is set before construction, so the folder dialog shown while the form is built
            // picks srv.
            Dialogs.Pick = new[] { srv };
            Form1 form = null;
            try
            {
                var seen = Dialogs.Answer(() => form = new Form1());
                // Only the last entry is checked, so boxes shown before the folder dialog do not
                // fail the test.
                Assert.Equal("dialog|FolderBrowserDialog", seen.Last());
            }
            finally { Dialogs.Pick = null; }
            using (form)
                Assert.Equal("Angebot", Items(form).Single().SubItems[2].Text);
            Assert.Contains("server_path=" + srv, File.ReadAllLines(w.File("config.ini")));
        }

        [Fact]
        public void ReloadAndMarking()
        {
            using var w = new WorkDir();
            string srv = w.File("srv");
            Mail(srv, "Angebot", 1);
            Mail(srv, "Rechnung 4711", 0);
            using var form = Start(w, srv);

            // Ticking read mails leaves only id 1, the one stored with gelesen 1; clearing, unread
            // and all follow in turn.
            Click(form, "geleseneMailsAuswählenToolStripMenuItem_Click");
            Assert.Equal(new[] { "1" }, Checked(form));
            Click(form, "markierungAufhebenToolStripMenuItem_Click");
            Assert.Empty(Checked(form));
            Click(form, "ungeleseneMailsAuswählenToolStripMenuItem_Click");
            Assert.Equal(new[] { "2" }, Checked(form));
            Click(form, "alleNachrichtenAuswählenToolStripMenuItem_Click");
            Assert.Equal(new[] { "2", "1" }, Checked(form));

            Mail(srv, "Mahnung", 0);
            // The reload picks up Mahnung as id 3 on top and clears every tick.
            Click(form, "button2_Click");
            Assert.Equal(new[] { "3", "2", "1" }, Items(form).Select(i => i.SubItems[1].Text));
            Assert.Empty(Checked(form));

            // A click ticks the mail under the pointer, not the one selected before.
            Item(form, "3").Selected = true;
            // The point lies inside row 1: five pixels in from its left edge, at half its height,
            // e.g. Y 20 and height 16 give y 28.
            var b = Item(form, "1").Bounds;
            Priv.Call(form, "Listmessage_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, b.X + 5, b.Y + b.Height / 2, 0));
            Assert.Equal(new[] { "1" }, Checked(form));
        }

        [Fact]
        public void PreviewShowsBodyAndAttachmentsAndTogglesAreSaved()
        {
            using var w = new WorkDir();
            string srv = w.File("srv");
            Mail(srv, "Rechnung 4711", 0, "rechnung.xml");
            using var form = Start(w, srv);
            var list = Priv.Get<ListView>(form, "listmessage");
            Item(form, "1").Selected = true;

            // Row 1 was selected beforehand and the click is at 0,0 with the list as sender; no
            // box may appear.
            Assert.Empty(Dialogs.Answer(() => Priv.Call(form, "listmessage_MouseClick", list, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0))));
            // The body is written to tempEmail.html in the system temp folder, not the working
            // folder.
            Assert.Contains("Guten Tag, Rechnung 4711", File.ReadAllText(Path.Combine(Path.GetTempPath(), "tempEmail.html")));
            // The attachment list shows names from anhang.html, trimmed of surrounding spaces.
            Assert.Equal("rechnung.xml", Priv.Get<ListBox>(form, "listBox1").Items.Cast<string>().Single().Trim());
            Assert.False(Priv.Get<SplitContainer>(form, "splitContainer1").Panel2Collapsed);

            Click(form, "button3_Click");
            Assert.True(Priv.Get<SplitContainer>(form, "splitContainer1").Panel2Collapsed);

            // Each toggle is set to false before its handler runs, as a click would leave it;
            // config.ini then holds both as false.
            Priv.Get<ToolStripMenuItem>(form, "vorschau").Checked = false;
            Click(form, "vorschau_Click");
            Priv.Get<ToolStripMenuItem>(form, "beiAuswahlAuchMarkierenToolStripMenuItem").Checked = false;
            Click(form, "beiAuswahlAuchMarkierenToolStripMenuItem_Click");
            var ini = File.ReadAllLines(w.File("config.ini"));
            Assert.Contains("vorschau=false", ini);
            Assert.Contains("markieren=false", ini);
        }

        [Fact]
        public void ExternOeffnenWritesCopyWithLinksToMainInstallation()
        {
            using var w = new WorkDir();
            string srv = w.File("srv");
            Mail(srv, "Rechnung 4711", 0, "rechnung.xml");
            using var form = Start(w, srv);
            Item(form, "1").Checked = true;

            // The hand-off to the desktop's mail program is the last step (not available under Mono).
            Dialogs.Answer(() => Click(form, "externÖffnenToolStripMenuItem_Click"));
            // The copy lands in the working folder's tmp, named after the subject.
            var copy = MimeMessage.Load(w.File("tmp/Rechnung 4711.eml"));
            var liste = copy.BodyParts.OfType<MimePart>().Single(p => p.FileName == "anhang.html");
            using var text = new MemoryStream();
            liste.Content.DecodeTo(text);
            // Mail wrote backslash paths; the copy must link with file URIs to the same attachment
            // under srv, as Uri.AbsoluteUri spells them.
            Assert.Contains("href=\"" + new Uri(Path.Combine(srv, "messages", "anhang", "rechnung.xml")).AbsoluteUri + "\"", Encoding.UTF8.GetString(text.ToArray()));
        }

        [Fact]
        public void LoeschenRemovesFileAndRow()
        {
            using var w = new WorkDir();
            string srv = w.File("srv");
            Mail(srv, "Angebot", 1);
            Mail(srv, "Rechnung 4711", 0);
            using var form = Start(w, srv);
            Item(form, "2").Checked = true;

            // Answers go in order: the first Yes deletes the file, the second the database row.
            var seen = Dialogs.Answer(() => Click(form, "button1_Click"), DialogResult.Yes, DialogResult.Yes);
            Assert.Equal(new[] { "rentaRix|Sollen die Nachrichten lokal gelöscht werden?", "rentaRix|Soll der dazugehörige Datenbankeintrag auch gelöscht werden? (Empfohlen)" }, seen);
            Assert.False(File.Exists(Path.Combine(srv, "emls", "Rechnung 4711.eml")));
            Assert.True(File.Exists(Path.Combine(srv, "emls", "Angebot.eml")));
            Assert.Equal(new[] { "1" }, Items(form).Select(i => i.SubItems[1].Text));
            using var con = new SQLiteConnection("Data Source=" + Path.Combine(srv, "rentarix.sqlite"));
            con.Open();
            // SQLite returns count(*) as Int64, hence 1L.
            Assert.Equal(1L, new SQLiteCommand("SELECT count(*) FROM eml", con).ExecuteScalar());
        }

        [Fact]
        public void KonfigurationSwitchesToAnotherMainInstallation()
        {
            using var w = new WorkDir();
            string srv = w.File("srv"), neu = w.File("neu");
            Mail(srv, "Angebot", 1);
            Mail(neu, "Rechnung 4711", 0);
            using var form = Start(w, srv);

            Dialogs.Pick = new[] { neu };
            // The folder dialog picks neu; any box after it is answered OK.
            try { Dialogs.Answer(() => Click(form, "konfigurationToolStripMenuItem_Click"), DialogResult.OK); }
            finally { Dialogs.Pick = null; }
            Assert.Equal("Rechnung 4711", Items(form).Single().SubItems[2].Text);
            Assert.Contains("server_path=" + neu, File.ReadAllLines(w.File("config.ini")));
            // The mail files are those of the new installation too.
            Item(form, "1").Checked = true;
            // Deleting now removes the file under neu, not srv.
            Dialogs.Answer(() => Click(form, "button1_Click"), DialogResult.Yes, DialogResult.Yes);
            Assert.False(File.Exists(Path.Combine(neu, "emls", "Rechnung 4711.eml")));
        }

        [Fact]
        public void JunkDateienLoeschenEmptiesTmpAndInvoicePdfs()
        {
            using var w = new WorkDir();
            string srv = w.File("srv");
            Mail(srv, "Angebot", 1);
            using var form = Start(w, srv);
            // Junk files are made after Start; empty files are enough.
            File.WriteAllText(w.File("tmp/Angebot.eml"), "");
            Directory.CreateDirectory(Path.Combine(srv, "Incoming"));
            File.WriteAllText(Path.Combine(srv, "Incoming", "2025020110000000.pdf"), "");

            // Exactly one box, captioned Junk löschen, is answered OK.
            var seen = Dialogs.Answer(() => Click(form, "cacheLeerenToolStripMenuItem_Click_1"), DialogResult.OK);
            Assert.Equal("Junk löschen", seen.Single().Split('|')[0]);
            Assert.Empty(Directory.GetFiles(w.File("tmp")));
            Assert.Empty(Directory.GetFiles(Path.Combine(srv, "Incoming")));
        }

        [Fact]
        public void AscDrawnAsInvoicePdf()
        {
            using var w = new WorkDir();
            string srv = w.File("srv");
            Mail(srv, "Angebot", 1);
            using var form = Start(w, srv);
            string asc = w.File("rechnung.asc");
            // With an invoice recipient of five fields (031) and a 0 % tax line.
            File.WriteAllLines(asc, new[] { "00E", "00P", "043;Muster GmbH;Hauptstraße 1;;12345;Musterstadt;DE", "028;Kunde AG;Weg 2;;54321;Kundenstadt;DE", "031;Empfang KG;Weg 3;;54321", "15619", "1570.00", "1580.00" });

            Dialogs.Pick = new[] { asc };
            // Only the open-file dialog may appear, no message box.
            try { Assert.Equal(new[] { "dialog|OpenFileDialog" }, Dialogs.Answer(() => Click(form, "eRechnungManuellKonvertierenButton_Click"))); }
            finally { Dialogs.Pick = null; }
            // Single fails unless exactly one PDF was written to srv/Incoming.
            string text = PdfText(Directory.GetFiles(Path.Combine(srv, "Incoming"), "*.pdf").Single());
            Assert.Contains("Rechnungssteller:", text);
            Assert.Contains("Muster GmbH", text);
            Assert.Contains("Kunde AG", text);
            Assert.Contains("Empfang KG", text);
            Assert.Contains("0,00", text);
        }

        /// <summary>
        /// A minimal UBL invoice RE-4711 from Muster GmbH to Kunde AG with one line; two tests
        /// write it to disk.
        /// </summary>
        const string XRechnung = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<ubl:Invoice xmlns:ubl=""urn:oasis:names:specification:ubl:schema:xsd:Invoice-2"" xmlns:cac=""urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2"" xmlns:cbc=""urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"">
<cbc:CustomizationID>urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0</cbc:CustomizationID>
<cbc:ID>RE-4711</cbc:ID>
<cbc:IssueDate>2025-02-01</cbc:IssueDate>
<cbc:InvoiceTypeCode>380</cbc:InvoiceTypeCode>
<cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>
<cac:AccountingSupplierParty><cac:Party><cac:PartyName><cbc:Name>Muster GmbH</cbc:Name></cac:PartyName><cac:PostalAddress><cbc:StreetName>Hauptstraße 1</cbc:StreetName><cbc:CityName>Musterstadt</cbc:CityName><cbc:PostalZone>12345</cbc:PostalZone><cac:Country><cbc:IdentificationCode>DE</cbc:IdentificationCode></cac:Country></cac:PostalAddress></cac:Party></cac:AccountingSupplierParty>
<cac:AccountingCustomerParty><cac:Party><cac:PartyName><cbc:Name>Kunde AG</cbc:Name></cac:PartyName><cac:PostalAddress><cbc:StreetName>Weg 2</cbc:StreetName><cbc:CityName>Kundenstadt</cbc:CityName><cbc:PostalZone>54321</cbc:PostalZone><cac:Country><cbc:IdentificationCode>DE</cbc:IdentificationCode></cac:Country></cac:PostalAddress></cac:Party></cac:AccountingCustomerParty>
<cac:InvoiceLine><cbc:ID>1</cbc:ID><cbc:InvoicedQuantity unitCode=""C62"">1</cbc:InvoicedQuantity><cbc:LineExtensionAmount currencyID=""EUR"">100.00</cbc:LineExtensionAmount><cac:Item><cbc:Name>Beratung</cbc:Name></cac:Item><cac:Price><cbc:PriceAmount currencyID=""EUR"">100.00</cbc:PriceAmount></cac:Price></cac:InvoiceLine>
</ubl:Invoice>";

        [Fact]
        public void XRechnungAttachmentConvertedByLanrera()
        {
            using var w = new WorkDir();
            string srv = w.File("srv");
            Mail(srv, "Rechnung 4711", 0, "rechnung.xml");
            File.WriteAllText(Path.Combine(srv, "messages", "anhang", "rechnung.xml"), XRechnung);
            // Copies lanrera.exe and its libraries into srv; the attachment was written first at
            // the path anhang.html lists.
            Lanrera(srv);
            using var form = Start(w, srv);
            Item(form, "1").Checked = true;

            // Converts the ticked mail's XML attachment without any box.
            Assert.Empty(Dialogs.Answer(() => Click(form, "button4_Click")));
            string text = PdfText(Directory.GetFiles(Path.Combine(srv, "Incoming"), "*.pdf").Single());
            Assert.Contains("Rechnung (RE-4711)", text);
            Assert.Contains("Muster GmbH", text);
            Assert.Contains("Kunde AG", text);

            // A PDF without invoice data, after that invoice: a message, nothing drawn.
            PdfA3Tests.Pdf(w.File("brief.pdf"));
            Dialogs.Pick = new[] { w.File("brief.pdf") };
            // The second box has an empty caption.
            try { Assert.Equal(new[] { "dialog|OpenFileDialog", "|PDF-Datei nicht als ZUGFeRD-Datei erkannt" }, Dialogs.Answer(() => Click(form, "eRechnungManuellKonvertierenButton_Click"))); }
            finally { Dialogs.Pick = null; }
            // Still one PDF: the rejected file added none.
            Assert.Single(Directory.GetFiles(Path.Combine(srv, "Incoming"), "*.pdf"));
        }

        [Fact]
        public void XmlChosenTwiceConvertedByLanreraInWorkingFolder()
        {
            using var w = new WorkDir();
            string srv = w.File("srv");
            Mail(srv, "Angebot", 1);
            // This time lanrera goes into the working folder, not srv.
            Lanrera(w.Path);
            File.WriteAllText(w.File("rechnung.xml"), XRechnung);
            using var form = Start(w, srv);

            Dialogs.Pick = new[] { w.File("rechnung.xml") };
            try
            {
                // Picking the same file twice must each time show only the file dialog.
                for (int i = 0; i < 2; i++)
                    Assert.Equal(new[] { "dialog|OpenFileDialog" }, Dialogs.Answer(() => Click(form, "eRechnungManuellKonvertierenButton_Click")));
            }
            finally { Dialogs.Pick = null; }
            var pdfs = Directory.GetFiles(Path.Combine(srv, "Incoming"), "*.pdf");
            Assert.Equal(2, pdfs.Length);
            Assert.Contains("Rechnung (RE-4711)", PdfText(pdfs[1]));
            // The second pick is filed in incoming/ablage with 1 before its extension, so the
            // first copy is kept.
            Assert.Equal(new[] { "rechnung.xml", "rechnung1.xml" }, Directory.GetFiles(w.File("incoming/ablage")).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
