/*
 * Drives the alviRen Versand form through its private controls and handlers. Install gives each
 * test a working folder with an outgoing folder and its Anhang subfolder, a zb.sqlite database
 * holding two recipients, and a config.ini that names the outgoing folder.
 * MailDispatch.setDateipfad supplies the file list and is always called before a form is built.
 * Dialogs.Answer records every message box and dialog the action shows and answers them with the
 * DialogResults given, in order. The tests then check the form's controls, the .asc order written
 * to outgoing and the files copied into Anhang.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using alviRen;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test creates and disposes its own WorkDir, so no files are shared; the static state of
    /// MailDispatch and Dialogs is shared, and each test sets it before building a form.
    /// </summary>
    public class AlviRenTests
    {
        // An installation as 004 lays it out: <w>/outgoing with Anhang/, <w>/zb.sqlite beside it, 003's config.ini.
        static string Install(WorkDir w)
        {
            // The outgoing folder lies inside the working folder; sending copies attachments into
            // its Anhang subfolder, as the send test checks.
            string outgoing = w.File("outgoing");
            Directory.CreateDirectory(Path.Combine(outgoing, "Anhang"));
            using (var con = new SQLiteConnection("Data Source=" + w.File("zb.sqlite")))
            {
                con.Open();
                // zb.sql, which sits beside the test assembly, runs as a single command and
                // creates the schema, including the empfaenger table the next statement fills.
                new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "zb.sql")), con).ExecuteNonQuery();
                // The customer row carries a subject and a text template. The second row has both
                // empty, so selecting it gives the form nothing to fill in.
                new SQLiteCommand("INSERT INTO empfaenger (mail, betreff, inhalt) VALUES ('kunde@example.org', 'Ihre Unterlagen', 'Guten Tag'), ('b@example.org', '', '')", con).ExecuteNonQuery();
            }
            // config.ini holds only the outgoing key. A folder that does not exist makes the form
            // ask for one at start.
            File.WriteAllText(w.File("config.ini"), "outgoing=" + outgoing + Environment.NewLine);
            return outgoing;
        }

        [Fact]
        public void StartListsArgumentsAndRecipients()
        {
            using var w = new WorkDir();
            Install(w);
            File.WriteAllText(w.File("a.txt"), "a");
            // The form reads the path list when it is constructed, so the list has to be set
            // before new Versand.
            MailDispatch.setDateipfad(new[] { w.File("a.txt") });
            using var form = new Versand();
            var anhang = Priv.Get<ComboBox>(form, "anhang_tb");
            // The combo box starts with a count line for the files, followed by each path exactly
            // as it was given.
            Assert.Equal(new[] { "1 Datei[en] ausgewählt", w.File("a.txt") }, anhang.Items.Cast<string>());
            // The recipients are listed by address, not in the order Install inserted them.
            Assert.Equal(new[] { "b@example.org", "kunde@example.org" }, Priv.Get<ComboBox>(form, "empfaenger_cb").Items.Cast<string>());
            // The "Senden an" shortcut (Mono has no SendTo folder: it lands in the working folder).
            Assert.Contains("Target=" + System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName, File.ReadAllLines(w.File("rentarix Versand.lnk")));
        }

        [Fact]
        public void SendWritesOrderAndCopiesAttachments()
        {
            using var w = new WorkDir();
            string outgoing = Install(w);
            File.WriteAllText(w.File("a.txt"), "a");
            Directory.CreateDirectory(w.File("ordner"));
            File.WriteAllText(Path.Combine(w.File("ordner"), "b.txt"), "b");
            MailDispatch.setDateipfad(new[] { w.File("a.txt"), w.File("ordner") });
            using var form = new Versand();
            var empfaenger = Priv.Get<ComboBox>(form, "empfaenger_cb");
            // Subject and text are still empty, so selecting the customer takes its template
            // without asking, and no box is shown.
            var seen = Dialogs.Answer(() => empfaenger.SelectedItem = "kunde@example.org");
            Assert.Empty(seen);
            Assert.Equal("Ihre Unterlagen", Priv.Get<TextBox>(form, "betreff_tb").Text);
            // This password becomes the 00Z line of the order.
            Priv.Get<TextBox>(form, "zipPw_tb").Text = "geheim";
            // The success box is the only one recorded, and it takes a Yes/No answer. No is the
            // answer that, as the later incomplete-message test shows, leaves the form empty.
            seen = Dialogs.Answer(() => Priv.Call(form, "senden_btn_Click", null, EventArgs.Empty), DialogResult.No);
            Assert.Equal("Nachricht versendet", seen.Single().Split('|')[0]);

            // Exactly one .asc order file is written directly into outgoing.
            string order = Directory.GetFiles(outgoing, "*.asc").Single();
            // Each line is "00", a letter key and a value: E for the recipient, D for each
            // attachment in the order the paths were passed, H for the subject, L for the HTML
            // body in braces, Z for the zip password.
            var lines = File.ReadAllLines(order);
            Assert.Equal("00Ekunde@example.org", lines[0]);
            // A plain file is copied into Anhang under its own name, and the order refers to the
            // copy's path, not the original.
            Assert.Equal("00D" + Path.Combine(outgoing, "Anhang", "a.txt"), lines[1]);
            Assert.Equal("00D" + Path.Combine(outgoing, "Anhang", "ordner.zip"), lines[2]);
            Assert.Equal("00HIhre Unterlagen", lines[3]);
            Assert.StartsWith("00L{<div", lines[4]);
            Assert.Contains("Guten Tag", lines[4]);
            Assert.EndsWith("}", lines[4]);
            Assert.Equal("00Zgeheim", lines[5]);
            Assert.True(File.Exists(Path.Combine(outgoing, "Anhang", "a.txt")));
            // The folder is zipped with its own name as the root, so b.txt appears as
            // ordner/b.txt. Replace makes the check independent of the separator the zip writer
            // uses.
            using (var zip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(outgoing, "Anhang", "ordner.zip")))
                Assert.Equal("ordner/b.txt", zip.Entries.Single().FullName.Replace('\\', '/'));

            // The same folder sent again: its zip is made anew.
            File.WriteAllText(Path.Combine(w.File("ordner"), "c.txt"), "c");
            // A fresh form sends the same folder again. Typing the recipient into Text, instead of
            // selecting it, sets no template, so the typed subject is used.
            using var wieder = new Versand();
            Priv.Get<ComboBox>(wieder, "empfaenger_cb").Text = "kunde@example.org";
            Priv.Get<TextBox>(wieder, "betreff_tb").Text = "Nachtrag";
            seen = Dialogs.Answer(() => Priv.Call(wieder, "senden_btn_Click", null, EventArgs.Empty), DialogResult.No);
            Assert.Equal("Nachricht versendet", seen.Single().Split('|')[0]);
            // Two entries, b.txt and the newly added c.txt, show that the zip was rebuilt rather
            // than the earlier file reused.
            using (var zip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(outgoing, "Anhang", "ordner.zip")))
                Assert.Equal(2, zip.Entries.Count);
        }
    
        [Fact]
        public void FirstStartAsksForOutgoingAndSavesIt()
        {
            using var w = new WorkDir();
            string outgoing = Install(w);
            // Pointing outgoing at a folder that does not exist forces the first-start question.
            File.WriteAllText(w.File("config.ini"), "outgoing=" + w.File("fehlt") + Environment.NewLine);
            MailDispatch.setDateipfad(new string[0]);
            // Pick is what the next folder or file dialog returns. It is reset to null right
            // afterwards, so later dialogs in the process are cancelled.
            Dialogs.Pick = new[] { outgoing };
            var seen = Dialogs.Answer(() => new Versand().Dispose());
            Dialogs.Pick = null;
            // Expected: one box announcing the question, then the folder dialog, which is recorded
            // with "dialog" as its first field.
            Assert.Equal(new[] { "Geben Sie das Outgoing Verzeichnis an", "dialog" }, seen.Select(x => x.Split('|')[0]));
            // The chosen folder replaces the first line of config.ini.
            Assert.Equal("outgoing=" + outgoing, File.ReadAllLines(w.File("config.ini"))[0]);
            // A second start with the saved, existing folder shows nothing at all.
            Assert.Empty(Dialogs.Answer(() => new Versand().Dispose()));
            Assert.Equal(outgoing, MailDispatch.getOutgoing());
        }

        [Fact]
        public void TemplateAsksBeforeOverwritingText()
        {
            using var w = new WorkDir();
            Install(w);
            MailDispatch.setDateipfad(new string[0]);
            using var form = new Versand();
            var betreff = Priv.Get<TextBox>(form, "betreff_tb");
            var text = Priv.Get<RichTextBox>(form, "eingabeFeld");
            betreff.Text = "alt";
            text.Text = "alter Text";
            // Both subject and text hold typed values, so selecting the customer asks twice. The
            // first answer, No, keeps the subject; the second, Yes, lets the template replace the
            // text.
            var seen = Dialogs.Answer(() => Priv.Get<ComboBox>(form, "empfaenger_cb").SelectedItem = "kunde@example.org", DialogResult.No, DialogResult.Yes);
            Assert.Equal(2, seen.Count);
            Assert.Equal("alt", betreff.Text);
            Assert.Equal("Guten Tag", text.Text);
        }

        [Fact]
        public void AendernReplacesAttachments()
        {
            using var w = new WorkDir();
            Install(w);
            MailDispatch.setDateipfad(new[] { w.File("alt.txt") });
            using var form = new Versand();
            // Cancelled: the list stays.
            Assert.Equal("dialog|OpenFileDialog", Dialogs.Answer(() => Priv.Call(form, "anhangAendern_btn_Click", null, EventArgs.Empty)).Single());
            Assert.Equal(new[] { "1 Datei[en] ausgewählt", w.File("alt.txt") }, Priv.Get<ComboBox>(form, "anhang_tb").Items.Cast<string>());
            Dialogs.Pick = new[] { w.File("x.pdf"), w.File("y.pdf") };
            Dialogs.Answer(() => Priv.Call(form, "anhangAendern_btn_Click", null, EventArgs.Empty));
            Dialogs.Pick = null;
            // The picked files replace the whole list, and the count line follows: two files give
            // "2 Datei[en] ausgewählt".
            Assert.Equal(new[] { "2 Datei[en] ausgewählt", w.File("x.pdf"), w.File("y.pdf") }, Priv.Get<ComboBox>(form, "anhang_tb").Items.Cast<string>());
        }

        [Fact]
        public void ToolbarFormatsSelection()
        {
            using var w = new WorkDir();
            Install(w);
            MailDispatch.setDateipfad(new string[0]);
            using var form = new Versand();
            var text = Priv.Get<RichTextBox>(form, "eingabeFeld");
            text.Text = "Hallo Welt";
            text.Select(0, 5);
            // Clicking Bold twice switches bold on and then off again for the selected "Hallo".
            Priv.Get<ToolStripButton>(form, "toolStripButtonBold").PerformClick();
            Assert.True(text.SelectionFont.Bold);
            Priv.Get<ToolStripButton>(form, "toolStripButtonBold").PerformClick();
            Assert.False(text.SelectionFont.Bold);
            // Header1 sets the selection to 24 point bold.
            Priv.Get<ToolStripButton>(form, "toolStripButtonHeader1").PerformClick();
            Assert.Equal(24f, text.SelectionFont.Size);
            Assert.True(text.SelectionFont.Bold);
            // The smaller-font button takes 2 points off the current size, so 24 becomes 22.
            Priv.Get<ToolStripButton>(form, "fontSmaller_btn").PerformClick();
            Assert.Equal(22f, text.SelectionFont.Size);
        }

        [Fact]
        public void SendRefusesIncompleteMessage()
        {
            using var w = new WorkDir();
            string outgoing = Install(w);
            MailDispatch.setDateipfad(new string[0]);
            using var form = new Versand();
            // With a recipient that lacks '@' and no text, the send is refused and no order
            // appears in outgoing.
            Priv.Get<ComboBox>(form, "empfaenger_cb").Text = "kunde.example.org";
            Priv.Get<TextBox>(form, "betreff_tb").Text = "Betreff";
            var seen = Dialogs.Answer(() => Priv.Call(form, "senden_btn_Click", null, EventArgs.Empty));
            Assert.Equal("Unvollständige Nachricht", seen.Single().Split('|')[0]);
            Assert.Empty(Directory.GetFiles(outgoing, "*.asc"));

            // After a send and "Nein" the form is empty: a subject alone goes to no one.
            Dialogs.Answer(() => Priv.Get<ComboBox>(form, "empfaenger_cb").SelectedItem = "kunde@example.org", DialogResult.Yes);
            // The Yes above let the customer's template replace the typed subject, so this send is
            // complete and writes the first order; No then empties the form.
            Dialogs.Answer(() => Priv.Call(form, "senden_btn_Click", null, EventArgs.Empty), DialogResult.No);
            Priv.Get<TextBox>(form, "betreff_tb").Text = "Betreff";
            // Only a subject is set now, so the send is refused and the order count stays at one.
            seen = Dialogs.Answer(() => Priv.Call(form, "senden_btn_Click", null, EventArgs.Empty));
            Assert.Equal("Unvollständige Nachricht", seen.Single().Split('|')[0]);
            Assert.Single(Directory.GetFiles(outgoing, "*.asc"));

            // A file that no longer exists: its message, then no order and no copies.
            File.WriteAllText(w.File("a.txt"), "a");
            // The missing file comes first. a.txt, which exists, must not be copied either,
            // because the whole send stops.
            MailDispatch.setDateipfad(new[] { w.File("fehlt.txt"), w.File("a.txt") });
            using var zweite = new Versand();
            Priv.Get<ComboBox>(zweite, "empfaenger_cb").Text = "kunde@example.org";
            Priv.Get<TextBox>(zweite, "betreff_tb").Text = "Betreff";
            seen = Dialogs.Answer(() => Priv.Call(zweite, "senden_btn_Click", null, EventArgs.Empty));
            // The missing file is reported as error code 545 before any order or copy is written.
            Assert.Equal("Fehlercode 545", seen.Single().Split('|')[0]);
            Application.DoEvents(); // the quit message Application.Exit posts, which would end the next dialog
            Assert.Single(Directory.GetFiles(outgoing, "*.asc"));
            Assert.Empty(Directory.GetFiles(Path.Combine(outgoing, "Anhang")));
        }

        [Fact]
        public void AbbrechenAsksFirst()
        {
            using var w = new WorkDir();
            Install(w);
            MailDispatch.setDateipfad(new string[0]);
            using var form = new Versand();
            form.Show();
            // Cancel on the exit question keeps the form open. Show is needed so that Visible
            // reflects a form actually on screen.
            Assert.Single(Dialogs.Answer(() => Priv.Call(form, "exit_btn_Click", null, EventArgs.Empty), DialogResult.Cancel));
            Assert.True(form.Visible);
        }
    }
}
