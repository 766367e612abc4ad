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

namespace Tests
{
    public class MailClientTests
    {
        // 004's working folder as the README lays it: the shipped config.ini, rentarix.sqlite and zb.sqlite made from
        // the shipped schemas, and the folders the jobs use.
        static void Install(WorkDir w)
        {
            File.Copy(Path.Combine(AppContext.BaseDirectory, "misaLin.config.ini"), w.File("config.ini"));
            Sql(w.File("rentarix.sqlite"), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "rentarix.sql")));
            Sql(w.File("zb.sqlite"), File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "zb.sql")));
            foreach (string d in new[] { "emls", "Incoming", "Quarantaene", "messages/anhang", "log" })
                Directory.CreateDirectory(w.File(d));
            // These paths are set once per process from the working folder: each test is a new start.
            Form1.configPath = Environment.CurrentDirectory + "\\config.ini";
            Form1.emails = Environment.CurrentDirectory + "\\emls";
            Form1.xrechnungen = Environment.CurrentDirectory + "\\Incoming";
            WindowsFonts.LiberationFontResolver.Install();
        }

        static object Sql(string db, string sql, params object[] werte)
        {
            using var con = new SQLiteConnection("Data Source=" + db);
            con.Open();
            var cmd = new SQLiteCommand(sql, con);
            for (int i = 0; i < werte.Length; i++) cmd.Parameters.AddWithValue("@" + i, werte[i]);
            return cmd.ExecuteScalar();
        }

        // A mail as email.Mailsave stores it: emls/<betreff>.eml (HTML body, base64 part anhang.html listing the
        // files in messages/anhang) and its eml row.
        static void Mail(WorkDir w, string betreff, int gelesen, params string[] anhaenge)
        {
            Sql(w.File("rentarix.sqlite"), "INSERT INTO eml (betreff, von, an, datum, maildate, gelesen) VALUES (@0, 'lieferant@example.org', 'user1@localhost', '01.02.2025 10:00:00', '01.02.2025 09:59:00', @1)", betreff, gelesen);
            string cwd = Environment.CurrentDirectory;
            string liste = string.Concat(anhaenge.Select(a => a + " - <a href=\"" + cwd + "\\messages\\anhang\\" + a + "\">" + cwd + "\\messages\\anhang\\" + a + "</a><br>"));
            File.WriteAllText(w.File("emls/" + betreff + ".eml"), string.Join("\r\n",
                "Return-Path: lieferant@example.org", "Content-Type: multipart/mixed; boundary=\"__=_Part_Boundary_12345\"",
                "MIME-Version: 1.0", "From: lieferant@example.org", "Subject: " + betreff, "To: user1@localhost", "CC: ",
                "Date: Sat, 01 Feb 2025 10:00:00 +01:00", "", "This is a multi-part message in MIME format.", "",
                "--__=_Part_Boundary_12345", "Content-Type: text/html; charset=\"utf-8\"", "Content-Transfer-Encoding: quoted-printable", "",
                "<html><body>Guten Tag, " + betreff + "</body></html>", "", "",
                "--__=_Part_Boundary_12345", "Content-Transfer-Encoding: base64",
                "Content-Type: application/octet-stream; name=\"anhang.html\"", "Content-Disposition: inline; filename=\"anhang.html\"", "",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(liste)), "", "--__=_Part_Boundary_12345--", ""), Encoding.UTF8);
        }

        // lanrera.exe (002) in the working folder, with the libraries it loads beside it.
        static void Lanrera(WorkDir w)
        {
            foreach (string f in Directory.GetFiles(AppContext.BaseDirectory))
                if (f.EndsWith(".dll") || f.EndsWith(".so") || f.EndsWith(".dll.config") || Path.GetFileName(f).StartsWith("lanrera.exe"))
                    File.Copy(f, w.File(Path.GetFileName(f)));
        }

        // The text a PDF draws.
        static string PdfText(string pdf)
        {
            var text = new StringBuilder();
            void Collect(PdfSharp.Pdf.Content.Objects.CObject o)
            {
                if (o is PdfSharp.Pdf.Content.Objects.CString s) text.Append(s.Value).Append(' ');
                else if (o is PdfSharp.Pdf.Content.Objects.COperator op) Collect(op.Operands);
                else if (o is PdfSharp.Pdf.Content.Objects.CSequence seq) foreach (var c in seq) Collect(c);
            }
            foreach (var page in PdfSharp.Pdf.IO.PdfReader.Open(pdf, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).Pages)
                Collect(PdfSharp.Pdf.Content.ContentReader.ReadContent(page));
            return text.ToString();
        }

        static Form1 Start()
        {
            Form1 form = null;
            Assert.Empty(Dialogs.Answer(() => form = new Form1()));
            // The list's selection needs its window; the form is not shown, so its Load timer does not run on
            // into the later tests.
            _ = Priv.Get<ListView>(form, "listmessage").Handle;
            return form;
        }

        static ListViewItem[] Items(Form1 form) => Priv.Get<ListView>(form, "listmessage").Items.Cast<ListViewItem>().ToArray();

        static string[] Checked(Form1 form) => Items(form).Where(i => i.Checked).Select(i => i.SubItems[1].Text).ToArray();

        static void Click(object form, string handler) => Priv.Call(form, handler, null, EventArgs.Empty);

        static string Ini(WorkDir w, string key) => File.ReadAllLines(w.File("config.ini")).Single(l => l.StartsWith(key + "=")).Substring(key.Length + 1);

        // Pumps the message loop for a while, so that handlers posted to it (IMAP clients, timers) run.
        static void Pump(int ms)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end;) { Application.DoEvents(); Thread.Sleep(20); }
        }

        [Fact]
        public void StartListsMailsAndOpensWithoutReachableServer()
        {
            using var w = new WorkDir();
            Install(w);
            var frei = new TcpListener(IPAddress.Loopback, 0);
            frei.Start();
            int port = ((IPEndPoint)frei.LocalEndpoint).Port;
            frei.Stop();
            Sql(w.File("zb.sqlite"), "INSERT INTO email (id, email, imap, port, user, passw) VALUES (1, 'user1@localhost', '127.0.0.1', @0, 'user1@localhost', 'pass1')", port);
            Mail(w, "Angebot", 1);
            Mail(w, "Rechnung 4711", 0);

            Form1 form = null;
            var seen = Dialogs.Answer(() => { form = new Form1(); Pump(3000); });
            using (form)
            {
                Assert.Contains(seen, s => s.Contains("Verbindung zum eigenen E-Mail-Postfach wurde verweigert"));
                Assert.Equal(new[] { "2|Rechnung 4711|lieferant@example.org", "1|Angebot|lieferant@example.org" },
                    Items(form).Select(i => i.SubItems[1].Text + "|" + i.SubItems[2].Text + "|" + i.SubItems[3].Text));
                Assert.Equal(new[] { true, false }, Items(form).Select(i => i.Font.Bold));
                Assert.Equal(Environment.CurrentDirectory + "\\emls", Ini(w, "emails"));
                Assert.Equal("zb.sqlite", Form1.sqlite_pfad);
            }
        }

        [Fact]
        public void MarkMenusCheckAllReadUnreadAndReloadClears()
        {
            using var w = new WorkDir();
            Install(w);
            Mail(w, "Angebot", 1);
            Mail(w, "Rechnung 4711", 0);
            using var form = Start();

            Click(form, "alleNachrichtenAuswählenToolStripMenuItem_Click");
            Assert.Equal(new[] { "2", "1" }, Checked(form));
            Click(form, "markierungAufhebenToolStripMenuItem_Click");
            Assert.Empty(Checked(form));
            Click(form, "geleseneMailsAuswählenToolStripMenuItem_Click");
            Assert.Equal(new[] { "1" }, Checked(form));
            Click(form, "button2_Click");
            Click(form, "ungeleseneMailsAuswählenToolStripMenuItem_Click");
            Assert.Equal(new[] { "2" }, Checked(form));
        }

        [Fact]
        public void PreviewShowsBodyAndAttachmentsUntilEnded()
        {
            using var w = new WorkDir();
            Install(w);
            Mail(w, "Rechnung 4711", 0, "rechnung.pdf");
            using var form = Start();
            Items(form)[0].Selected = true;

            Assert.Empty(Dialogs.Answer(() => Priv.Call(form, "listmessage_MouseClick", null, new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0))));
            Assert.Contains("Guten Tag, Rechnung 4711", File.ReadAllText(Path.Combine(Path.GetTempPath(), "tempEmail.html")));
            Assert.False(Priv.Get<SplitContainer>(form, "splitContainer1").Panel2Collapsed);
            var anhaenge = Priv.Get<ListBox>(form, "listBox1");
            Assert.Equal("rechnung.pdf", anhaenge.Items.Cast<string>().Single().Trim());
            Assert.Equal(new[] { "1" }, Checked(form));
            // Opening the attachment is the desktop's hand-off, which Mono cannot make.
            anhaenge.SelectedIndex = 0;
            var seen = Dialogs.Answer(() => Priv.Call(form, "listBox1_MouseDoubleClick", null, null));
            Assert.Contains("messages\\anhang", seen.Single());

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
                Assert.False(Priv.Get<ToolStripMenuItem>(form, "konvertiertePDFsÖffnenToolStripMenuItem").Checked);
                Priv.Get<ToolStripMenuItem>(form, "konvertiertePDFsÖffnenToolStripMenuItem").PerformClick();
                Assert.Equal(new[] { "false", "false", "true" }, new[] { Ini(w, "vorschau"), Ini(w, "markieren"), Ini(w, "pdf_öffnen") });
                Assert.False(Form1.markieren);
                Assert.True(Form1.pdf_öffnen);

                Directory.CreateDirectory(w.File("andere"));
                Dialogs.Pick = new[] { w.File("andere") };
                try
                {
                    Assert.Equal(new[] { "dialog|FolderBrowserDialog" }, Dialogs.Answer(() => Click(form, "speicherortEMailsToolStripMenuItem_Click")));
                    Assert.Equal(new[] { "dialog|FolderBrowserDialog" }, Dialogs.Answer(() => Click(form, "speicherortXRechnungenToolStripMenuItem_Click")));
                }
                finally { Dialogs.Pick = null; }
                Assert.Equal(w.File("andere"), Ini(w, "emails"));
                Assert.Equal(w.File("andere"), Ini(w, "xrechnungen"));
                Assert.Equal(w.File("andere"), Form1.xrechnungen);
            }
            // The next start reads the toggles back.
            using (var form = Start())
            {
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
            Mail(w, "Angebot", 1);
            Mail(w, "Rechnung 4711", 0);
            using var form = Start();
            Assert.Equal(new[] { "|Keine Nachrichten ausgewählt" }, Dialogs.Answer(() => Click(form, "button5_Click")));

            // The .eml goes to the desktop's mail viewer, which Mono cannot hand it to; all up to it runs.
            Items(form)[1].Selected = true;
            var doppelklick = Dialogs.Answer(() => Priv.Call(form, "listmessage_MouseDoubleClick", null, EventArgs.Empty));
            Assert.Equal(new[] { "|EMail konnte nicht gefunden werden " }, doppelklick);
            Assert.Equal(1, Form1.merk);

            Items(form)[0].Checked = true;
            Assert.Equal(doppelklick, Dialogs.Answer(() => Click(form, "button5_Click")));
            Assert.Equal(2, Form1.merk);
            Form1.merk = 0;
            Assert.Equal(doppelklick, Dialogs.Answer(() => Click(form, "externÖffnenToolStripMenuItem_Click")));
            Assert.Equal(2, Form1.merk);
        }

        [Fact]
        public void DeleteRemovesCheckedMailFileAndRow()
        {
            using var w = new WorkDir();
            Install(w);
            Mail(w, "Angebot", 1);
            Mail(w, "Rechnung 4711", 0);
            File.SetAttributes(w.File("emls/Rechnung 4711.eml"), FileAttributes.ReadOnly);
            using var form = Start();
            Items(form)[0].Checked = true;

            var seen = Dialogs.Answer(() => Click(form, "button1_Click"), DialogResult.Yes, DialogResult.Yes);
            Assert.Equal(new[] { "rentaRix|Sollen die Nachrichten lokal gelöscht werden?", "rentaRix|Soll der dazugehörige Datenbankeintrag auch gelöscht werden? (Empfohlen)" }, seen);
            Assert.False(File.Exists(w.File("emls/Rechnung 4711.eml")));
            Assert.True(File.Exists(w.File("emls/Angebot.eml")));
            Assert.Equal(new[] { "1" }, Items(form).Select(i => i.SubItems[1].Text));
            Assert.Equal(1L, Sql(w.File("rentarix.sqlite"), "SELECT count(*) FROM eml"));
        }

        [Fact]
        public void AttachmentDownloadTurnsXRechnungIntoPdf()
        {
            using var w = new WorkDir();
            Install(w);
            Lanrera(w);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "misaLin-xrechnung.xml"), w.File("messages/anhang/rechnung.xml"));
            Mail(w, "Rechnung RE-2024-001", 0, "rechnung.xml");
            using var form = Start();
            Assert.Equal(new[] { "|Keine Nachrichten ausgewählt" }, Dialogs.Answer(() => Click(form, "button4_Click")));
            Items(form)[0].Checked = true;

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
            Lanrera(w);
            using var form = Start();
            File.Copy(Path.Combine(AppContext.BaseDirectory, "misaLin-xrechnung.xml"), w.File("rechnung.xml"));
            Dialogs.Pick = new[] { w.File("rechnung.xml") };
            try { Assert.Equal(new[] { "dialog|OpenFileDialog" }, Dialogs.Answer(() => Click(form, "eRechnungManuellKonvertierenButton_Click"))); }
            finally { Dialogs.Pick = null; }
            Assert.Contains("Lieferant AG", PdfText(Directory.GetFiles(w.File("Incoming"), "*.pdf").Single()));
            Assert.True(File.Exists(w.File("Incoming/ablage/rechnung.xml")));
            Assert.True(File.Exists(w.File("Incoming/rechnung.asc")));

            // The ASCII records lanrera wrote are drawn directly.
            foreach (string pdf in Directory.GetFiles(w.File("Incoming"), "*.pdf")) File.Delete(pdf);
            Dialogs.Pick = new[] { w.File("Incoming/rechnung.asc") };
            try { Assert.Equal(new[] { "dialog|OpenFileDialog" }, Dialogs.Answer(() => Click(form, "eRechnungManuellKonvertierenButton_Click"))); }
            finally { Dialogs.Pick = null; }
            Assert.Contains("Kunde GmbH", PdfText(Directory.GetFiles(w.File("Incoming"), "*.pdf").Single()));
        }

        [Fact]
        public void JunkAboutAndQuitMenus()
        {
            using var w = new WorkDir();
            Install(w);
            File.WriteAllText(w.File("Incoming/20250201100000.pdf"), "x");
            using var form = Start();

            Assert.Single(Dialogs.Answer(() => Click(form, "cacheLeerenToolStripMenuItem_Click_1"), DialogResult.Cancel));
            Assert.True(File.Exists(w.File("Incoming/20250201100000.pdf")));
            Assert.Single(Dialogs.Answer(() => Click(form, "cacheLeerenToolStripMenuItem_Click_1"), DialogResult.OK));
            Assert.Empty(Directory.GetFiles(w.File("Incoming")));

            Assert.Contains("Version 01.1.025", Dialogs.Answer(() => Click(form, "überUnsToolStripMenuItem_Click")).Single());
            Assert.Equal(new[] { "rentaRix|Soll die Anwendung wirklich beendet werden?" }, Dialogs.Answer(() => Click(form, "beenden_Click"), DialogResult.No));
        }
    }
}
