/*
 * Menu and button handlers of the main form, plus helpers that send e-invoice files through the
 * external converter lanrera.exe and then hand its output to ascKonverter. Links in an HTML mail
 * body reach ExtractAndOpenLinks, which opens web links and passes XML and PDF links to
 * ueberpruefeAufXRechnung or ueberpruefeAufZugferd; both end in a converter run and, on success,
 * in ascKonverter. The converter paths share the current working directory and the fixed output
 * file rechnung.asc, which each path deletes before a run and checks for afterwards, so
 * overlapping runs would use one and the same file. Other handlers check list entries by their
 * read state in the SQLite table eml, switch the pdf_öffnen setting, empty the xrechnungen folder
 * and open secondary windows.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Linq;
using System.Net;
using Microsoft.WindowsAPICodePack.Taskbar;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MailKit.Search;
using MailKit;
using MimeKit;
using MailKit.Security;
using System.Security.Cryptography;
using PdfSharp.Pdf.Content.Objects;
using MimeKit.Cryptography;
using MimeKit.Utils;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Tar;
using System.Xml.Schema;
using System.Diagnostics.Eventing.Reader;
using DocumentFormat.OpenXml.Drawing;
using MimeKit.Tnef;
using DocumentFormat.OpenXml.Office2013.Excel;
using HtmlAgilityPack;

namespace misaLin
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Sorts every anchor with an href by its ending, ignoring case: ".xml" goes to the
        /// XRechnung check, ".pdf" goes to the ZUGFeRD check, and anything else is opened only if
        /// IstWebLink accepts it. For example, "mailto:a@b" is dropped because its scheme is
        /// neither http nor https.
        /// </summary>
        private void ExtractAndOpenLinks(string htmlContent)
        {
     
            // Laden des HTML-Inhalts in ein HTML-Dokument
            HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();
            htmlDoc.LoadHtml(htmlContent);

            // Suchen nach allen Anchor-Elementen (Links) im HTML
            var anchorNodes = htmlDoc.DocumentNode.SelectNodes("//a[@href]");

            // SelectNodes returns null rather than an empty collection when no anchor matches, so
            // this check is what keeps a mail without links from throwing.
            if (anchorNodes != null)
            {
                foreach (var node in anchorNodes)
                {
                    // An href with an empty value comes back as string.Empty and falls through
                    // every branch below.
                    string link = node.GetAttributeValue("href", string.Empty);

              

                    // Überprüfen und Öffnen der Links
                    if (!string.IsNullOrEmpty(link) && (!link.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) && !link.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)))
                    {
                        // Öffnen im Standardbrowser
                        if (IstWebLink(link))
                        {
                            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(link) { UseShellExecute = true });
                        }
                    }
                    else if (!string.IsNullOrEmpty(link) && link.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                         ueberpruefeAufXRechnung(link);
                    }
                    else if (!string.IsNullOrEmpty(link) && link.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        ueberpruefeAufZugferd(link);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts only absolute URIs whose scheme is http or https. Relative paths and other
        /// schemes return false.
        /// </summary>
        private static bool IstWebLink(string link)
        {
            return Uri.TryCreate(link, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// The pattern finds a "Content-Type: text/html" header, skips to the first blank line that
        /// ends that header block, and then lazily captures from there through the first closing
        /// &lt;/html&gt;. Singleline lets the dots cross line breaks. When nothing matches, the
        /// literal "a" is returned instead of the HTML.
        /// </summary>
        private string ExtractHtmlBody(string emlContent)
        {
            string htmlPattern = @"Content-Type: text/html;.*?\r?\n\r?\n(.*?<html.*?</html>)";
        Match match = Regex.Match(emlContent, htmlPattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (match.Success)
            {
                return match.Groups[1].Value;
            }
        else  { return "a"; }
        }
            /// <summary>
            /// Decides from the first lines of the target whether it is an XRechnung. If it is, the
            /// method makes a local path and runs lanreraAufruf on it. If not, it opens the file
            /// with its default handler and shows a warning.
            /// </summary>
            private void ueberpruefeAufXRechnung(string dateipfad)
        {
            Boolean istxrechnung = false;

            using (WebClient wc = new WebClient())
            {
                // The file is read through WebClient so that the same code path covers both web
                // links and local paths. Disposing the StreamReader also closes this stream.
                Stream fileStream = wc.OpenRead(dateipfad);
                using (StreamReader sr = new StreamReader(fileStream))
                {
                    // Scans at most 25 lines and stops early at end of file. "xrechnung" is
                    // matched exactly as written, while "crossindustryinvoice" is matched without
                    // regard to case.
                    for (int i = 0; i < 25; i++) // Annahme: Metadaten stehen in den ersten 25 Zeilen der Datei
                    {
                        string line = sr.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
                        if (line.Contains("xrechnung") || line.ToLower().Contains("crossindustryinvoice")) // xrechnung ist eine gültige eRechnung, wenns drin steht ist es garantiert eine
                        {
                            istxrechnung = true;
                            break;
                        }
                    }
                }
            }

            if (istxrechnung)
            {
                string path = "";

                // Web targets are downloaded a second time into temp.xml in the current directory.
                // A bare file name such as "rechnung.xml" becomes CurrentDirectory\rechnung.xml,
                // and any other path is used unchanged.
                if (dateipfad.Contains("http"))
                {
                    path = dateipfad;
                    using (WebClient wc = new WebClient())
                    {
                        wc.DownloadFile(path, "temp.xml");
                        path = Environment.CurrentDirectory + "\\temp.xml";
                    }
                }
                else if (!dateipfad.Contains("\\"))
                {
                    path = Environment.CurrentDirectory + "\\" + dateipfad;
                }
                else path = dateipfad;

                try
                {
                    lanreraAufruf(path);
                }
                catch (System.Exception ex)
                {
                    // Any failure of the converter call is shown together with the path that was
                    // used.
                    MessageBox.Show(path + "\r\n" + ex.ToString());
                }


            }
            else
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dateipfad) { UseShellExecute = true });
                MessageBox.Show("Angegebene eRechnung im xml-Format nicht als eRechnung erkannt.");
            }
        }
        /// <summary>
        /// Deleting any earlier rechnung.asc first means that, if the file exists after the run,
        /// this run produced it. A missing file is not an error for File.Delete.
        /// </summary>
        private void ueberpruefeAufZugferd(string dateipfad)
        {
            File.Delete(Environment.CurrentDirectory + "\\rechnung.asc");
            // In Anführungszeichen, sonst verliert Mono die "\" des Pfads.
            System.Diagnostics.Process.Start("lanrera.exe", "\"" + dateipfad + "\"").WaitForExit();

            // After the converter process has exited, the method waits another four seconds before
            // it checks for its output.
            System.Threading.Thread.Sleep(4000);
            if (File.Exists(Environment.CurrentDirectory + "\\rechnung.asc"))
            {

                ascKonverter(Environment.CurrentDirectory, "rechnung.asc");
            }
            else
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dateipfad) { UseShellExecute = true });
                MessageBox.Show("PDF-Datei nicht als ZUGFeRD-Datei erkannt");
            }
        }
        /// <summary>
        /// Runs the converter on the given path and waits for it to exit. If rechnung.asc does not
        /// appear, the method shows a message and stops.
        /// </summary>
        private void lanreraAufruf(string dateipfad)
        {
            string PATH = Environment.CurrentDirectory;

            File.Delete(PATH + "\\rechnung.asc");
            System.Diagnostics.Process.Start("lanrera.exe", "\"" + dateipfad + "\"").WaitForExit();
            if (!File.Exists(PATH + "\\rechnung.asc"))
            {
                MessageBox.Show("PDF-Datei nicht als ZUGFeRD-Datei erkannt");
                return;
            }

            // Among all .asc files in the current directory, the one with the latest creation time
            // is passed on. Because the comparison is a strict greater-than, a tie keeps the file
            // that comes first in the array. The check above guarantees that Files[0] exists.
            DirectoryInfo DirInfo = new DirectoryInfo(System.Environment.CurrentDirectory);
            FileInfo[] Files = DirInfo.GetFiles("*.asc");
            FileInfo TheOne = Files[0];

            foreach (FileInfo f in Files)
            {
                if (f.CreationTime > TheOne.CreationTime)
                {
                    TheOne = f;
                }
            }
           ascKonverter(PATH, TheOne.Name);
        }

        /// <summary>
        /// Returns the SHA-1 digest of the bytes as Base64. The 20-byte digest always encodes to 28
        /// characters, ending in one '=' pad character.
        /// </summary>
        public string Hash(byte[] temp)
        {

            using (SHA1Managed sha1 = new SHA1Managed())
            {

                var hash = sha1.ComputeHash(temp);
                return Convert.ToBase64String(hash);



            }


        }

        private void button7_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Opens the online help page in the default browser through the shell.
        /// </summary>
        private void hilfeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://lanrera.example/wiki/index.php?title=Rentarix_BASICS") { UseShellExecute = true });
           

        }

        /// <summary>
        /// The about box takes its version text from the form's version field.
        /// </summary>
        private void überUnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MessageBox.Show(" dordevex-eMail-Client \n Version " + version + "\n\n Der dordevex-eMail-Client wird von der lanrera GmbH vertrieben \n Musterstraße 1 \n 12345 Musterstadt \n info@lanrera.example \n\n Copyright (c) 2015-2025 lanrera GmbH \n DORDEVEX ist eine eingetragene Marke der lanrera GmbH", "Über uns", MessageBoxButtons.OK, MessageBoxIcon.Information);


        }

        /// <summary>
        /// Only OK in the warning dialog deletes anything. Directory.GetFiles lists only the top
        /// level of xrechnungen, so subfolders stay untouched. If one deletion fails, the loop
        /// stops and the message appears, but files already deleted stay deleted.
        /// </summary>
        private void cacheLeerenToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            try
            {
                DialogResult result = MessageBox.Show("Hierdurch werden die geöffneten XRechnungen im Incoming-Verzeichnis gelöscht! Sollten Sie die Rechnungen nicht drucken oder extern speichern und die EMails mit diesen Rechnungen bereits gelöscht haben, gehen diese verloren!", "Junk löschen", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                if (result == DialogResult.OK) // Sicherheitsabfrage
                {
                    string[] files = Directory.GetFiles(xrechnungen);

                    foreach (string file in files)
                    {
                        System.IO.File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Kann nicht gelöscht werden " + ex.ToString());
            }
        }

        private void alleNachrichtenAuswählenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem it in listmessage.Items)
            {

                it.Checked = true;
            }
        }

        /// <summary>
        /// Checks every list entry whose id has gelesen = 1 in the eml table. Entries that are
        /// already checked are never unchecked. Each database id triggers a scan of the list, so 3
        /// ids and 100 entries mean up to 300 comparisons.
        /// </summary>
        private void geleseneMailsAuswählenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=rentarix.sqlite"))
            {
                connection.Open();

                // SQL-Abfrage, um alle IDs abzurufen, bei denen 'gelesen' den Wert 1 hat
                var command = new System.Data.SQLite.SQLiteCommand("SELECT id FROM eml WHERE gelesen = 1", connection);
                var reader = command.ExecuteReader();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var id = reader.GetInt32(0);

                        // Jetzt können Sie den ListBox-Eintrag mit der ID suchen
                        // und die Auswahl auf 'true' setzen
                        foreach (ListViewItem item in listmessage.Items)
                        {
                            // Annahme: Die ID ist das erste SubItem in der ListView
                          var itemId = ((System.Windows.Forms.ListViewItem.ListViewSubItem)(((System.Windows.Forms.ListViewItem)(item)).SubItems[1]));

                            // SubItems[1] is the second column, because SubItems[0] holds the
                            // item's own text. Entries whose text there is not an integer never
                            // match.
                            string EmailID = itemId.Text;

                            // Vergleichen, ob die ID in der Datenbank mit der ID in der ListView übereinstimmt
                            if (int.TryParse(EmailID, out int dbId) && dbId == id)
                            {
                                // Wenn die ID übereinstimmt, setzen Sie den Wert auf 'true'
                                item.Checked = true;
                                // Ids are treated as unique in the list, so the scan stops at the
                                // first entry that matches.
                                break;
                            }
                        }
                    }
                }

                reader.Close();
                connection.Close();
            }
        }

        /// <summary>
        /// Copies the menu item's current check state into the static flag Form1.pdf_öffnen and
        /// into the configuration entry "pdf_öffnen".
        /// </summary>
        private void konvertiertePDFsÖffnenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!konvertiertePDFsÖffnenToolStripMenuItem.Checked)
            {
                configBearbeiten("false", "pdf_öffnen");
                Form1.pdf_öffnen = false;
            }
            else
            {
                Form1.pdf_öffnen = true;
                configBearbeiten("true", "pdf_öffnen");
            }
        }

        /// <summary>
        /// Same procedure as for read mails, but it selects the entries with gelesen = 0.
        /// </summary>
        private void ungeleseneMailsAuswählenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=rentarix.sqlite"))
            {
                connection.Open();

                // SQL-Abfrage, um alle IDs abzurufen, bei denen 'gelesen' den Wert 0 hat
                var command = new System.Data.SQLite.SQLiteCommand("SELECT id FROM eml WHERE gelesen = 0", connection);
                var reader = command.ExecuteReader();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        var id = reader.GetInt32(0);

                        // Jetzt können Sie den ListBox-Eintrag mit der ID suchen
                        // und die Auswahl auf 'true' setzen
                        foreach (ListViewItem item in listmessage.Items)
                        {
                            // Annahme: Die ID ist das erste SubItem in der ListView
                            var itemId = ((System.Windows.Forms.ListViewItem.ListViewSubItem)(((System.Windows.Forms.ListViewItem)(item)).SubItems[1]));
                            string EmailID = itemId.Text;

                            // Vergleichen, ob die ID in der Datenbank mit der ID in der ListView übereinstimmt
                            if (int.TryParse(EmailID, out int dbId) && dbId == id)
                            {
                                // Wenn die ID übereinstimmt, setzen Sie den Wert auf 'true'
                                item.Checked = true;
                                break;
                            }
                        }
                    }
                }

                reader.Close();
                connection.Close();
            }
        }


        private void postfächerBearbeitenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Each click opens a new, non-modal window. Windows that are already open stay open.
            postfaecher postkasten = new postfaecher();
            postkasten.Show();

        }

        private void markierungAufhebenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            einlesen(1);
        }

        /// <summary>
        /// Lets the user pick one invoice file and dispatches it by its ending. The EndsWith checks
        /// are case-sensitive, so a name such as "X.PDF" matches no branch and nothing happens.
        /// </summary>
        private void eRechnungManuellKonvertierenButton_Click(object sender, EventArgs e)
        {
            eRechnungWaehlen.Filter = "eRechnungen |*.eml;*.pdf;*.xml;*.asc";
            eRechnungWaehlen.Multiselect = false;
            eRechnungWaehlen.Tag = "";
            eRechnungWaehlen.Title = "Manuelle Konvertierung";
            if (eRechnungWaehlen.ShowDialog(this) != DialogResult.OK) return;

            string filename = eRechnungWaehlen.FileName;
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }
            if (!System.IO.File.Exists(filename))
            {
                return;
            }
            if (filename.EndsWith(".eml"))
            {
                try
                {
                    

                        // Any error while the mail is parsed or its attachments are searched is
                        // silently ignored.
                        MimeMessage message = MimeKit.MimeMessage.Load(filename);
                        SucheAnhaenge(message.Body, true);

                }
                catch
                {
                }
            }

            else if (filename.EndsWith(".pdf"))
            {
                lanreraAufruf(filename);
            }
            else if (filename.EndsWith(".xml"))
            {
                // lanrera.exe macht von sich aus eine zip, für einzelne Dateien ohne anhang wird hier der manuelle Befehl implementiert
               
                    // Definieren Sie den Namen der Datei
                    string fileName = System.IO.Path.GetFileName(filename);
         
                    // Zielpfad für die Kopie
                    string destinationPath = Environment.CurrentDirectory + "\\Incoming\\" +fileName;
                    // The Incoming folder path, with a trailing backslash, is used as the target
                    // for the converter's output.
                    string kopie = Environment.CurrentDirectory + "\\Incoming\\";
                    // Vorhandene Zieldatei entfernen
                    if (System.IO.File.Exists(destinationPath))
                    {
                        // File.Copy without overwrite throws if the target exists, so an earlier
                        // copy with the same name is removed first.
                        System.IO.File.Delete(destinationPath);
                    }

                    // Kopieren Sie die Datei
                    System.IO.File.Copy(filename, destinationPath);

                // Runs the converter on the copy in Incoming and waits for it to exit.
                var process = Process.Start("lanrera.exe", "\"" + destinationPath + "\"");
                process.WaitForExit();


                    // The converter writes rechnung.asc into the current directory. Any
                    // rechnung.asc left in Incoming is removed first, because File.Move also
                    // throws when its target exists. If no output appears, the copied XML stays in
                    // Incoming.
                    if (System.IO.File.Exists("rechnung.asc"))
                    {
                    if (System.IO.File.Exists(kopie + "\\rechnung.asc"))
                    {
                        System.IO.File.Delete(kopie + "\\rechnung.asc");
                    }
                    System.IO.File.Move("rechnung.asc", kopie+"\\rechnung.asc");
                    ascKonverter(Environment.CurrentDirectory + "\\Incoming\\", "rechnung.asc");
                        // After conversion the method pauses five seconds and then moves the XML
                        // copy into Incoming\ablage. The name comes from email.GetUniqueFilename,
                        // so an existing file in ablage is not replaced.
                        System.Threading.Thread.Sleep(5000);
                    
                    if (!Directory.Exists("ablage"))
                    {
                        Directory.CreateDirectory(Environment.CurrentDirectory+"\\Incoming\\ablage");
                    }
                    DirectoryInfo DirInfo = new DirectoryInfo(Environment.CurrentDirectory + "/Incoming/ablage/");

                    System.IO.File.Move(destinationPath, Environment.CurrentDirectory + "\\Incoming\\ablage\\" + email.GetUniqueFilename(DirInfo, fileName));
                }
               
            }
            else if (filename.EndsWith(".asc")) {

                // SafeFileName is the bare name. Removing it from the full path leaves the folder
                // with its trailing separator, so "C:\a\r.asc" yields "C:\a\" and "r.asc".
                string safefilename = eRechnungWaehlen.SafeFileName;
                string pfad = filename.Replace(safefilename, "");

                ascKonverter(pfad, safefilename);
            }


        }      

        private void whitelistAufrufenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the whitelist window without blocking; each click creates a new instance.
            Whitelist whitelist = new Whitelist();
            whitelist.Show();
        }
    }
}
