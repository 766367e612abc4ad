/*
 * Handles the main form's message list and the automatic sending of outgoing files. Mouse and menu
 * handlers on the message list read each checked row's database id from its second column, look
 * that id up in the eml table, and build an .eml path from the configured mail folder and the
 * stored subject. They then delete, open or scan that file for attachments. A WinForms timer
 * started on load calls verzeichnischeck every 15 seconds. converting parses a coded outgoing
 * file, may run an external converter and hand a file to createMail. createMail looks up the
 * sender and recipient, PGP-encrypts when a recipient key is known, and sends over SMTP.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using Org.BouncyCastle.Bcpg;

namespace misaLin
{
    public partial class Form1 : Form
    {
        // Verzeichnis mit eingegangenen Nachrichten ausgeben
        private bool ListFiles(string sDir)
        {
            // Stays false unless every segment is added; any exception below leaves the list
            // holding only the entries added before it.
            bool bReturn = false;
            listBox1.Items.Clear();
            try
            {
                // The input is an HTML directory listing in which each entry is separated by a
                // <br> tag.
                string[] arr = sDir.Split(new[] { "<br>" }, StringSplitOptions.None);
                foreach (string s in arr)
                {
                    // The part before the first "<a href" is the entry text; index 0 always exists
                    // because Split returns at least one element.
                    string[] dir = s.Split(new[] { "<a href" }, StringSplitOptions.None);
                    // Drops the last two characters of that text, e.g. "report.pdf  " becomes
                    // "report.pdf". A segment shorter than two characters, such as an empty one
                    // after a trailing <br>, throws here and ends the loop through the catch.
                    listBox1.Items.Add(dir[0].Substring(0, dir[0].Length - 2));
                }
                bReturn = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception: " + ex.Message);
                Console.WriteLine("StackTrace: " + ex.StackTrace);
            }

            // True only when every segment was split and added without an exception.
            return bReturn;
        }

        // Anhang mit Doppelklick öffnen
        // Es wird erwartet, dass das Verzeichnis /messages/anhang angelegt ist.
        private void listBox1_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Throws when the double-click comes with no selection; this line sits outside the
            // try, so that case is not caught here.
            string strurl = listBox1.SelectedItems[0].ToString();
            try
            {
                var p = new System.Diagnostics.Process();
                // The file name is taken relative to the working directory's messages\anhang
                // folder. Shell execution lets the operating system pick the program registered
                // for the file type.
                p.StartInfo = new ProcessStartInfo(Environment.CurrentDirectory + "\\messages\\anhang\\" + strurl)
                {
                    UseShellExecute = true
                };
                p.Start();
            }
            catch (System.Exception)
            {
                // Every start failure gets this message, which assumes the file is missing,
                // whatever the real cause was.
                MessageBox.Show("Die Datei (" + strurl + ") konnte nicht geöffnet werden, da sie im Verzeichnis '" + Environment.CurrentDirectory + "\\messages\\anhang' nicht mehr vorhanden ist.");
            }
        }

        // Datei drucken
        public static void PrintFile(string fullPath, string verb, string printer)
        {
            // Only fullPath is used. The shell "print" verb sends the file to the default print
            // handler registered for its extension.
            var info = new ProcessStartInfo();
            info.Verb = "print";
            info.FileName = fullPath;
            info.CreateNoWindow = true;
            info.WindowStyle = ProcessWindowStyle.Hidden;

            var p = new Process();
            p.StartInfo = info;
            p.Start();

            // Blocks the caller until the started program waits for input, then one more second.
            // This throws if the verb opens no process with a window.
            p.WaitForInputIdle();
            System.Threading.Thread.Sleep(1000);
        }

        private void empfängerlisteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens a new, non-modal recipient list window on each click.
            empfang empfang = new empfang();
            empfang.Show();
        }

        private void listmessage_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void Listmessage_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Checking the row under the cursor marks it for the delete, open and attachment
            // commands, which all work on CheckedItems.
            try
            {
                // A click beside the rows throws here, and the exception is ignored.
                listmessage.GetItemAt(e.X, e.Y).Checked = true;
            }
            catch 
            {
                // Nachricht ist schon aktiv
            }

            // The context menu appears only on a right click over an existing row, at the current
            // screen cursor position.
            if (e.Button == MouseButtons.Right)
            {
                ListViewItem lvi = listmessage.GetItemAt(e.X, e.Y);

                if (lvi != null)
                {
                    // Show the context menu.
                    contextMenuStrip1.Show(Cursor.Position);

                }
            }
        }

        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {
            eintrag_loeschen();
        }

        private void aktualisierenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            anhang_herunterladen();
        }
        private void externÖffnenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            extern_oeffnen();
        }

       
        private void eintrag_loeschen()
        {

            // The count is taken once; the loop below indexes CheckedItems by position up to this
            // count.
            int cnt = listmessage.CheckedItems.Count;
            if (cnt == 0)
            {
                MessageBox.Show("Keine Nachrichten ausgewählt");
                return;
            }

            // Both questions are asked before anything runs, even when the first is answered No.
            DialogResult result1 = MessageBox.Show("Sollen die Nachrichten lokal gelöscht werden?", "rentaRix", MessageBoxButtons.YesNo);
            // The database answer is used only inside the result1 block below, so answering No to
            // the first question deletes nothing at all.
            DialogResult result2 = MessageBox.Show("Soll der dazugehörige Datenbankeintrag auch gelöscht werden? (Empfohlen)", "rentaRix", MessageBoxButtons.YesNo);
            string datei = "";

            if (result1 == DialogResult.Yes)
            {
                // One connection is shared by all checked rows; the reader and delete commands
                // below run on it one after another.
                using (SQLiteConnection con = new SQLiteConnection("Data Source=rentarix.sqlite"))
                {
                    con.Open();

                    for (int l = 0; l < cnt; l++)
                    {
                        // Column 1 of the row holds the eml table id used by every query in this
                        // method.
                        string anzahl = listmessage.CheckedItems[l].SubItems[1].Text;

                        #region datei loeschen

                        // The file path is rebuilt from the stored subject, e.g. subject "Invoice
                        // 12" gives emails\Invoice 12.eml. If several rows matched, each one's
                        // file would be deleted in turn.
                        SQLiteCommand cmd = new SQLiteCommand("SELECT * from eml WHERE id = @id", con);
                        cmd.Parameters.AddWithValue("@id", anzahl);
                        SQLiteDataReader reader = cmd.ExecuteReader();

                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                datei = emails + "\\" + reader.GetString(reader.GetOrdinal("betreff")) + ".eml";
                                if (result1 == DialogResult.Yes)
                                {
                                    if (File.Exists(datei))
                                    {
                                        #region datei loeschen2

                                        try
                                        {
                                            // A failed delete shows a message and carries on with
                                            // the next row and with the database step.
                                            File.Delete(datei);
                                        }
                                        catch (Exception)
                                        {
                                            MessageBox.Show("Die Datei " + datei + " konnte nicht gelöscht werden");
                                        }

                                        #endregion
                                    }
                                }
                            }
                        }

                        // The reader must be closed before the DELETE below runs on the same
                        // connection.
                        reader.Close();

                        #endregion

                        if (result2 == DialogResult.Yes)
                        {
                            #region datenbank loeschen

                            try
                            {
                                // Removes the row by id even when its file was missing or could
                                // not be deleted.
                                SQLiteCommand cmdt = new SQLiteCommand("DELETE FROM eml WHERE id= @id", con);
                                cmdt.Parameters.AddWithValue("@id", anzahl);
                                cmdt.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // datei still holds the last path built in this call, which may
                                // belong to an earlier row if this id had none.
                                MessageBox.Show("Die Datei " + datei + " konnte nicht aus der Datenbank gelöscht werden " + ex.ToString());
                            }

                            #endregion
                        } // result2 

                    } // for

                    con.Close();
                }

                // einlesen(1) runs after the connection is disposed, and only when the first
                // question was answered Yes.
                einlesen(1);
            }
        }

        private void extern_oeffnen()
        {
            int cnt = listmessage.CheckedItems.Count;
            if (cnt == 0)
            {
                MessageBox.Show("Keine Nachrichten ausgewählt");
                return;
            }
            using (SQLiteConnection con = new SQLiteConnection("Data Source=rentarix.sqlite"))
            {
                con.Open();

                for (int l = 0; l < cnt; l++)
                {
                    // Reset for each row, so an id with no database row passes an empty path on.
                    string datei = "";
                    string anzahl = listmessage.CheckedItems[l].SubItems[1].Text;

                    try
                    {
                        SQLiteCommand cmd2 = new SQLiteCommand("SELECT * from eml WHERE id = @id", con);
                        cmd2.Parameters.AddWithValue("@id", anzahl);
                        SQLiteDataReader reader2 = cmd2.ExecuteReader();

                        if (reader2.HasRows)
                        {
                            while (reader2.Read())
                            {
                                // With several matching rows only the last path is kept.
                                datei = emails + "\\" + reader2.GetString(reader2.GetOrdinal("betreff")) + ".eml";

                            }
                        }

                        // The reader is closed before the open call, so the connection is free for
                        // the next row's query.
                        reader2.Close();
                        // Called once per checked row. Any exception in the lookup or the open is
                        // swallowed and the loop goes on.
                        mailExternOeffnen(datei);
                    }
                    catch 
                    {
                        // keine E-Mail ausgewählt
                    }
                }

                con.Close();
            }
        }

        private void anhang_herunterladen()
        {
            int cnt = listmessage.CheckedItems.Count;
            if (cnt == 0)
            {
                MessageBox.Show("Keine Nachrichten ausgewählt");
                return;
            }
            // Declared outside the loop, so an id without a matching row keeps the path found for
            // the previous row.
            string datei = "";


            using (SQLiteConnection con = new SQLiteConnection("Data Source=rentarix.sqlite"))
            {
                con.Open();

                for (int l = 0; l < cnt; l++)
                {
                    string anzahl = listmessage.CheckedItems[l].SubItems[1].Text;

                    SQLiteCommand cmd = new SQLiteCommand("SELECT * from eml WHERE id = @id", con);
                    cmd.Parameters.AddWithValue("@id", anzahl);
                    SQLiteDataReader reader = null;

                    try
                    {
                        // The reader is created inside the try, so a failed query shows the full
                        // exception and moves on to the next row.
                        reader = cmd.ExecuteReader();
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                datei = emails + "\\" + reader.GetString(reader.GetOrdinal("betreff")) + ".eml";
                            }
                        }
                        reader.Close();

                        try
                        {
                            // Parses the .eml file with MimeKit. The true flag passed with the
                            // body goes to SucheAnhaenge together with the MIME tree.
                            MimeMessage message = MimeMessage.Load(datei);
                            SucheAnhaenge(message.Body, true);
                        }
                        catch (Exception)
                        {
                            // Any failure in loading or scanning is reported as "no attachments",
                            // including a missing file.
                            MessageBox.Show("Es konnten keine Anhänge gefunden werden");
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        }

        private void idLabel_Click(object sender, EventArgs e)
        {
            // Opens a fixed help page in the default browser; UseShellExecute is required for a
            // URL to be opened this way.
            ProcessStartInfo psOperations = new ProcessStartInfo("https://docs.example/wiki/index.php?title=Rentarix_BASICS")
            {
                UseShellExecute = true
            };

            Process.Start(psOperations);
        }

        /// <summary>
        /// Load-Event des Fensters
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form1_Load(object sender, EventArgs e)
        {
            // Der Timer prüft ob in den Überwachten Ordnern neue Mails oder Dateien liege, die verschickt werden müssen
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            // 15000 ms gives one check every 15 seconds. A WinForms timer raises Tick on the UI
            // thread, so verzeichnischeck blocks the form while it runs.
            t.Interval = 15000;
            t.Tick += new System.EventHandler(verzeichnischeck);
            t.Start();
        }

        public static void converting(string xmlfile)
        {
            // Fields collected from the coded lines: recipient, attachment path, subject, message
            // text, and the converter type.
            var to = "";
            string lesen;
            bool fehler = false;
            // Output name for the XRechnung conversion: "ausgabe" plus 16 digits, from the year
            // down to hundredths of a second, then ".xml".
            var result = "ausgabe" + DateTime.Now.ToString("yyyyMMddHHmmssff") + ".xml";
            var anhang = "";
            var titelmail = "";
            var nachricht = "";
            var fehlende_datei = "";
            bool lesen_trigger = false;
            string type = "";

            try
            {
                // The file is read from the working directory's Outgoing folder as UTF-8. Each
                // line's first three characters are a field code and the rest is its value.
                using (var sr = new StreamReader(Environment.CurrentDirectory + "\\Outgoing\\" + xmlfile, System.Text.Encoding.UTF8))
                {
                    // Die Schleife prüft die Datei auf die 00X Angaben und holt sich daraus die Angabe. 
                    while ((lesen = sr.ReadLine()) != null)
                    {
                        // trigger ob die weiteren Zeilen auch zur Nachricht gehören
                        if (lesen_trigger)
                        {
                            // While a multi-line message is open, a line starting with 00Z or 001
                            // closes it and is not added. Every other line is added with a <br>
                            // after it.
                            if (lesen.StartsWith("00Z") || lesen.StartsWith("001"))
                            {
                                lesen_trigger = false;
                            }
                            else if (!lesen.Contains('}'))
                            {
                                nachricht = nachricht + lesen + "<br>";
                            }
                            else
                            {
                                nachricht = nachricht + lesen + "<br>";
                            }
                            // All closing braces in the collected text become spaces, so the "}"
                            // that ends a block does not appear in the mail.
                            nachricht = nachricht.Replace('}', ' ');
                        }

                        if (lesen.StartsWith("00E"))
                        {
                            // 00E gives the recipient, e.g. "00Euser@host" sets to to "user@host".
                            // A later 00E line replaces an earlier one.
                            to = lesen.Substring(3);
                        }

                        if (lesen.StartsWith("00D"))
                        {
                            // 00D names a file that must exist. Each missing name is added to
                            // fehlende_datei with no separator, and the whole job is marked as
                            // failed.
                            if (!File.Exists(lesen.Substring(3)))
                            {
                                fehler = true;
                                fehlende_datei += lesen.Substring(3);
                            }
                        }

                        if (lesen.StartsWith("00P"))
                        {
                            // 00P gives the type, matched case-insensitively below against
                            // "zugferd" and "xrechnung".
                            type = lesen.Substring(3);
                        }

                        if (lesen.StartsWith("00F"))
                        {
                            // 00F gives the attachment path used when no converter output replaces
                            // it.
                            anhang = lesen.Substring(3);
                        }

                        if (lesen.StartsWith("00H"))
                        {
                            // 00H gives the subject passed to createMail.
                            titelmail = lesen.Substring(3);
                        }

                        if (lesen.StartsWith("00L"))
                        {
                            // "00L{" starts a multi-line message: the text after the brace is
                            // kept, and continue skips the other checks for this line.
                            if (lesen.StartsWith("00L{"))
                            {
                                lesen_trigger = true;
                                nachricht += lesen.Substring(4);
                                continue;
                            }

                            // A plain 00L line adds its value directly, without a <br>.
                            nachricht += lesen.Substring(3);
                        }

                        if (lesen.StartsWith("001"))
                        {
                            // 001 ends parsing; any lines after it are ignored.
                            break;
                        }
                    }
                }
            }
            catch (IOException)
            {
                // An I/O error, such as the file still being written, leaves the file in place so
                // a later timer tick can retry it.
                return;
            }


            if (fehler)
            {
                // Fehlerausgabe, wenn der Anhang in der XML-Datei nicht gefunden werden kann
                DirectoryInfo dir = new DirectoryInfo(Environment.CurrentDirectory + "/outgoing/fehler/");
                // The file is moved under a name from email.GetUniqueFilename so that an existing
                // file in Fehler is not overwritten.
                var filepath = Environment.CurrentDirectory + "\\Outgoing\\Fehler\\" + email.GetUniqueFilename(dir, xmlfile);
                File.Move(Environment.CurrentDirectory + "\\Outgoing\\" + xmlfile, filepath);

                using (StreamWriter sw = new StreamWriter(Environment.CurrentDirectory + "\\log\\email_versand.log", true, Encoding.Default))
                {
                    {
                        // The log line names the moved file, the recipient with angle brackets
                        // stripped, and the missing file names, then the method returns without
                        // sending.
                        sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim() + " - E-Mailversand aus der Datei '" + filepath + "' an Partner '" + to.Replace("<", "").Replace(">", "") + "' konnte nicht durchgeführt werden, da die anzuhängene Datei '" + fehlende_datei + "' nicht existiert\r\n");
                        return;
                    }
                }
            }
            else
            {
                // Prüfen ob ein PDF oder Zip-Datei nebenbei gesendet wird
                var type_suche = "";
                // The type decides which external conversion runs and which file becomes the
                // attachment.
                if(type.ToLower().Contains("zugferd"))
                    type_suche = "*.pdf";
                else if (type.ToLower().Contains("xrechnung"))
                {
                    type_suche = "*.xml";
                    // For XRechnung the attachment is the converter's output file under
                    // Outgoing\xrechnung, named from result.
                    anhang = Environment.CurrentDirectory + "\\Outgoing\\xrechnung\\" + result;
                }
                else
                    type_suche = "*.zip";
                            
                // Konverter aufrufen und Datei übergeben 
                if (type.ToLower().Contains("zugferd"))
                {
                    // ZUGFeRD runs the converter on the coded file and then waits a fixed 14
                    // seconds. The converter's exit is not awaited, and anhang stays as given by
                    // 00F.
                    Process.Start("lanrera.exe", "\"" + Environment.CurrentDirectory + "\\Outgoing\\" + xmlfile + "\"");
                    System.Threading.Thread.Sleep(14000);
                }
                else if (type.ToLower().Contains("xrechnung")) {
                    // lanrera.exe xmlfile xrechnung-filename
                    Process.Start("lanrera.exe", 
                        "\"" + Environment.CurrentDirectory + "\\Outgoing\\" + xmlfile + "\" \"" + Environment.CurrentDirectory + "\\Outgoing\\xrechnung\\" + result + "\"");
                    // XRechnung passes a second quoted argument, the output path set above, and
                    // waits 10 seconds.
                    System.Threading.Thread.Sleep(10000);
                }
                else {
                    // Any other type waits 10 seconds and then looks for the converter's zip
                    // output in the working directory.
                    Process.Start(Environment.CurrentDirectory + "/lanrera.exe",
                        "\"" + Environment.CurrentDirectory + "\\Outgoing\\" + xmlfile + "\"");
                    System.Threading.Thread.Sleep(10000);

                    DirectoryInfo dir = new DirectoryInfo(Environment.CurrentDirectory);

                    // neueste Datei herausfinden
                    FileInfo[] files = dir.GetFiles();
                    // Starting from MinValue, the first zip found always replaces it. If no zip
                    // exists, anhang keeps its 00F value.
                    DateTime mostRecentlyModifiedTime = DateTime.MinValue;
                    // The zip with the newest write time in the working directory is found.
                    foreach (FileInfo file in files)
                    {
                        if (file.Name.ToLower().EndsWith(".zip") && file.LastWriteTime > mostRecentlyModifiedTime)
                        {
                            mostRecentlyModifiedTime = file.LastWriteTime;
                            // Only the file name is kept here; the move below builds the full path
                            // from the working directory.
                            anhang = file.Name; // success 
                        }
                    }

                    try
                    {
                        // Anhang in das Datenverzeichnis verschieben, ansonsten kann auf diese
                        // in der E-Mail nichr mehr zugegriffen werden
                        System.IO.File.Move(Environment.CurrentDirectory + "\\" + anhang, Environment.CurrentDirectory + "\\messages\\anhang\\" + Path.GetFileName(anhang));
                        // anhang changes only after a successful move, so a failed move keeps the
                        // bare file name.
                        anhang = Environment.CurrentDirectory + "\\messages\\anhang\\" + Path.GetFileName(anhang);
                    }
                    catch (Exception)
                    {
                        // Fehler darf nicht auftreten, da die Datei vorher existiert hat
                    }
                } // else lanrera


                // XMl-Datei in Ablage verschieben
                DirectoryInfo dir2 = new DirectoryInfo(Environment.CurrentDirectory + "/outgoing/ablage/");
                // The coded file is archived in Outgoing\Ablage under a unique name before the
                // mail is built, so the next timer tick does not pick it up again.
                File.Move(Environment.CurrentDirectory + "\\Outgoing\\" + xmlfile, Environment.CurrentDirectory + "\\Outgoing\\Ablage\\" + email.GetUniqueFilename(dir2, xmlfile));

                var verzeichnis = System.Environment.CurrentDirectory;

                // No mail is created when anhang is empty, for example when no 00F line came and
                // no converter output was set.
                if (!result.ToLower().StartsWith("fehler") && !anhang.Equals(""))
                    createMail(to, anhang, titelmail, nachricht);
            }
        }

        /// <summary>
        /// Datei mit E-Mail verschicken
        /// </summary>
        /// <param name="to">Empfaenger</param>
        /// <param name="path">Anhang</param>
        /// <param name="ascii_betreff">Betreff</param>
        /// <param name="ascii_inhalt">Inhalt</param>
        private static void createMail(string to, string path, string ascii_betreff, string ascii_inhalt)
        {
            // Any exception inside, including a recipient without '@' or a failed SMTP login, ends
            // the send and is shown in a message box.
            try
            {
                var sendmail = false;
                string datenbank = sqlite_pfad;

                // wenn der Pfad einen rel. Pfad enthält -> in einen absoluten Pfad umwandeln
                if (datenbank.Contains(Environment.CurrentDirectory) || datenbank.Contains(Environment.CurrentDirectory.ToLower()))
                {
                    // Turns an absolute path under the working directory into a relative one, e.g.
                    // "C:\app\data\x.sqlite" with working directory "C:\app" becomes
                    // "data\x.sqlite". The change is also saved in sqlite_pfad for later calls.
                    datenbank = datenbank.Replace(Environment.CurrentDirectory, "");
                    datenbank = datenbank.Replace(Environment.CurrentDirectory.ToLower(), "");
                    datenbank = datenbank.Trim('\\', '/');
                    sqlite_pfad = datenbank;
                }

                #region eigene absenderkennung holen

                string eigen = "";
                using (var con = new SQLiteConnection("Data Source=" + datenbank))
                {
                    con.Open();
                    // The sender address is the email column of the last row read from the email
                    // table. It stays empty if the table has no rows.
                    SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM email", con);
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    int row = 0;
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            try
                            {
                                eigen = reader.GetString(reader.GetOrdinal("email"));
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                    reader.Close();
                    con.Close();
                }
                #endregion

                #region verfuegbarkeit zertifikat ueberpruefen/herunterladen

                string recipent_id = "";
                using (var con = new SQLiteConnection("Data Source=" + sqlite_pfad))
                {
                    con.Open();
                    // mfrom holds the address alone or after a name, as "Name <address>".
                    SQLiteCommand mdn_command = new SQLiteCommand("SELECT zertifikat FROM whitelist Where lower(mfrom) = lower(@to) OR instr(lower(mfrom), lower(@toklammer)) > 0", con);
                    mdn_command.Parameters.AddWithValue("@to", to);
                    mdn_command.Parameters.AddWithValue("@toklammer", "<" + to + ">");
                    SQLiteDataReader mdn_reader = mdn_command.ExecuteReader();

                    if (mdn_reader.HasRows)
                    {
                        while (mdn_reader.Read())
                        {
                            // A NULL zertifikat throws here. That exception is not caught locally,
                            // so the outer catch ends the send.
                            recipent_id = mdn_reader.GetString(mdn_reader.GetOrdinal("zertifikat"));
                        }
                    }

                    mdn_reader.Close();
                    con.Close();
                }


                // With no stored key file, a lookup uses the OpenPGP Web Key Directory path: the
                // SHA-1 of the lowercased local part, z-base-32 encoded, under the address's
                // domain.
                if (recipent_id.Equals(""))
                {
                    // Everything before the first '@' is the local part and the text after it is
                    // the domain. A second '@' would cut the domain short.
                    string benutzer = to.Split('@')[0];
                    string domain = to.Split('@')[1];
                    var passwordBytes = System.Text.Encoding.UTF8.GetBytes(benutzer.ToLower());                
                    var sha1Hasher = System.Security.Cryptography.SHA1.Create();
                    byte[] hashedPassword = sha1Hasher.ComputeHash(passwordBytes);
                    // byte[] array to ZBase32 string 
                    string encoded = ZBase32.Encode(hashedPassword);
                    // The same encoded hash also serves as the local file name of the downloaded
                    // key.
                    string url = "https://" + domain + "/.well-known/openpgpkey/hu/" + ZBase32.Encode(hashedPassword);

                    try
                    {
                        WebClient req = new WebClient();
                        // Wenn die Datei schon heruntergeladen wurde, dann nicht nochmal herunterladen
                        if (!File.Exists(Environment.CurrentDirectory + "\\Certs\\" + encoded))
                        {
                            try
                            {
                                // Downloads into the working directory; a failed download is
                                // ignored here, and the move below then throws and skips the rest
                                // of this block.
                                req.DownloadFile(url, encoded);
                            }
                            catch (Exception) { }

                            // Moves the binary key into the Certs folder, where the existence
                            // check above finds it on later sends.
                            File.Move(Environment.CurrentDirectory + "\\" + encoded, Environment.CurrentDirectory + "\\Certs\\" + encoded);

                            // binary to ascii file
                            string inputFilePath = Environment.CurrentDirectory + "\\Certs\\" + encoded;
                            string outputFilePath = Environment.CurrentDirectory + "\\Certs\\" + encoded + ".asc";

                            // Wraps the binary key in ASCII armor and writes it as a second file
                            // with an .asc extension; only that armored file is used for
                            // encryption.
                            using (Stream input = File.OpenRead(inputFilePath))
                            using (Stream output = File.Create(outputFilePath))
                            using (var armor = new ArmoredOutputStream(output))
                                input.CopyTo(armor);

                            //Zertifikat in der whitelist abspeichern
                            using (var con = new SQLiteConnection("Data Source=" + sqlite_pfad))
                            {
                                con.Open();
                                // The UPDATE matches mfrom exactly, while the lookup above also
                                // takes "Name <address>". A whitelist row is therefore only updated
                                // when mfrom equals the address string exactly.
                                SQLiteCommand insert_zert = new SQLiteCommand("UPDATE whitelist Set zertifikat = @zertifikat WHERE mfrom = @to", con);
                                // Stores only the encoded name without ".asc", while this method
                                // reads keys from Certs by the stored name.
                                insert_zert.Parameters.AddWithValue("@zertifikat", encoded);
                                insert_zert.Parameters.AddWithValue("@to", to);
                                insert_zert.ExecuteNonQuery();
                                con.Close();
                            }
                        }
                    }
                    catch (Exception) { }
                    // The key counts as available only when the armored file exists, whether made
                    // now or on an earlier send.
                    if (File.Exists(Environment.CurrentDirectory + "\\Certs\\" + encoded + ".asc"))
                        recipent_id = encoded + ".asc";
                }

                #endregion

                #region primitive werte holen

                string empfaenger = "";
                string betreff = "";
                string inhalt = "";

                #region falls eintrag in db vorhanden

                using (var con = new SQLiteConnection("Data Source=" + datenbank))
                {
                    con.Open();
                    // A row in empfaenger for this exact address supplies the default subject and
                    // body; otherwise the configured defaults are used.
                    SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM empfaenger WHERE mail = @to", con);
                    cmd.Parameters.AddWithValue("@to", to);
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    int row = 0;

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            try
                            {
                                row = reader.GetInt32(reader.GetOrdinal("id"));
                                empfaenger = reader.GetString(reader.GetOrdinal("mail"));
                                // A subject passed in is HTML-encoded here, but only when a
                                // recipient row exists.
                                if (ascii_betreff.Equals(""))
                                    betreff = reader.GetString(reader.GetOrdinal("betreff"));
                                else
                                    betreff = System.Web.HttpUtility.HtmlEncode (ascii_betreff);
                                if (ascii_inhalt.Equals(""))
                                    inhalt = reader.GetString(reader.GetOrdinal("inhalt"));
                                else
                                {
                                    inhalt = System.Web.HttpUtility.HtmlEncode(ascii_inhalt);
                                    // inhalt ends up as the passed text unchanged.
                                    inhalt = ascii_inhalt;
                                }
                                    
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    else
                    {
                        // Without a recipient row, empty arguments fall back to confbetreff and
                        // confinhalt, and non-empty ones are used as given.
                        if (ascii_betreff.Equals(""))
                            betreff = confbetreff;
                        else
                            betreff = ascii_betreff;
                        if (ascii_inhalt.Equals(""))
                        {
                            inhalt = confinhalt;
                        }
                        else
                        {
                            inhalt = ascii_inhalt;
                        }
                    }

                    reader.Close();
                    con.Close();
                }
                #endregion 

                #endregion

                // The plain message is always built; when a key exists it is archived, and an
                // encrypted copy is sent in its place.
                var message = new MimeMessage();

                // Absender
                message.From.Add(new MailboxAddress("", eigen));

                // Empfänger
                message.To.Add(new MailboxAddress("", to));

                // Subject
                message.Subject = betreff;

                // When mdn is set, this header asks the recipient's client to send a read receipt
                // to the sender address.
                if (mdn)
                    message.Headers.Add("Disposition-Notification-To", eigen);

                // E-Mail-Inhalt
                if (File.Exists(Environment.CurrentDirectory + "\\signatur.html"))
                {
                    // An optional signature.html in the working directory is appended to the HTML
                    // body text on every send.
                    using (StreamReader sr = new StreamReader(Environment.CurrentDirectory + "\\signatur.html"))
                    {
                        inhalt += (sr.ReadToEnd());
                    }
                }


                var message_text = new TextPart("html")
                {
                    Text = inhalt
                };

                MimePart body;

                // Body für XML erstellen
                if (path.EndsWith(".xml"))
                {
                    // The MIME type follows the attachment extension, checked case-sensitively:
                    // .xml, .pdf and .zip are base64 encoded. Any other file goes out as text/html
                    // without a set transfer encoding.
                    body = new MimePart("text", "xml")
                    {
                        Content = new MimeContent(File.OpenRead(path), ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = System.IO.Path.GetFileName(path)
                    };

                }// Body für PDF erstellen
                else if (path.EndsWith(".pdf"))
                {
                    body = new MimePart("application", "pdf")
                    {
                        Content = new MimeContent(File.OpenRead(path), ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = System.IO.Path.GetFileName(path)
                    };
                } // Body für Zip erstellen
                else if (path.EndsWith(".zip"))
                {
                    body = new MimePart("application", "zip")
                    {
                        Content = new MimeContent(File.OpenRead(path), ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentTransferEncoding = ContentEncoding.Base64,
                        FileName = System.IO.Path.GetFileName(path)
                    };
                // Body für sonstige Dateien (*.html)
                } else {
                body = new MimePart("text", "html")
                        {
                            Content = new MimeContent(File.OpenRead(path), ContentEncoding.Default),
                            ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                            FileName = System.IO.Path.GetFileName(path)
                        };

                    
                }

                // Nachricht erstellen
                var multipart = new Multipart("mixed");
                // multipart/mixed holds the HTML text first and the attachment second.
                multipart.Add(message_text);
                multipart.Add(body);

                message.Body = multipart;

                // neuer Dateiname für das Archiv
                var datum3 = DateTime.Now.ToString("yyyyMMddHHmmssff");

                // Verschlüsselung unterscheiden, hängt von den Zertifikaten ab 
                if (!recipent_id.Equals(""))
                {
                    // The key file is read as text; its ASCII bytes are handed to
                    // CryptoHelper.EncryptPgpFile as the public key.
                    string key1 = "";
                    // Only the body, text and attachment, is written out and encrypted. The
                    // headers are set again on the outer message.
                    message.Body.WriteTo(Environment.CurrentDirectory + "/messages/out_mail/" + datum3 + ".txt");

                    using (StreamReader sr = new StreamReader(Environment.CurrentDirectory + "\\Certs\\" + recipent_id))
                    {

                        key1 = sr.ReadToEnd();
                    }

                    byte[] encoding = System.Text.Encoding.ASCII.GetBytes(key1);

                    // Daten verschlüsseln
                   CryptoHelper.EncryptPgpFile(Environment.CurrentDirectory + "/messages/out_mail/" + datum3 + ".txt", Environment.CurrentDirectory + "/messages/out_mail/enc_" + datum3 + ".asc", encoding, true, true);

                    // Verpackung der verschlüsselten Daten in einer E-Mail
                    var message2 = new MimeMessage();


                    // Absender
                    message2.From.Add(new MailboxAddress("", eigen));
                    // Empfänger
                    message2.To.Add(new MailboxAddress("", to));
                    // Subject
                    message2.Subject = betreff;

                    // Verschlüsselter Nachrichtenteil
                    // Daten einlesen
                    var encstring = "";
                    using (StreamReader sr = new StreamReader(Environment.CurrentDirectory + "/messages/out_mail/enc_" + datum3 + ".asc"))
                    {
                        encstring = sr.ReadToEnd();
                    }

                    // Dinge festlegen
                    var controlPart = new MimePart("application", "pgp-encrypted")
                    {
                        ContentDescription = "PGP/MIME version identification"
                    };

                    // This part streams the encrypted file from disk; the stream is read when the
                    // message is sent.
                    var content = new MimePart("application", "octet-stream")
                    {
                        Content = new MimeContent(File.OpenRead(Environment.CurrentDirectory + "/messages/out_mail/enc_" + datum3 + ".asc"), ContentEncoding.Default),
                        ContentDescription = "OpenPGP encrypted message",
                        ContentDisposition = new ContentDisposition(ContentDisposition.Inline),
                        FileName = "enc_" + datum3 + ".asc",
                        ContentTransferEncoding = ContentEncoding.Binary,
                    };

                    // The encrypted multipart holds the version part first and the data part
                    // second, the order PGP/MIME expects.
                    Multipart encrypted = new Multipart("encrypted");

                    // With a public key file of our own configured, an Autocrypt header carries it
                    // so the recipient can encrypt replies.
                    if (pgppublic.Length > 0) // um den eigenen Key hinzuzufügen
                    {
     
                        string tmp_id = "";
                        using (StreamReader sr = new StreamReader(pgppublic, Encoding.ASCII))
                        {
                            tmp_id = sr.ReadToEnd();
                        }
                        // Skips the armor header block up to the first blank line and cuts before
                        // the END line, leaving the base64 key text for keydata.
                        var index = tmp_id.IndexOf("\r\n\r\n");
                        tmp_id = tmp_id.Substring(index + 4);
                        var index2 = tmp_id.IndexOf("-----END PGP");
                        tmp_id = tmp_id.Substring(0, index2);
                        // The euser login name is used as the Autocrypt address.
                        encrypted.Headers.Add(HeaderId.Autocrypt, "addr=" + euser + "; keydata=\r\n " + tmp_id);
                        if (mdn)
                            encrypted.Headers.Add("Disposition-Notification-To", eigen);
                    }

                    encrypted.Add(controlPart);
                    encrypted.Add(content);
                    message2.Body = encrypted;

                    // Datei mit der verschlüsselten Email im Archiv speichern
                    message.WriteTo(Environment.CurrentDirectory + "/archive/out/" + datum3 + ".eml");
                    // The unencrypted message is archived in two folders, named by the same
                    // timestamp as the encrypted files.
                    message.WriteTo(Environment.CurrentDirectory + "/messages/out_mail/" + datum3 + ".eml");

                    // verschlüsselte Datei versenden
                    using (var smtpclient = new SmtpClient())
                    {
                        try
                        {
                            // Connect errors are swallowed; Authenticate on an unconnected client
                            // then throws into the outer catch.
                            smtpclient.Connect(smtp, Convert.ToInt32(eport), SecureSocketOptions.Auto);
                        }
                        catch (Exception) { }
                        smtpclient.Authenticate(euser, epassw);
                        smtpclient.Send(message2);
                        smtpclient.Disconnect(true);
                    }

                    // The plaintext body file is deleted after sending; the encrypted .asc file
                    // stays in out_mail.
                    File.Delete(Environment.CurrentDirectory + "/messages/out_mail/" + datum3 + ".txt");
                }
                else // keine Verschlüsselung
                {
                    // Checks that out_mail exists, even though this branch writes only to
                    // archive/out.
                    if (!Directory.Exists(Environment.CurrentDirectory + "/messages/out_mail"))
                        Directory.CreateDirectory(Environment.CurrentDirectory + "\\messages\\out_mail");

                    sendmail = true;

                    // The archive copy is written before sending, so it exists even when the send
                    // fails.
                    message.WriteTo(Environment.CurrentDirectory + "/archive/out/" + datum3 + ".eml");
                
                    // unverschlüsselte Datei versenden
                    if (sendmail)
                    {
                        using (var smtpclient = new SmtpClient())
                        {
                            try
                            {
                                smtpclient.Connect(smtp, Convert.ToInt32(eport), SecureSocketOptions.Auto);
                            }
                            catch (Exception) { }
                            smtpclient.Authenticate(euser, epassw);

                            try
                            {
                                smtpclient.Send(message);
                            }
                            catch (MailKit.Net.Smtp.SmtpCommandException ex)
                            {
                                // Keeps the text after the first "tion:", which ends the exception
                                // type name. For example "SmtpCommandException: Mailbox
                                // unavailable" followed by the stack trace yields " Mailbox
                                // unavailable" once the next line is applied.
                                var fehler = ex.ToString().Split("tion:")[1];
                                // Keeps only the first line of that text, dropping the stack
                                // trace.
                                fehler = fehler.Split(Environment.NewLine)[0];
                                using (StreamWriter sw = new StreamWriter(Environment.CurrentDirectory + "\\log\\email_versand.log", true, Encoding.Default))
                                {
                                    // A refused send is logged with recipient and subject and does
                                    // not reach the outer message box.
                                    sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim() + " - Versand an Partner " + to.Replace("<", "").Replace(">", "") + " mit dem Betreff " + betreff + " ist fehlgeschlagen:\r\n" + fehler + "\r\n\r\n");
                                }
                            }
                            smtpclient.Disconnect(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The whole exception text is shown; when the timer drives this, the dialog blocks
                // the form until closed.
                MessageBox.Show(ex.ToString());
            }
        }
    }
}
