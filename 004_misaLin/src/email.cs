/*
 * Receives, sorts and files incoming mail for a desktop program. setup reads mailbox rows from the
 * SQLite file at Form1.sqlite_pfad and starts an IdleClient for each active row. sendMail handles
 * one message, identified by a timestamp whose raw copy lies in tmp/eml. Unknown senders get a
 * whitelist row with a code, their mail is parked in Quarantaene with a mailliste row, and
 * CreateMDNMessage sends them a reply that names the code; a later mail whose subject holds the
 * code activates the row and re-runs sendMail on the parked mails. Mail from an active sender is
 * virus-scanned, turned into HTML, has its attachments moved to messages/anhang and is saved by
 * Mailsave as a new .eml. The static timestamp field links these steps, because sendMail sets it
 * and saveHTML and CreateMDNMessage use it to name and delete temporary files, so these calls must
 * not overlap.
 */
using MailKit.Security;
using MailKit;
using System.Text;
using MimeKit.Cryptography;
using MimeKit;
using MailKit.Net.Smtp;
using System.Data.SQLite;
using MailKit.Net.Pop3;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using WindowsFormsMessageBox = System.Windows.Forms.MessageBox;
using System.Threading;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Utilities.IO;
using Org.BouncyCastle.Bcpg;

namespace misaLin
{
    /// <summary>
    /// Static holder for all mail handling; every member shares process-wide state, so only one
    /// message can be processed at a time.
    /// </summary>
    internal static class email
    {        
        /// <summary>
        /// HTML text built up by sendMail: it is reset at the start of each message, gets a From
        /// paragraph appended, and is cleared again after Mailsave has run.
        /// </summary>
        public static string fehler = "";
        public static string webserver = "";
        /// <summary>
        /// Set to the raw X-Envelope-To value of the last message scanned by sendMail, leading
        /// space included.
        /// </summary>
        public static string Ouser = "";
        /// <summary>
        /// Reset to its heading text for each message that reaches the attachment step of sendMail.
        /// </summary>
        public static string anhaengeText = "";
        /// <summary>
        /// Primary key of the whitelist row found for the current sender; it is set only when such
        /// a row exists and keeps its old value otherwise.
        /// </summary>
        public static int whitelistID = 0;
        /// <summary>
        /// Archive password read from the sender's whitelist row; the zip branch of sendMail passes
        /// it to Settings.zip_decrypt and then blanks it.
        /// </summary>
        public static string zippassw = "";

        public static bool fail = false;

        /// <summary>
        /// Name stem of the message being processed. sendMail sets it, and saveHTML,
        /// CreateMDNMessage and the cleanup steps build their tmp paths from it, so it must hold
        /// the current message while they run.
        /// </summary>
        private static string timestamp;



        /// <summary>
        /// Run tasks of the IdleClients in clients, kept in the same order; disconnect waits on
        /// them after telling the clients to exit.
        /// </summary>
        private static List<System.Threading.Tasks.Task> tasks;
        private static List<IdleClient> clients;
        private static MultipartEncrypted entity;

        public static System.Data.Entity.Database db;

        /// <summary>
        /// Starts or restarts the mailbox listeners. The first call creates the task and client
        /// lists; later calls first stop the running clients through disconnect. If the SQLite file
        /// is missing or any error escapes the row loop, the program shows two messages and exits.
        /// </summary>
        public static void setup()

        {
            bool hineingegangen = false;

            try
            {


                // A null list means setup has never run, so there is nothing to stop; otherwise
                // the old listeners are shut down before new ones start for the same rows.
                if (tasks == null)
                {
                    tasks = new List<System.Threading.Tasks.Task>();
                    clients = new List<IdleClient>();
                }
                else
                {
                    disconnect();
                }

                
                // The mailbox settings exist only in this SQLite file; without it the method stops
                // the whole process instead of running with no mailboxes.
                if (!File.Exists(Form1.sqlite_pfad))
                {
                    WindowsFormsMessageBox.Show("Bitte CLient Version starten");
                    WindowsFormsMessageBox.Show("Das Programm wird beendet");
                    Environment.Exit(0);
                }

                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                {


                    conn.Open();
                    // Every row of the email table is read; each row describes one mailbox, with
                    // host, port and credentials.
                    SQLiteCommand selmail = new SQLiteCommand("SELECT * FROM email", conn);
                    SQLiteDataReader reader_selmail = selmail.ExecuteReader();

                    if (reader_selmail.HasRows)
                    {
                        while (reader_selmail.Read())
                        {
                            // Per-row try: a bad or missing column only shows a message, and the
                            // loop goes on with the next row.
                            try
                            {

                                int id = reader_selmail.GetInt32(reader_selmail.GetOrdinal("id"));
                                // The active column is stored as an integer; only the value 1
                                // counts as active, so 0, 2 or any other number leaves the mailbox
                                // unconnected.
                                bool active = reader_selmail.GetInt32(reader_selmail.GetOrdinal("active")) == 1;


                                int partner_id = reader_selmail.GetInt32(reader_selmail.GetOrdinal("partner_id"));
                                string email = reader_selmail.GetString(reader_selmail.GetOrdinal("email"));

                                string imap = reader_selmail.GetString(reader_selmail.GetOrdinal("imap"));
                                int port = reader_selmail.GetInt32(reader_selmail.GetOrdinal("port"));
                                string user = reader_selmail.GetString(reader_selmail.GetOrdinal("user"));
                                string passw = reader_selmail.GetString(reader_selmail.GetOrdinal("passw"));

                                if (active)
                                {
                                    try
                                    {

                                        // The client and its task are appended together, so
                                        // clients[i] and tasks[i] belong to the same mailbox.
                                        IdleClient cli = connect(imap, port, user, passw);
                                        // RunAsync is started but not awaited here; the task runs
                                        // on and is only awaited in disconnect.
                                        System.Threading.Tasks.Task task = cli.RunAsync();
                                        tasks.Add(task);
                                        clients.Add(cli);
                                    }
                                    catch (System.Exception ex)
                                    {
                                        WindowsFormsMessageBox.Show("Fehler beim erstellen der IMAP Verbindung: " + ex.Message.ToString());
                                        if (ex.InnerException != null)
                                        {
                                            WindowsFormsMessageBox.Show(ex.InnerException.ToString());
                                        }
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                WindowsFormsMessageBox.Show("Fehler bei der Datenbankverbindung");
                            }
                        }
                    }
                    reader_selmail.Close();
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the per-row handler, such as an unreadable database, ends
                // the program right after the two messages.
                WindowsFormsMessageBox.Show("Bitte CLient Version starten");
                WindowsFormsMessageBox.Show("Das Programm wird beendet");
                Environment.Exit(0);

                WindowsFormsMessageBox.Show("Fehler " + ex.ToString());
            }
        }

        /// <summary>
        /// Wraps the IdleClient constructor; any constructor error is shown to the user and
        /// rethrown with the same German text, so the caller's catch shows a second message for the
        /// same failure.
        /// </summary>
        private static IdleClient connect(string Host, int Port, string user, string pass)
        {

            try
            {
                // SecureSocketOptions.Auto lets MailKit pick TLS from the port, so plain and SSL
                // ports in the table both work without an extra setting.
                IdleClient client = new IdleClient(Host, Port, SecureSocketOptions.Auto, user, pass);
                return client;
            }
            catch (Exception ex)
            {
                WindowsFormsMessageBox.Show("Fehler beim Verbinden mit dem Postfach" + ex.ToString());
                throw new Exception("Fehler beim Verbinden mit dem Postfach", ex);
            }


        }



        /// <summary>
        /// Stops every listener: all clients are told to exit first, and then each task is waited
        /// on in turn, so the shutdowns run in parallel rather than one after another. An SSL
        /// handshake failure from a task shows a message; any other exception, including a null
        /// list when setup never ran, is ignored.
        /// </summary>
        public static void disconnect()
        {
            try
            {

                foreach (IdleClient client in clients)
                {
                    client.Exit();
                }
                // The clients are removed before the waits, so even if a task throws below, the
                // client list is already empty; the task list then keeps its entries until the
                // next successful call.
                clients.RemoveRange(0, clients.Count);
                foreach (var task in tasks)
                {
                    // GetResult blocks the calling thread until the task has finished and rethrows
                    // its exception unwrapped, which is why a SslHandshakeException can be caught
                    // by its own type.
                    task.GetAwaiter().GetResult();
                }
                tasks.RemoveRange(0, tasks.Count);
            }
            catch (SslHandshakeException se)
            {
                WindowsFormsMessageBox.Show("SSL Handshake Exception ");
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Adds a whitelisted entry for an address given as "Name &lt;addr&gt;" unless a row with
        /// that exact mfrom text already exists. The text between the first '&lt;' and the next
        /// '&gt;' goes into returnpath; an argument with no '&lt;' makes the Split index fail and
        /// the method throws.
        /// </summary>
        private static void InsertWhiteUser(string to)
        {

            String dname = to.Split('<')[1];
            dname = dname.Split('>')[0];
            // The lookup compares the whole original text, display name included, so "A <x@y>" and
            // "x@y" count as different senders.
            String sql = "SELECT * FROM whitelist Where mfrom = @mfrom";


            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad ))
            {

                conn.Open();
                SQLiteCommand countRows = new SQLiteCommand(sql, conn);
                countRows.Parameters.AddWithValue("@mfrom", to);
                SQLiteDataReader cRows = countRows.ExecuteReader();
                // An existing row is left alone; only a missing one leads to the insert on a
                // second connection.
                if (cRows.HasRows)
                {
                    // vorhanden
                }
                else
                {
                    using (SQLiteConnection conn2 = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad ))
                    {

                        conn2.Open();
                        SQLiteCommand cmd = new SQLiteCommand(conn2);

                        // New rows get code 4711 and active 1 at once, so this sender skips the
                        // verification reply in sendMail.
                        SQLiteCommand sql_user = new SQLiteCommand("INSERT INTO whitelist (returnpath,received,mfrom, code,active) Values(@returnpath,'',@mfrom,4711,1)", conn2);
                        sql_user.Parameters.AddWithValue("@returnpath", "Return-Path: " + dname);
                        sql_user.Parameters.AddWithValue("@mfrom", to);
                        SQLiteDataReader result_user = sql_user.ExecuteReader();
                        conn2.Close();
                    }
                }


                cRows.Close();
                conn.Close();
            }
        }


        /// <summary>
        /// Sends a stored .eml back through processing, without the whitelist check. The timestamp
        /// is the file name without ".eml", so "20240101.eml" is processed as timestamp "20240101"
        /// and sendMail expects its raw copy under tmp/eml with that name.
        /// </summary>
        public static void sendMail(string messagePath)
        {
            var fi = new FileInfo(messagePath);
            if (fi.Exists)
            {
                MimeMessage mm = MimeMessage.Load(messagePath);
                string timestamp = fi.Name.Replace(".eml", "");
                sendMail(mm, timestamp, false);
            }
            else
            {
                WindowsFormsMessageBox.Show("Kann die Email an der Position " + messagePath + " nicht finden");
            }
        }


        /// <summary>
        /// Normal entry for newly received mail: the whitelist check is always on.
        /// </summary>
        public static void sendMail(MimeMessage message, string mail_timestamp)
        {
            sendMail(message, mail_timestamp, true);
        }
        /// <summary>
        /// Processes one message in three stages. It first scans the raw copy in tmp/eml for
        /// headers and inline images. Then, if checkWhitelist is set, it looks up or creates the
        /// sender's whitelist row, which may quarantine the mail and send a verification reply.
        /// Finally it quarantines the mail, bounces it, or delivers it to Form1.emails. Recursive
        /// calls with checkWhitelist false release quarantined mails; they overwrite the static
        /// timestamp, which the caller restores.
        /// </summary>
        public static void sendMail(MimeMessage message, string mail_timestamp, bool checkWhitelist)
        {

            misaLin.email.webserver = "";
            misaLin.email.fehler = "";
            // Copied into the static field because saveHTML and CreateMDNMessage take their file
            // names from it rather than from a parameter.
            timestamp = mail_timestamp;
            bool addToWhitelist = false;



            // The image flag is true while the header scan is inside an image part, from its
            // "Content-Type: image" line to the next boundary line.
            bool image = false;
            bool MDN = false;
            bool NDR = false;

            bool autoResponse = false;
            // cidName keeps a Content-Id seen before the image's Content-Type line; bild keeps one
            // seen inside the image part. When an image is decoded, bild wins and cidName is the
            // fallback.
            string cidName = "";
            string bild = "";
            string wl_id = "";
            // Filled only when the sender has to verify: addToWhitelist and wl_id make sure the
            // mail gets a mailliste row and is not delivered.
            int dcode = 0;


            // The three work folders are created on first use, because later steps write into them
            // without checking.
            if (!Directory.Exists(Environment.CurrentDirectory + "/tmp/mail"))
            {
                Directory.CreateDirectory(Environment.CurrentDirectory + "/tmp/mail");
            }
            if (!Directory.Exists(Environment.CurrentDirectory + "/tmp/html"))
            {
                Directory.CreateDirectory(Environment.CurrentDirectory + "/tmp/html");
            }
            if (!Directory.Exists(Environment.CurrentDirectory + "/tmp/image"))
            {
                Directory.CreateDirectory(Environment.CurrentDirectory + "/tmp/image");
            }
            int result = 0;
            bool autoRsp = false;
            string zert = "";
            string returnpath = "";
            string received = "";
            string conID = "";
            string xmail = "";
            string uname = "";
            // The subject, with characters not allowed in Windows file names removed, is used
            // later as the output file name and the mailliste subject; a null subject becomes an
            // empty string.
            string dname = Regex.Replace(message.Subject ?? "", "[\\\\/:*?\"<>|]", "");
            // Angle brackets become spaces and repeated spaces are collapsed, so a From such as
            // "Name <a@b>" turns into "Name a@b " for the underline pass further down.
            string from = message.From.ToString().Replace("  ", " ").Replace("<", " ").Replace(">", " ");
            while (from.Contains("  ")) { from = from.Replace("  ", " "); }

            string heute = ""; 
            bool virusGefunden;
            string filepath; 
            try
            {

                if (!Directory.Exists("" + System.Environment.CurrentDirectory + "/tmp/eml/")) Directory.CreateDirectory(System.Environment.CurrentDirectory + "/tmp/eml/");
                // The header scan reads the raw file that the receiving side stored, not the
                // parsed MimeMessage, because it needs header lines and the base64 text of inline
                // images exactly as they were sent. A missing file throws FileNotFoundException,
                // which the matching catch below ignores silently.
                using (StreamReader sr = new StreamReader(System.Environment.CurrentDirectory + "/tmp/eml/" + timestamp + ".eml"))
                {
                    string line = "";



                    string tmp_image = "";

                    while ((line = sr.ReadLine()) != null)
                    {


                        // Only the first matching branch acts on a line, but the image buffer
                        // check after the chain runs for every line.
                        if (line.StartsWith("X-Envelope-To:"))
                        {

                            xmail = line.Replace("X-Envelope-To:", "");
                            Ouser = xmail;

                        }
                        else if (line.StartsWith("X-RZG-FWD-BY:"))
                        {
                            uname = line.Replace("X-RZG-FWD-BY:", "");
                        }
                        else if (line.StartsWith("Message-ID:"))
                        {
                            // The Message-ID is stored without angle brackets; the brackets are
                            // stripped only when both are present.
                            conID = line.Replace("Message-ID:", "");
                            if (conID.Contains("<") && conID.Contains(">"))
                            {
                                conID = conID.Replace("<", "").Replace(">", "");
                            }



                        }
                        else if (line.StartsWith("Return-Path:")) { returnpath = line; }
                        else if (line.StartsWith("Received:")) { received = line; }
                        else if (line.StartsWith("Date:"))
                        {
                            heute = line.Replace("Date:", "");
                        }
                        else if (line.StartsWith("Content-Type: image"))
                        {
                            // Marks the start of an inline image; its header lines are kept out of
                            // the base64 buffer by the filter below.
                            image = true;
                        }
                        else if (line.StartsWith("------") && image)
                        {
                            try
                            {
                                // A line of six dashes is taken as the next MIME boundary and ends
                                // the image, so all lines gathered since the Content-Type line are
                                // decoded as one base64 block.
                                byte[] data = Convert.FromBase64String(tmp_image);
                                if (bild.Equals(""))
                                {
                                    bild = cidName;
                                    cidName = "";
                                }
                                string imageFolder = Environment.CurrentDirectory + "/tmp/image/";
                                // The name comes from the Content-Id, which is sender-controlled;
                                // GetFullPath resolves any ".." parts so the containment check
                                // below sees the real target.
                                string imagePath = Path.GetFullPath(imageFolder + bild);
                                // An image whose resolved path lies outside tmp/image is skipped
                                // without an error, and its state is still reset below.
                                if (IsInsideFolder(imageFolder, imagePath))
                                {
                                    File.WriteAllBytes(imagePath, data);
                                }
                                // The buffer and names are reset only after a successful decode;
                                // if the base64 is broken, the catch leaves image set, so later
                                // lines keep going into the same buffer.
                                tmp_image = "";
                                image = false;
                                bild = "";
                            }
                            catch (Exception ex)
                            {
                                WindowsFormsMessageBox.Show("Fehler beim Auslesen des Bildes");
                            }
                        }
                        else if (line.StartsWith("Content-Id") && image)
                        {
                            // Takes the text after the first '<' with every '>' removed:
                            // "Content-Id: <img1>" gives "img1". A Content-Id without '<' throws
                            // IndexOutOfRangeException here.
                            string[] s2 = line.Split('<');
                            bild = s2[1].Replace(">", "");
                        }
                        else if (line.StartsWith("Content-Id") && !image)
                        {
                            string[] s2 = line.Split('<');
                            cidName = s2[1].Replace(">", "");
                        }
                        else if (line.Contains("Vielen Dank für Ihre Nachricht") && line.Contains(Form1.euser))
                        {
                            // This detects a reply that quotes the verification text
                            // CreateMDNMessage writes. The address is cut from the fourth
                            // '>'-separated piece of the line, up to its next '<', with the first
                            // four characters dropped, so it depends on the exact HTML layout of
                            // that quoted text.
                            string[] sz= line.Split('>');
                            string[] sz2 = sz[3].Split('<');
                            zert = sz2[0].Substring(4);
                            // The answering address vouches for itself only when it sent the answer,
                            // or its domain's NoReply address did, as CreateMDNMessage does.
                            autoRsp = message.From.Mailboxes.Any(m => m.Address.Equals(zert.Trim(), StringComparison.OrdinalIgnoreCase) || m.Address.Equals("NoReply@" + zert.Split('@').Last(), StringComparison.OrdinalIgnoreCase));

                        }
                        // Runs for every line, including the one that just set the image flag;
                        // that line begins with "Content", so it is filtered out like the other
                        // part headers.
                        if (image)
                        {
                            // Keeps only base64 payload lines: part headers, folded name and
                            // filename parameters, and blank lines are skipped, and each kept line
                            // gets back its CRLF.
                            if (!line.StartsWith("Content") && !line.StartsWith(" name") && !line.StartsWith(" filename") && !line.Equals(""))
                            {

                                tmp_image = tmp_image + line + "\r\n";

                            }

                        }


                    }




                }
                try
                {

                    // result is set to 1 here in every case, so autoResponse below always becomes
                    // true and the verification replies are sent.
                    int nr = 1;
                    result = nr;
                }
                catch (Exception exx)
                {
                    WindowsFormsMessageBox.Show("Konnte das Feld email.autoResponse nicht lesen: " + exx.Message);
                }
                if (result == 1) autoResponse = true;
                // Mail whose Sender is the address it was delivered to, after brackets and spaces
                // are stripped from X-Envelope-To, skips the whitelist logic and only gets a reply
                // with the code text "NoCode".
                if (message.Sender != null && message.Sender.Address == xmail.Trim().Replace("<", "").Replace(">", "").Trim())
                {
                    try
                    {
                        message.WriteTo(String.Format(Environment.CurrentDirectory + "/tmp/mail/{0}.eml", timestamp));
                        // CreateMDNMessage deletes the tmp/eml and tmp/mail files of the current
                        // timestamp after it sends, so the later steps of this message run without
                        // those files.
                        CreateMDNMessage(dname, "NoCode", message.From.ToString(), xmail, Environment.CurrentDirectory + "/tmp/eml/" + timestamp + ".eml", true, false);
                    }
                    catch (Exception ex)
                    {

                    }
                }
                else
                {
                    if (checkWhitelist)
                    {

                        try
                        {
                            bool insertInQuarantine = true;
                            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad ))
                            {
                                // emF is not read again; the lookup below uses the whole trimmed
                                // From text.
                                string[] emF = message.From.ToString().Trim().Split('<');
                                conn.Open();

                                // LIKE with a bound value that has no % or _ works as an equality
                                // test that ignores ASCII case, so "A <X@Y>" matches a stored "a
                                // <x@y>", but a change in display name does not match.
                                SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM whitelist WHERE mfrom Like @mfrom", conn);
                                cmd.Parameters.AddWithValue("@mfrom", message.From.ToString().Trim());
                                SQLiteDataReader reader = cmd.ExecuteReader();
                                // Only the first matching row is read; with duplicate rows for one
                                // sender, the others are ignored.
                                if (reader.HasRows)
                                {

                                    //vorhanden
                                    if (reader.Read())
                                    {
                                        // code is the verification number that was sent to the
                                        // sender; activeCode 0 means the sender has not answered
                                        // with it yet, and 1 means the sender is confirmed.
                                        int code = reader.GetInt32(reader.GetOrdinal("code"));
                                        whitelistID = reader.GetInt32(reader.GetOrdinal("ID"));
                                        int activeCode = reader.GetInt32(reader.GetOrdinal("active"));
                                        int wlID = reader.GetInt32(reader.GetOrdinal("ID"));
                                        zippassw = reader.GetString(reader.GetOrdinal("zippassw"));

                                        // The mdn and ndr columns decide per sender whether a
                                        // display receipt or a bounce is sent after the whitelist
                                        // step.
                                        if (reader.GetInt32(reader.GetOrdinal("mdn")) == 1) { MDN = true; }
                                        if (reader.GetInt32(reader.GetOrdinal("ndr")) == 1) { NDR = true; }
                                        if (activeCode == 0 && autoResponse)
                                        {
                                            // The code counts as confirmed when its decimal digits
                                            // appear anywhere in the subject after the forbidden
                                            // file-name characters are removed; for code 52817,
                                            // the subject "Re: Order - 52817" activates the row.
                                            if (dname.Contains(code.ToString()))
                                            {
                                                // Activation happens on the connection that still
                                                // has the reader open, before the parked mails are
                                                // released, so the recursive sendMail calls already
                                                // see the sender as active.
                                                string updateSQL = "UPDATE whitelist SET active = 1 WHERE ID = " + whitelistID.ToString();
                                                cmd = new SQLiteCommand(updateSQL, conn);
                                                cmd.ExecuteNonQuery();
                                                activeCode = 1;
                                                List<int> deleteids = new List<int>();
                                               

                                                
                                                using (SQLiteConnection conn2 = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad ))
                                                {

                                                    conn2.Open();
                                                    SQLiteCommand cmd2 = new SQLiteCommand(conn2);
                                                    // Every mailliste row of this whitelist entry stands
                                                    // for a mail parked in Quarantaene under its
                                                    // mailname.
                                                    SQLiteCommand newMDN = new SQLiteCommand("SELECT * FROM mailliste WHERE whitelist_id = " + wlID.ToString(), conn2);
                                                    SQLiteDataReader reader1 = newMDN.ExecuteReader();
                                                    if (reader1.HasRows)
                                                    {
                                                        while (reader1.Read())
                                                        {
                                                            try
                                                            {
                                                                int mliste_id= reader1.GetInt32(reader1.GetOrdinal("ID"));
                                                                string mailname = reader1.GetString(reader1.GetOrdinal("mailname"));
                                                                // The stem is the mail name up to its first dot, so
                                                                // "20240101.eml" is copied back to tmp/eml as
                                                                // "20240101.eml" and processed under timestamp
                                                                // "20240101".
                                                                string path1 = mailname.Split('.')[0];
                                                                string mailname1 = Environment.CurrentDirectory + "/Quarantaene/" + mailname;
                                                                if (File.Exists(mailname1))
                                                                {
                                                                    MimeMessage mm = MimeMessage.Load(mailname1);
                                                                    File.Copy(mailname1, Environment.CurrentDirectory + "/tmp/eml/" + path1 + ".eml", true);
                                                                    // The recursive call is made with checkWhitelist
                                                                    // false, so a released mail goes straight to
                                                                    // delivery and cannot be quarantined again.
                                                                    sendMail(mm, path1, false);
                                                                    // The recursive call has replaced the static
                                                                    // timestamp with the released mail's stem; it is
                                                                    // restored so the rest of this message uses its own
                                                                    // file names.
                                                                    timestamp = mail_timestamp;
                                                                    // Rows are only collected here and deleted after
                                                                    // reader1 is closed, so the table is not changed
                                                                    // while it is still being read; a mail whose file is
                                                                    // missing keeps its row.
                                                                    deleteids.Add(mliste_id);
                                                                    File.Delete(mailname1);
                                                                }
                                                                else
                                                                {
                                                                    throw new Exception("Die eml Datei " + mailname + " konnte nicht gefunden werden");
                                                                }
                                                            }
                                                            catch (Exception exc)
                                                            {
                                                                WindowsFormsMessageBox.Show("Das Freigeben der E-Mails eines freigeschalteten Partners ist fehlgeschlagen: " + exc.Message);
                                                            }
                                                        }


                                                    }
                                                    reader1.Close();
                                                    conn2.Close();
                                                }

                                                foreach (var del in deleteids)
                                                {
                                                    using (SQLiteConnection conn2 = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                                                    {
                                                        // The outer reader is closed before the deletes; the
                                                        // reads of code and activeCode later in this branch
                                                        // use local copies, not the reader.
                                                        reader.Close();
                                                        conn2.Open();
                                                        SQLiteCommand cmd2 = new SQLiteCommand(conn2);
                                                        SQLiteCommand delete = new SQLiteCommand("DELETE FROM mailliste Where id = " + del, conn2);
                                                        SQLiteDataReader reader1 = delete.ExecuteReader();
                                                        conn2.Close();
                                                    }
                                                }
                                                
                                            }
                                            else
                                            {
                                                // A wrong or missing code means the mail is parked
                                                // again: it is written to tmp/mail and copied to
                                                // Quarantaene under the timestamp name, and its
                                                // mailliste row is added after the try block through
                                                // addToWhitelist and wl_id.
                                                insertInQuarantine = true;
                                                reader.Close();
                                                conn.Close();
                                                string  id_whitelist = "";
                                                message.WriteTo(String.Format(Environment.CurrentDirectory + "/tmp/mail/{0}.eml", timestamp));

                                                // File.Copy without overwrite throws if a
                                                // quarantined file with this timestamp already
                                                // exists; the outer catch then shows the error and
                                                // the rest of this branch does not run.
                                                File.Copy(String.Format(Environment.CurrentDirectory + "/tmp/mail/{0}.eml", timestamp), String.Format(Environment.CurrentDirectory + "/Quarantaene/{0}.eml", timestamp));



                                                using (SQLiteConnection conn2 = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad ))
                                                {
                                                    try
                                                    {
                                                        reader.Close();
                                                        conn2.Open();
                                                        SQLiteCommand cmd2 = new SQLiteCommand(conn2);

                                                        // The whitelist ID is found again by code; if
                                                        // several rows share the code, the last row read
                                                        // wins.
                                                        SQLiteCommand test = new SQLiteCommand(
                                                            "SELECT ID FROM whitelist WHERE code = " + code.ToString(), conn2);
                                                        SQLiteDataReader reader2 = test.ExecuteReader();

                                                        if (reader2.HasRows) { while (reader2.Read()) { id_whitelist = reader2.GetInt32(reader2.GetOrdinal("id")).ToString(); } }


                                                        conn2.Close();
                                                        System.Threading.Thread.Sleep(1000);
                                                    }
                                                    catch (Exception exx)
                                                    {
                                                        conn2.Close();
                                                    }

                                                    conn2.Close();
                                                }



                                                // These three values carry the sender's entry out of
                                                // the try block, so the mailliste row is written and
                                                // the mail is kept from delivery even if a later
                                                // step fails.
                                                addToWhitelist = true;
                                                wl_id = id_whitelist;
                                                dcode = code;
                                            }

                                        }
                                        //Eintrag vorhanden
                                        if (activeCode == 1)
                                        {
                                            // An active row with code 4711, as written by the
                                            // auto-reply and 4711 paths, gets the current
                                            // Return-Path, Received and From values and a new
                                            // code, so this refresh happens only on the first mail
                                            // from it.
                                            if (code == 4711)
                                            {
                                                reader.Close();
                                                using (SQLiteConnection conn2 = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                                                {

                                                    conn2.Open();
                                                    SQLiteCommand cmd2 = new SQLiteCommand(conn2);
                                                    SQLiteCommand sql_user = new SQLiteCommand("UPDATE whitelist Set returnpath = @returnpath,received = @received,mfrom =@mfrom , code = 0815 WHERE ID = " + wlID.ToString(), conn2);
                                                    sql_user.Parameters.AddWithValue("@returnpath", returnpath.Replace("<", "").Replace(">", ""));
                                                    sql_user.Parameters.AddWithValue("@received", received);
                                                    sql_user.Parameters.AddWithValue("@mfrom", message.From.ToString());
                                                    SQLiteDataReader result_user = sql_user.ExecuteReader();
                                                    conn2.Close();
                                                }
                                            }
                                        }
                                        else if (activeCode == 0 && addToWhitelist)
                                        {
                                            reader.Close();
                                            conn.Close();

                                            try
                                            {
                                                message.WriteTo(String.Format(Environment.CurrentDirectory + "/tmp/mail/{0}.eml", timestamp));

                                            }
                                            catch (Exception exf)
                                            {
                                                WindowsFormsMessageBox.Show(exf.ToString(), "653");
                                            }


                                            // The same code is sent again, so a sender who
                                            // answered without it gets another reply naming it.
                                            if (autoResponse)
                                            {
                                                CreateMDNMessage(dname, code.ToString(), message.From.ToString(), xmail, Environment.CurrentDirectory + "/tmp/eml/" + timestamp + ".eml", true, false);
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    // No row exists for this From. If the mail quotes the
                                    // verification text, the address taken from it is whitelisted
                                    // directly as active, with code 4711, and the mail is
                                    // delivered.
                                    if (autoRsp)
                                    {
                                        using (SQLiteConnection conn2 = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                                        {

                                            conn2.Open();
                                            SQLiteCommand cmd2 = new SQLiteCommand(conn2);
                                            // The stored mfrom is the bare address from the quoted
                                            // text, not the display form, so the LIKE lookup of a
                                            // later mail matches it only if that mail's From text
                                            // is exactly the bare address.
                                            SQLiteCommand sql_user = new SQLiteCommand("INSERT INTO whitelist (returnpath,received,mfrom, code,active, datum) Values(@returnpath,@received,@mfrom,4711,1,@datum) ", conn2);
                                            sql_user.Parameters.AddWithValue("@returnpath", "Return-Path:" + zert);
                                            sql_user.Parameters.AddWithValue("@received", received);
                                            sql_user.Parameters.AddWithValue("@mfrom", zert);
                                            sql_user.Parameters.AddWithValue("@datum", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim().ToString());
                                            SQLiteDataReader result_user = sql_user.ExecuteReader();
                                            conn2.Close();
                                        }

                                    }
                                    else
                                    {
                                        try
                                        {
                                            // GetInt32 excludes its upper bound, so random codes
                                            // lie between 10000 and 99998 and never equal 4711.
                                            int code = RandomNumberGenerator.GetInt32(10000, 99999);
                                            int force = 0;
                                            // A subject that contains 4711 creates the row already
                                            // active with code 4711, so the sender is not asked to
                                            // verify.
                                            if (dname.Contains("4711"))
                                            {
                                                code = 4711;
                                                force = 1;
                                            }

                                            try
                                            {
                                                using (SQLiteConnection conn2 = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                                                {

                                                    conn2.Open();
                                                    SQLiteCommand cmd2 = new SQLiteCommand(conn2);
                                                    // Code and the force flag are built into the SQL as
                                                    // numbers; the text values go in as parameters.
                                                    SQLiteCommand sql_user = new SQLiteCommand("INSERT INTO whitelist (returnpath,received,mfrom, code,active,datum) Values(@returnpath,@received,@mfrom," + code.ToString() + "," + force + ",@datum) ", conn2);
                                                    sql_user.Parameters.AddWithValue("@returnpath", returnpath.Replace("<", "").Replace(">", ""));
                                                    sql_user.Parameters.AddWithValue("@received", received);
                                                    sql_user.Parameters.AddWithValue("@mfrom", message.From.ToString());
                                                    sql_user.Parameters.AddWithValue("@datum", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim().ToString());
                                                    SQLiteDataReader result_user = sql_user.ExecuteReader();
                                                    conn2.Close();
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }

                                            try
                                            {
                                                string id_whitelist = "";
                                                using (SQLiteConnection conn2 = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                                                {

                                                    conn2.Open();
                                                    SQLiteCommand cmd2 = new SQLiteCommand(conn2);

                                                    // The new row is found by its code. Each row with
                                                    // this code gets a mailliste entry for the current
                                                    // mail, and wl_id ends up holding the last of them.
                                                    SQLiteCommand test = new SQLiteCommand(
                                                        "SELECT ID FROM whitelist WHERE code = " + code.ToString(), conn2);
                                                    SQLiteDataReader reader2 = test.ExecuteReader();


                                                    if (reader2.HasRows) { while (reader2.Read()) { id_whitelist = reader2.GetInt32(reader2.GetOrdinal("id")).ToString(); test = new SQLiteCommand("INSERT INTO mailliste (whitelist_id, betreff,datum, mailname, absender, empfaenger) VALUES (" + Convert.ToInt32(id_whitelist).ToString() + ",@betreff,@datum,@mailname,@absender,@empfaenger)", conn2); test.Parameters.AddWithValue("@betreff", dname); test.Parameters.AddWithValue("@datum", heute); test.Parameters.AddWithValue("@mailname", timestamp + ".eml"); test.Parameters.AddWithValue("@absender", message.From.ToString()); test.Parameters.AddWithValue("@empfaenger", xmail); test.ExecuteNonQuery(); wl_id = id_whitelist; } }

                                                    

                                                    reader2.Close();
                                                    conn2.Close();
                                                }
                                            }
                                            catch (Exception exA)
                                            {
                                                WindowsFormsMessageBox.Show("636: " + exA.ToString());
                                            }


                                            // The mail is copied to Quarantaene and the tmp/mail
                                            // copy removed, so the file listed in mailliste is the
                                            // only one left for later release.
                                            message.WriteTo(String.Format(Environment.CurrentDirectory + "/tmp/mail/{0}.eml", timestamp));
                                            File.Copy(String.Format(Environment.CurrentDirectory + "/tmp/mail/{0}.eml", timestamp), String.Format(Environment.CurrentDirectory + "/Quarantaene/{0}.eml", timestamp));
                                            File.Delete(String.Format(Environment.CurrentDirectory + "/tmp/mail/{0}.eml", timestamp));
                                            if (autoResponse)
                                            {
                                                CreateMDNMessage(dname, code.ToString(), message.From.ToString(), xmail, Environment.CurrentDirectory + "/tmp/eml/" + timestamp + ".eml", true, false);
                                            }

                                            // The test means code != 4711. A random code always
                                            // returns here, and the mail stays in quarantine; a
                                            // forced 4711 goes on to delivery below.
                                            if (((code < 4711) || (code > 4711)) && autoResponse)
                                            {
                                                return;
                                            }
                                        }
                                        catch(Exception ex)
                                        {
                                            WindowsFormsMessageBox.Show("Fehler beim erstellen der MDN "+ex.ToString());
                                        }
                                    }

                                    // The reader and connection are closed in this branch and
                                    // again after it; closing them twice has no further effect.
                                    reader.Close();
                                    conn.Close();
                                }
                                reader.Close();
                                conn.Close();
                                conn.Dispose();
                            }
                        }
                        catch (Exception exB)
                        {
                            WindowsFormsMessageBox.Show(exB.ToString(), "826");
                        }
                    }

                }

                // The receipt goes to the original From and names message.To as the recipient that
                // displayed the mail.
                if (MDN)
                {
                    //MDN automatisch senden
                    CreateMDNMessage("Empfangsbestätigung (angezeigt) - " + dname, "MDN", message.From.ToString(), message.To.ToString(), Environment.CurrentDirectory + "/tmp/eml/" + timestamp + ".eml", true, false);
                }
                // With the ndr flag set, the sender gets a bounce text and the method returns at
                // once, so the mail is neither saved nor delivered and its temp files stay in
                // place.
                if (NDR)
                {
                    CreateMDNMessage("Mail delivery failed: returning message to sender", "NDR", message.From.ToString(), message.To.ToString(), Environment.CurrentDirectory + "/tmp/eml/" + timestamp + ".eml", true, false);
                    return;
                }





                // From is split at these characters but not at spaces, so a piece can keep a
                // leading or trailing space; the checks below trim it before they compare.
                string delimstr = "@_-.,\"\'<>";
                char[] delimiter = delimstr.ToCharArray();
                string[] fromsplit = from.Split(delimiter);

                string toBodyText = "";

                // The HTML body is preferred; only if there is none is the text body used for the
                // underline check.
                if (message.HtmlBody != null)
                {
                    toBodyText += message.HtmlBody;
                }
                else if (message.TextBody != null)
                {
                    toBodyText += message.TextBody;
                }
                else
                {
                    // With neither body available, the user is told why; a body that still
                    // contains an ASCII-armored PGP block points to a wrong key.
                    if (message.Body.ToString().Contains("BEGIN PGP MESSAGE"))
                    {
                        WindowsFormsMessageBox.Show(dname + " Kann den Email-Text nicht auslesen da er noch verschlüsselt ist. Überprüfen Sie, ob der Partner das korrekte PGP Zertifikat verwendet");
                    }
                    else
                    {
                        WindowsFormsMessageBox.Show("Kann den Email-Text nicht auslesen");
                    }
                }

                foreach (string froms in fromsplit)
                {
                    if (froms.Length < 5 && froms == fromsplit.Last()) { continue; }
                    // Pieces shorter than 3 characters after trimming, such as a two-letter domain
                    // ending, are never underlined; longer ones are wrapped in <u> where the body
                    // contains them, ignoring case.
                    if (froms.Trim().Length < 3) { continue; }

                    if (toBodyText.ToLower().Contains(froms.ToLower().Trim()))
                    {
                        from = from.Replace(froms, "<u>" + froms + "</u>");
                    }

                }
                // fehler gets the annotated sender, the cleaned Return-Path and the raw Received
                // line as HTML; the delivery branch later clears it again.
                misaLin.email.fehler = misaLin.email.fehler + "<p>From: " + from + " (" + returnpath.Replace("<", "").Replace(">", "") + ") " + received + "</p>\r\n<b>Sicherheitsprüfung:</b>\r\n";

            }
            catch (System.IO.FileNotFoundException)
            {

            }
            catch (Exception ex)
            {
                WindowsFormsMessageBox.Show("Fehler bei " + timestamp + ".eml " + ex.ToString());
            }

            // A sender still waiting for verification: the mail gets its mailliste row and only
            // its temp files are deleted; the copy in Quarantaene stays for release after
            // verification.
            if (addToWhitelist)
            {



                try
                {
                    // wl_id stays empty when no whitelist row matched the code; then no mailliste
                    // row is written, but the temp files are still deleted.
                    if (!wl_id.Equals(""))
                    {
                        using (SQLiteConnection conn2 = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                        {

                            conn2.Open();
                            SQLiteCommand cmd2 = new SQLiteCommand(conn2);

                            // The whitelist ID goes through int parsing before it is placed in the
                            // SQL, so only a number can end up in the statement.
                            cmd2.CommandText = "INSERT INTO mailliste (whitelist_id, betreff, datum, mailname, absender, empfaenger) VALUES (" + Convert.ToInt32(wl_id).ToString() + ",@betreff,@datum,@mailname,@absender,@empfaenger)";
                            cmd2.Parameters.AddWithValue("@betreff", dname);
                            cmd2.Parameters.AddWithValue("@datum", heute);
                            cmd2.Parameters.AddWithValue("@mailname", timestamp + ".eml");
                            cmd2.Parameters.AddWithValue("@absender", message.From.ToString());
                            cmd2.Parameters.AddWithValue("@empfaenger", xmail);
                            cmd2.ExecuteNonQuery();


                            conn2.Close();
                        }
                    }
                }
                catch (Exception exB)
                {
                    WindowsFormsMessageBox.Show("549: " + exB.ToString());
                }

                // These values are locals, so resetting them has no effect outside this call.
                addToWhitelist = false;
                wl_id = "";
                dcode = 0;
                File.Delete(System.Environment.CurrentDirectory + "/tmp/eml/" + timestamp + ".eml");
                File.Delete(System.Environment.CurrentDirectory + "/tmp/html/" + timestamp + ".html");
                File.Delete(System.Environment.CurrentDirectory + "/tmp/html/" + timestamp + "_checked.html");
                File.Delete(System.Environment.CurrentDirectory + "/tmp/mail/" + timestamp + ".eml");

                // fileName plus timestamp is the scratch file written by attachmentToFile and
                // EDI2tempAS2.
                File.Delete(System.Environment.CurrentDirectory + "/tmp/mail/fileName" + timestamp);

            }
            else
            {
                //Mail verarbeiten
                if (xmail == "")
                {
                    // Without an X-Envelope-To header, the recipient is taken from the To header,
                    // which may list several addresses.
                    xmail = message.To.ToString();
                }
                filepath = "";



                // Keeps the text after the first '<' with every '>' removed, so "Name <a@b>"
                // becomes "a@b"; with several recipients, only the first bracketed one is kept.
                if (xmail.Contains('<'))
                    xmail = xmail.Split('<')[1];
                if (xmail.Contains('>'))
                    xmail = xmail.Replace(">", "");

                try
                {


                    // The domain is the part after the first '@'; an address without '@' throws,
                    // and the catch only writes a console line.
                    if (Settings.checkDomain(xmail.Split('@')[1]))
                    {
                        Console.WriteLine("Der Server des Absenders ist in der Blacklist");
                        // result is always 1 here, so this assignment does not run.
                        if (result == 2)
                        {
                            autoResponse = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Absender ist fehlerhaft");
                }

                if (!Directory.Exists(Environment.CurrentDirectory + "/Quarantaene/"))
                {
                    Directory.CreateDirectory(Environment.CurrentDirectory + "/Quarantaene/");
                }

                virusGefunden = false;
                // The message is written out again because the virus scan works on a file, and the
                // checks above may have deleted the earlier copy.
                message.WriteTo(String.Format(Environment.CurrentDirectory + "/tmp/mail/{0}.eml", timestamp));
                // A false result from the scan stops delivery: all images extracted so far, from
                // any message, are deleted along with the temp mail files, and the method returns.
                if (!misaLin.Virenscan.scanFile(Environment.CurrentDirectory + "/tmp/mail/" + String.Format("{0}.eml", timestamp)))

                {
                    virusGefunden = true;
                    WindowsFormsMessageBox.Show("Der Virenscanner hat ein Problem mit der Datei " + timestamp.ToString() + ".eml gefunden. Sie wird gelöscht");
                    foreach (FileInfo img in new DirectoryInfo(Environment.CurrentDirectory + "/tmp/image/").GetFiles()) img.Delete();
                    File.Delete(System.Environment.CurrentDirectory + "/tmp/eml/" + timestamp + ".eml");
                    File.Delete(System.Environment.CurrentDirectory + "/tmp/mail/" + timestamp + ".eml");
                    return;
                }

                String savepath = "" + Form1.emails + "\\";
                // saveHTML writes tmp/html/{timestamp}.html and moves the images the body refers
                // to; the HTML is read back further down, so it must run before that read.
                saveHTML(message, savepath, dname);



                // uname falls back to the recipient and is stripped of brackets like xmail; it is
                // not used later in this method.
                if (uname.Equals(""))
                {
                    uname = xmail;
                }
                if (uname.Contains('<'))
                    uname = uname.Split('<')[1];
                if (uname.Contains('>'))
                    uname = uname.Replace(">", "");

                try
                {
                    DirectoryInfo d2 = new DirectoryInfo(Environment.CurrentDirectory + "/tmp/image/");
                    FileInfo[] Files = d2.GetFiles();

                    bool tmpresult = false;
                    // anhaengeText gets its heading here; attachmentToFile receives the same text
                    // as a parameter.
                    anhaengeText = "Anhaenge Download: \r\n";
                    // Attachments are handled when MIME attachments exist or any extracted inline
                    // images are still in tmp/image.
                    if (message.Attachments.Count() > 0 || Files.Length != 0)
                    {
                        foreach (MimeEntity attachment in message.Attachments)
                        {
                            // An attachment without a Content-Disposition leaves st null, so the
                            // next line throws and the outer catch shows the error; the attachment
                            // loop, the HTML save and the Mailsave call for this mail are then
                            // skipped.
                            string[] st = attachment.ContentDisposition?.FileName.Split('.');
                            string fileType = st[st.Length - 1];
                            // The check uses the text after the last dot as the file extension and
                            // is case-sensitive, so "a.png" is skipped but "a.PNG" is processed.
                            if (fileType.Equals("png")) { continue; }
                            tmpresult = true;


                            // attachmentToFile returns true after any run, even one that showed an
                            // error, so EDI2tempAS2 is called for every attachment that is not a
                            // png.
                            bool success = attachmentToFile(attachment, timestamp, anhaengeText, filepath);
                            if (success)
                            {
                                EDI2tempAS2(attachment, timestamp);
                            }
                            else
                            {


                                virusGefunden = true;
                           

                            }
                        }
                        // Images still in tmp/image were not referenced by the body, because
                        // saveHTML moved those; they are moved beside the mail with the timestamp
                        // as prefix.
                        foreach (FileInfo file in Files)
                        {
                            File.Copy(Environment.CurrentDirectory + "/tmp/image/" + file.Name, Form1.emails + "/" + timestamp + "_" + file.Name);
                            File.Delete(Environment.CurrentDirectory + "/tmp/image/" + file.Name);
                        }
                    }

                    String inhalt = "";
                    String anhaenge = "";
                    String anhaengea = "";
                    // Every file in messages/tempas2 is moved, including any left there by earlier
                    // messages, so the link list can name files from other mails.
                    DirectoryInfo dd = new DirectoryInfo(Environment.CurrentDirectory + "/messages/tempas2/");
                    FileInfo[] tfs = dd.GetFiles();
                    foreach (FileInfo tf in tfs)
                    {

                        DirectoryInfo direc = new DirectoryInfo(Environment.CurrentDirectory + "/messages/anhang/");
                        // A unique name avoids overwriting an earlier attachment with the same
                        // name in messages/anhang.
                        string newFile = GetUniqueFilename(direc, tf.Name);
                        // Move with overwrite set; because of the unique name above, the overwrite
                        // only matters if another file appears between the check and the move.
                        File.Move(tf.FullName, Environment.CurrentDirectory + "\\messages\\anhang\\" + newFile, true);
                        // Each moved file adds an HTML link built from its local path; the list is
                        // later saved as the anhang.html part by Mailsave.
                        anhaengea = anhaengea + newFile + " - <a href=\"" + Environment.CurrentDirectory + "\\messages\\anhang\\" + newFile + "\">" + Environment.CurrentDirectory + "\\messages\\anhang\\" + newFile + "</a><br>";



                        File.Delete(tf.FullName);
                        if (tf.Name.EndsWith(".zip"))
                        {
                            try
                            {
                                // The password comes from the sender's whitelist row and is
                                // cleared after one successful use, so a second zip in the same
                                // mail is unpacked with an empty password.
                                anhaengea += Settings.zip_decrypt(new FileInfo(Environment.CurrentDirectory + "\\messages\\anhang\\" + newFile), zippassw, Environment.CurrentDirectory + "\\messages\\anhang");
                                zippassw = "";
                            }
                            catch (Exception exx)
                            {
                                // An unpack failure is logged, not shown to the user, and the zip
                                // file itself stays linked in the list.
                                using (StreamWriter sw = new StreamWriter(Environment.CurrentDirectory + "\\log\\email.log", true, Encoding.Default))
                                {
                                    sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim() + " - zip-Anhang konnte nicht entpackt werden " + Environment.CurrentDirectory + "\\messages\\anhang\\" + newFile + "\r\n" + exx.ToString());
                                }
                            }
                        }

                    }

                    String tmpdirect=""; String tmp="";
                    // The checked version of the HTML is preferred when it exists; otherwise the
                    // plain one written by saveHTML is read. If neither exists, the reader throws
                    // and the outer catch shows the error.
                    string checkedHtml = System.Environment.CurrentDirectory + "/tmp/html/" + timestamp + (File.Exists(System.Environment.CurrentDirectory + "/tmp/html/" + timestamp + "_checked.html") ? "_checked.html" : ".html");
                    using (StreamReader sr = new StreamReader(checkedHtml))
                    {
                        inhalt = tmp + "<br>" + sr.ReadToEnd();
                    }

                    string mFrom = message.From.ToString();
                    // For a mail that quoted the verification text, the address taken from it is
                    // stored as sender instead of the From header, and the flag and address are
                    // reset afterwards.
                    if (autoRsp)
                    {
                        mFrom = zert;
                        autoRsp = false;
                        zert = "";
                    }

                    // Saves the result as a new .eml with the HTML body and the attachment link
                    // list; CopyTo and attachment2 are passed as empty strings.
                    Mailsave(mFrom, xmail, dname, inhalt, anhaengea, "", "", heute);
                    misaLin.email.fehler = "";
                    misaLin.email.webserver = "";
                }
                catch (Exception exDD) { WindowsFormsMessageBox.Show("Fehler in Nachricht: Anhänge konnten nicht bereitgestellt werden: " + exDD.ToString()); }
                

                // The temp files are deleted even if the attachment step failed; File.Delete does
                // not throw for files that do not exist.
                File.Delete(System.Environment.CurrentDirectory + "/tmp/eml/" + timestamp + ".eml");
                File.Delete(System.Environment.CurrentDirectory + "/tmp/html/" + timestamp + ".html");
                File.Delete(System.Environment.CurrentDirectory + "/tmp/html/" + timestamp + "_checked.html");
                File.Delete(System.Environment.CurrentDirectory + "/tmp/mail/" + timestamp + ".eml");
                File.Delete(System.Environment.CurrentDirectory + "/tmp/mail/fileName" + timestamp);
                misaLin.email.webserver = "";
                return;
            }
        }

        /// <summary>
        /// Builds the HTML view of a message in tmp/html/{timestamp}.html, using the static
        /// timestamp, and runs checkFiles.check on it. Images from tmp/image whose names occur in
        /// the body are moved beside the saved mail with the timestamp as prefix. Any exception
        /// ends the method without a message.
        /// </summary>
        private static void saveHTML(MimeMessage message, string path, string filebetreff)
        {

            try
            {
                // An HTML body keeps the leading space it is appended to; a plain text body
                // replaces the space and has its line breaks turned into <br/>. With no body at
                // all, the file holds a single space.
                string ausgabe = " ";


                if (message.HtmlBody != null)
                {
                    ausgabe += message.HtmlBody.ToString();
                }
                else if (message.TextBody != null)
                {
                    // On Windows, Environment.NewLine is "\r\n", so the second Replace finds
                    // nothing left to replace.
                    ausgabe = message.TextBody.Replace("\r\n", "<br/>").Replace(Environment.NewLine, "<br/>");
                }

              



                // foldernames, count, fullPath and dirName are computed but not used by the rest
                // of this method.
                String[] foldernames = path.Split(Path.DirectorySeparatorChar);
                var count = foldernames.Length;
                var fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
                var dirName = Path.GetFileName(fullPath);

                DirectoryInfo d2 = new DirectoryInfo(Environment.CurrentDirectory + "/tmp/image/");
                FileInfo[] Files = d2.GetFiles();
                foreach (FileInfo file in Files)
                {
                    // A plain substring test on the file name decides whether the body uses an
                    // image: a Content-Id such as "img1" also matches a body that only mentions
                    // "img10".
                    if (ausgabe.Contains(file.Name))
                    {
                        File.Copy(Environment.CurrentDirectory + "/tmp/image/" + file.Name, Form1.emails + "/" + timestamp + "_" + file.Name);
                        File.Delete(Environment.CurrentDirectory + "/tmp/image/" + file.Name);
                    }
                }

                    // Overwrites any earlier HTML for this timestamp and writes UTF-8, so umlauts
                    // from the mail survive into the saved view.
                    StreamWriter sw7aaa = new StreamWriter(System.Environment.CurrentDirectory + "/tmp/html/" + timestamp + ".html", false, Encoding.UTF8);
                    sw7aaa.Write(ausgabe);
                    sw7aaa.Close();
                    // The return value of checkFiles.check is not used here; sendMail later looks
                    // for a _checked.html file next to the plain one.
                    string tmp = checkFiles.check(System.Environment.CurrentDirectory + "/tmp/html/" + timestamp + ".html");

            }
            catch (Exception exz)
            {
            }
        }



        /// <summary>
        /// Writes the attachment's content to the scratch file tmp/mail/fileName{timestamp} and
        /// copies it into messages/tempas2 under the name taken from its Content-Type, made unique.
        /// sendMail later moves all files in tempas2 to messages/anhang.
        /// </summary>
        private static void EDI2tempAS2(MimeEntity attachment, string timestamp)
        {
            try
            {
                // This first name parse is not used further; the copy step below parses the
                // Content-Type again.
                string filename = attachment.ContentType.ToString();



                // File.Create truncates the scratch file, so content left from an earlier
                // attachment of the same message is replaced.
                using (FileStream str = File.Create(System.Environment.CurrentDirectory + "/tmp/mail/fileName" + timestamp))
                {
                    // An attached whole message (message/rfc822) is written out as raw MIME; any
                    // other attachment is decoded from its transfer encoding, for example base64.
                    if (attachment is MessagePart)
                    {
                        MessagePart rfc822 = (MessagePart)attachment;
                        string[] splitter = filename.Split(';');
                        for (int i = 0; i <= splitter.GetUpperBound(0); i++)
                        {
                            // The name is the part after '=' of the last Content-Type segment that
                            // contains "name": for `application/pdf; name="a.pdf"` the segment `
                            // name="a.pdf"` gives `="a.pdf"`, then '=' and '"' become spaces and
                            // the trim leaves "a.pdf".
                            if (splitter[i].ToLower().IndexOf("name") >= 0)
                            {
                                //split 2 & remove quote
                                filename = splitter[i].Substring(splitter[i].IndexOf('=')).Replace('=', ' ').Replace('"', ' ').Trim();
                            }
                        }
                       
                        rfc822.Message.WriteTo(str);


                    }
                    else
                    {
                        // The direct cast throws InvalidCastException for a multipart attachment;
                        // the catch shows the message and the copy step below still runs.
                        MimePart part = (MimePart)attachment;
                        string[] splitter = filename.Split(';');
                        for (int i = 0; i <= splitter.GetUpperBound(0); i++)
                        {
                            if (splitter[i].ToLower().IndexOf("name") >= 0)
                            {
                                //split 2 & remove quote
                                filename = splitter[i].Substring(splitter[i].IndexOf('=')).Replace('=', ' ').Replace('"', ' ').Trim();
                            }
                        }


                        try
                        {
                            
                            // A part without content throws NullReferenceException here, which is
                            // ignored and leaves the scratch file empty.
                            part.Content.DecodeTo(str);
                        }
                        catch (NullReferenceException) { }
                    }
                }


            }
            catch (Exception exz)
            {
                WindowsFormsMessageBox.Show("Fehler beim Umwandeln der Datei: " + exz.Message.ToString());
            }

            try
            {
                string filename = "";
                // The same name rule again; an attachment without a name parameter keeps an empty
                // name, and the file then gets only the directory path as its target.
                string[] splitter = attachment.ContentType.ToString().Split(';');
                for (int i = 0; i <= splitter.GetUpperBound(0); i++)
                {
                    if (splitter[i].ToLower().IndexOf("name") >= 0)
                    {
                        //split 2 & remove quote
                        filename = splitter[i].Substring(splitter[i].IndexOf('=')).Replace('=', ' ').Replace('"', ' ').Trim();
                    }
                }

                if (!Directory.Exists(Environment.CurrentDirectory + "/messages/tempas2"))
                {
                    Directory.CreateDirectory(Environment.CurrentDirectory + "/messages/tempas2");
                }

                DirectoryInfo direc = new DirectoryInfo(Environment.CurrentDirectory + "/messages/tempas2/");


                // GetUniqueFilename adds a number before the extension when the name is taken, so
                // a second "a.pdf" becomes "a1.pdf".
                string targetFile = System.Environment.CurrentDirectory + "/messages/tempas2/" + GetUniqueFilename(direc, filename);
                // The attachment name is sender-controlled; a name that resolves outside tempas2,
                // such as one with "..\", raises an IOException and the file is not copied.
                if (!IsInsideFolder(System.Environment.CurrentDirectory + "/messages/tempas2/", targetFile))
                {
                    throw new IOException("Ungültiger Dateiname: " + filename);
                }
                // Copy without overwrite; the unique name above makes a name clash unlikely, and
                // if one happens the catch shows it.
                File.Copy(System.Environment.CurrentDirectory + "/tmp/mail/fileName" + timestamp, targetFile);
                // Waits one second after the copy before the delete below.
                Thread.Sleep(1000);
                File.Delete("fileName" + timestamp);
            }
            catch (Exception ex)
            {
                WindowsFormsMessageBox.Show("Fehler beim speichern der Nachricht: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Tells whether candidate, after full resolution, lies below baseFolder. Example: base
        /// "C:\app\tmp\image\" and candidate "C:\app\tmp\image\..\x.png" resolves to
        /// "C:\app\tmp\x.png", which does not start with the base, so the result is false.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string candidate)
        {
            // The separator added to the base keeps a sibling folder such as "image2" from
            // counting as inside "image".
            string basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(candidate);
            // The comparison ignores case, matching how Windows paths compare.
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns filename unchanged when it is free in directory, otherwise the first free name
        /// with a counter before the extension: with "r.pdf" and "r1.pdf" taken, it returns
        /// "r2.pdf". The path is formed by plain string concatenation, so directory must have been
        /// created from a path that ends with a separator.
        /// </summary>
        public static string GetUniqueFilename(DirectoryInfo directory, string filename)
        {
            // DirectoryInfo converts to the path string it was created with, so the check is on
            // that text plus the name.
            if (!File.Exists(directory + filename)) return filename;

            int count = 0;
            // The counter is always added to the original name from this FileInfo, not to the last
            // attempt, so names grow to r1, r2 and so on, never r12.
            FileInfo file = new FileInfo(filename);

            while (File.Exists(directory + filename))
            {
                count += 1;

                try
                {
                    // Replace removes every occurrence of the extension text, not only the last
                    // one; with no extension, Replace of an empty string throws and the catch ends
                    // the loop with the name last tried.
                    filename = file.Name.Replace
                        (file.Extension, string.Empty) + count.ToString() + file.Extension;
                }
                catch { count -= 1; break; }
            }

            return filename;
        }

        #region Attachment handling

        /// <summary>
        /// Runs checkFiles.check on tmp/mail/{timestmp} plus the extension of file and copies the
        /// file path it returns into Form1.emails; an empty result means the conversion failed and
        /// the user is told.
        /// </summary>
        private static void saveAttachment(string AS2message, string file, string empfaenger, string timestamp, string timestmp)
        {
            try
            {
                string sourceFileName = checkFiles.check(Environment.CurrentDirectory + "/tmp/mail/" + timestmp + Path.GetExtension(file));
                Console.WriteLine("New FileName: " + sourceFileName);

                if (sourceFileName != "")
                {
                    FileInfo fileInfo = new FileInfo(sourceFileName);
                    File.Copy(sourceFileName, Form1.emails + "/" + fileInfo.Name);
                }

                else WindowsFormsMessageBox.Show("Konnte die Datei nicht konvertieren. Sie wird nicht zum Download bereit gestellt");
            }
            catch (Exception ex)
            {
                WindowsFormsMessageBox.Show("Fehler beim speichern des Anhangs: " + ex.Message.ToString());
            }


        }

        /// <summary>
        /// Writes the attachment to the scratch file tmp/mail/fileName{timestamp}, as raw MIME for
        /// an attached message and decoded for any other part. It returns true in every case,
        /// including after a shown read error; as2mes and partner_as2 are not used.
        /// </summary>
        private static bool attachmentToFile(MimeEntity attachment, string timestamp, string as2mes, string partner_as2)
        {

            // dDatum is a time stamp down to hundredths of a second; it is not used in the rest of
            // this method.
            string dDatum = DateTime.Now.ToString("yyyyMMddHHmmssff");
            string filename = attachment.ContentType.ToString();


            try
            {
                using (FileStream str = File.Create(System.Environment.CurrentDirectory + "/tmp/mail/fileName" + timestamp))
                {
                    if (attachment is MessagePart)
                    {
                        MessagePart rfc822 = (MessagePart)attachment;

                        string[] splitter = filename.Split(';');
                        for (int i = 0; i <= splitter.GetUpperBound(0); i++)
                        {
                            if (splitter[i].ToLower().IndexOf("name") >= 0)
                            {
                                //split 2 & remove quote
                                filename = splitter[i].Substring(splitter[i].IndexOf('=')).Replace('=', ' ').Replace('"', ' ').Trim();
                            }
                        }
                        // WriteTo of an attached message writes it with its own headers, so the
                        // scratch file is a complete .eml.
                        rfc822.Message.WriteTo(str);
                    }
                    else
                    {
                        MimePart part = (MimePart)attachment;
                        string[] splitter = filename.Split(';');
                        for (int i = 0; i <= splitter.GetUpperBound(0); i++)
                        {
                            if (splitter[i].ToLower().IndexOf("name") >= 0)
                            {
                                //split 2 & remove quote
                                filename = splitter[i].Substring(splitter[i].IndexOf('=')).Replace('=', ' ').Replace('"', ' ').Trim();
                            }
                        }
                        try
                        {
                            // Decoding undoes the transfer encoding, so the file holds the
                            // original bytes of the attachment.
                            part.Content.DecodeTo(str);
                        }
                        catch (NullReferenceException) { }
                    }
                }



            }
            catch (Exception ex)
            {
                WindowsFormsMessageBox.Show("Fehler beim lesen des Anhangs: " + ex.Message.ToString());
            }




            return true;
        }



        /// <summary>
        /// Walks a MIME tree depth-first: multiparts recurse into each child in order, attached
        /// messages recurse into their body, and each leaf is written to a log file in the working
        /// directory followed by a separator line. The log is recreated for every leaf, so after
        /// the walk only the last leaf remains.
        /// </summary>
        private static void HandleMimeEntity(MimeEntity entity)
        {
            var multipart = entity as Multipart;

            if (multipart != null)
            {
                for (int i = 0; i < multipart.Count; i++)
                    HandleMimeEntity(multipart[i]);
            }
            else
            {
                var part = entity as MessagePart;
                if (part != null)
                {
                    var message = part.Message;
                    HandleMimeEntity(message.Body);
                }
                else
                {
                    // Anything that is neither a Multipart nor a MessagePart is cast to MimePart;
                    // a leaf of another entity type would make this cast throw.
                    var text = (MimePart)entity;
                    using (StreamWriter sw = new StreamWriter(System.Environment.CurrentDirectory + "\\xxxxxx.log"))
                    {
                        sw.WriteLine(text.ToString());
                        sw.WriteLine("-----------------");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the decrypted body of a message whose body is multipart/encrypted, or the body
        /// unchanged otherwise. The encrypted case decrypts twice: once to write the result as text
        /// to a file in the working directory, and once for the return value.
        /// </summary>
        public static MimeKit.MimeEntity Decrypt(MimeMessage message)
        {
            if (message.Body is MimeKit.Cryptography.MultipartEncrypted)
            {
                var multipart = (MimeKit.Cryptography.MultipartEncrypted)message.Body;
                using (StreamWriter sw = new StreamWriter(System.Environment.CurrentDirectory + "\\mmmmmm.txt"))
                {
                    // MultipartEncrypted.Decrypt with no arguments uses MimeKit's default
                    // cryptography context to find the private key, and throws if no matching key
                    // is available.
                    sw.WriteLine(multipart.Decrypt());
                }
                return multipart.Decrypt();

            }
            else
            {
                return (MimeEntity)message.Body;
            }
        }


        #endregion


        #region check mail header
        /// <summary>
        /// Condenses the message headers into one semicolon-separated summary string of the form
        /// "dkim=..;spf=..;dmark=..;arc=..;spam=..;ip=..;virus=..", which starts from the default
        /// values shown. Authentication headers raise a verdict from none, X-Spam-Flag sets the
        /// spam value, and Received headers supply the last public IP.
        /// </summary>
        private static string checkHeader(MimeMessage message2, bool virusGefunden)
        {
            HeaderList list = message2.Headers;
            // The defaults are placeholders that Replace swaps out; once a value has been
            // replaced, its "none" text is gone, so later headers cannot change it and the first
            // verdict found is kept.
            string returnSumy = "dkim=none;spf=none;dmark=none;arc=none;spam=keine Angabe;ip=;virus=false";
            string ip = "";
            try
            {

                foreach (var header in list)
                {

                    try
                    {
                        // The header name is compared without regard to case, so
                        // "authentication-results" is found too; the non-short-circuit '|' only
                        // means all three comparisons always run.
                        if (header.Field.Trim().ToLower() == "Authentication-Results".ToLower() | header.Field.Trim().ToLower() == "ARC-Authentication-Results".ToLower() | header.Field.Trim().ToLower() == "ARC-Message-Signature".ToLower())
                        {
                            // dkim becomes pass if the value contains "dkim=pass" and failed if it
                            // contains "dkim=failed"; pass is checked first, so a header that
                            // contains both counts as pass. spf and arc follow the same rule on
                            // their own tokens.
                            if (header.Value.Trim().ToLower().Contains("dkim=pass")) { returnSumy = returnSumy.Replace("dkim=none", "dkim=pass"); } else if (header.Value.Trim().ToLower().Contains("dkim=failed")) { returnSumy = returnSumy.Replace("dkim=none", "dkim=failed"); }
                            if (header.Value.Trim().ToLower().Contains("dmarc=pass")) { returnSumy = returnSumy.Replace("dmarc=none", "dmarc=pass"); } else if (header.Value.Trim().ToLower().Contains("dmarc=failed")) { returnSumy = returnSumy.Replace("dmarc=none", "dmarc=failed"); }
                            if (header.Value.Trim().ToLower().Contains("spf=pass")) { returnSumy = returnSumy.Replace("spf=none", "spf=pass"); } else if (header.Value.Trim().ToLower().Contains("spf=failed")) { returnSumy = returnSumy.Replace("spf=none", "spf=failed"); }
                            if (header.Value.Trim().ToLower().Contains("arc=pass")) { returnSumy = returnSumy.Replace("arc=none", "arc=pass"); } else if (header.Value.Trim().ToLower().Contains("arc=failed")) { returnSumy = returnSumy.Replace("arc=none", "arc=failed"); }
                        }
                        else if (header.Field.Trim() == "X-Spam-Flag")
                        {
                            // Any X-Spam-Flag value other than "no", ignoring case, counts as
                            // spam, "YES" included; without the header, the spam value stays at
                            // its default.
                            if (header.Value.Trim().ToLower() == "no")
                            {
                                returnSumy = returnSumy.Replace("spam=keine Angabe", "spam=Nein");
                            }
                            else
                            {
                                returnSumy = returnSumy.Replace("spam=keine Angabe", "spam=Ja");
                            }

                        }
                        else if (header.Field.Trim() == "Received")
                        {
                            try
                            {
                                // The IP is the text inside the first '[' after the first '(' of a
                                // Received value, up to the next ']', as in "from host (host
                                // [a.b.c.d]) by ..."; a value without these brackets throws and is
                                // skipped.
                                string IPStr = header.Value.Trim().Split('(')[1].Split('[')[1].Split(']')[0];
                                // Addresses with these private or loopback prefixes are ignored;
                                // the prefix test is textual, so "172.1" also covers the whole
                                // 172.100 to 172.199 range. Any other address replaces the one
                                // kept before, so the last public hop listed wins.
                                if (IPStr.StartsWith("192.168") || IPStr.StartsWith("172.1") || IPStr.StartsWith("10.") || IPStr.StartsWith("172.2") || IPStr.StartsWith("172.31.") || IPStr.StartsWith("127.0.") || IPStr.StartsWith("192.168") || IPStr.StartsWith("172.1") || IPStr.StartsWith("10.") || IPStr.StartsWith("172.2") || IPStr.StartsWith("172.31.") || IPStr.StartsWith("127.0.")) { }
                                else { ip = IPStr; }
                            }
                            catch (IndexOutOfRangeException)
                            { }
                            catch (Exception)
                            { }
                        }
                    }
                    catch (Exception ex)
                    {
                        WindowsFormsMessageBox.Show(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                WindowsFormsMessageBox.Show(ex.Message);
            }


            // ip is still empty when no Received header gave a public address, and the summary
            // then ends with "ip=;".
            returnSumy = returnSumy.Replace("ip=", "ip=" + ip);


            if (virusGefunden) returnSumy = returnSumy.Replace("virus=false", "virus=true");

            return returnSumy;



        }
        #endregion


        #region Mail transmission

        /// <summary>
        /// Opens a POP3 connection with TLS from the start and logs in. On failure it shows the
        /// error and still returns the client, which may be unconnected or not logged in, so
        /// callers must check its state.
        /// </summary>
        private static Pop3Client connectMail(string ddipop, int popPort, string user, string pw)
        {
            Pop3Client client = new Pop3Client();
            try
            {
                client.Connect(ddipop, popPort, SecureSocketOptions.SslOnConnect);

                client.Authenticate(user, pw);
            }
            catch (Exception ex)
            {
                WindowsFormsMessageBox.Show("Fehler beim verbinden mit dem Pop3 Postfach: " + ex.ToString());
            }
            return client;
        }

        #region MDN-Nachricht manuell senden



        /// <summary>
        /// Builds and sends the reply that names the verification code, or, for the code values
        /// "MDN" and "NDR", a display receipt or a bounce. The original mail is loaded from the
        /// path in Mail and quoted in both an HTML part and a text part, and the public PGP key is
        /// attached when its file exists. It first sends from NoReply at the domain of Form1.euser;
        /// if the server rejects a command, it calls itself once with changeSender set so the
        /// mailbox address itself is the sender.
        /// </summary>
        public static void CreateMDNMessage(string betreff, string code, string from, string to, string Mail, bool firstResponse, bool changeSender)
        {
            try
            {
                bool pgpIsActive = false;
                // Both the text about the key and the key attachment depend only on whether the
                // public key file exists.
                if (File.Exists(Form1.pgppublic))
                {
                    pgpIsActive = true;
                }
                var receipt = new MimeMessage();
                Console.WriteLine("FROM " + from);
                // A From text with brackets is cut to the address inside them: "Name <a@b>" gives
                // "a@b". A text that contains only '>' has no second piece after Split('<'), so it
                // throws.
                if (from.Contains('<') || from.Contains('>'))
                {
                    from = from.Split('<')[1];
                    from = from.Split('>')[0];
                }
                if (changeSender)
                {
                    receipt.From.Add(new MailboxAddress("", Form1.euser));
                }
                else
                {
                    // The domain is the part after the first '@' of the mailbox user, so with a
                    // user "a@b" the sender is "NoReply@b"; a user without '@' throws and ends in
                    // the general catch.
                    receipt.From.Add(new MailboxAddress("", "NoReply@" + Form1.euser.Split('@')[1]));
                }

                receipt.To.Add(new MailboxAddress("", from));
                // Both branches build the same subject; firstResponse only changes the body text
                // further down.
                if (firstResponse)
                {
                    receipt.Subject = betreff + " - Authentifizierungscode " + code + " - bitte bei Ihrer Rückmeldung mit angeben";
                }
                else
                {
                    receipt.Subject = betreff + " - Authentifizierungscode " + code + " - bitte bei Ihrer Rückmeldung mit angeben";
                }
                Console.WriteLine("Speicherort Mail " + Mail);
                // The original is read back from disk; a missing file throws
                // FileNotFoundException, which is an IOException and is written to
                // email_versand.log.
                MimeMessage message = MimeMessage.Load(Mail);

                string str = "";
                // The code argument doubles as the mode: "NDR" and "MDN" pick fixed texts, and any
                // other value is put into the verification text as the code the sender must send
                // back.
                if (code.Equals("NDR"))
                {
                    str = "The original message was received at " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim() + " <br> ---- - The following addresses had permanent fatal errors ----- " + to + "-----<br><br>Transcript of session follows---- <br>>>> RCPT To:" + to + "<br><<< 550 " + to + "... User unknown<br>550 " + to + " ... User unknown<br><br>--- Below this line is a copy of the message.<br><br><br>";
                    str += "Ihre Nachricht an uns:";
                }
                else if (code.Equals("MDN"))
                {
                    str = "Dies ist eine Empfangsbestätigung für eine Nachricht, die Sie an folgenden Empfänger gesendet haben: <u>" + to + "</u><br><br> [English] This is a Return Receipt for the mail that you sent to: <u>" + to + "</u><br><br>Beachten Sie: Diese Empfangsbestätigung sagt nur aus, dass die Nachricht am Computer des Empfängers angezeigt wurde. Es gibt keine Garantie, dass der Empfänger die Nachrichteninhalte gelesen hat.<br><br> [English] Note: This Return Receipt only acknowledges that the message was displayed on the recipients computer. There is no guarantee that the recipient has read the message contents.<br><br><br>";
                    str += "Ihre Nachricht an uns:";
                }
                else
                {
                    if (firstResponse)
                    {
                        str = "Vielen Dank für Ihre Nachricht:<br><br>From: " + from.Replace("<", "").Replace(">", "") + "<br>To: " + to.Replace("<", "").Replace(">", "") + "<br>Subject: " + betreff + "<br>Date: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim() + "<br><br><b>Wir verwenden \"rentarix\" für die automatische Verifikation Ihrer E-Mail-Adresse " + from.Replace("<", "").Replace(">", "") + ".</b><br><br>Dazu ist es einmalig erforderlich, entweder diese E-Mail an unsere Adresse" + to.Replace("<", "").Replace(">", "") + " weiterzuleiten, oder die ursprüngliche E-Mail unter Angabe des Authentifizierungscodes (" + code + ") im Betreff nochmal an uns zu senden.<br><br>";
                        if (pgpIsActive) str += "Außerdem stellen wir Ihnen anliegend unseren öffentlichen PGP-Verschlüsselungs-Key zur Verfügung. Bitte senden Sie uns Ihre E-Mails, insbesondere wenn sie vertrauliche oder persönliche Daten enthalten, zukünfig ausschliesslich verschlüsselt zu. Die Verifikation zur Registrierung Ihrer E-Mail-Adresse senden Sie bitte noch unverschlüsselt. <br><br>";
                        str += "Vielen Dank für Ihr Verständnis und Ihren Beitrag, E-Mails ein Stück sicherer zu machen.<br>Ihre lanrera GmbH<br><br><br>Ihre Nachricht an uns:";
                    }
                    else
                    {
                        str = "Vielen Dank für Ihre Nachricht:<br><br>From: " + from.Replace("<", "").Replace(">", "") + "<br>To: " + to.Replace("<", "").Replace(">", "") + "<br>Subject: " + betreff + "<br>Date: " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim() + "<br><br><b>Wir verwenden \"rentarix\" für die automatische Verifikation Ihrer E-Mail-Adresse " + from.Replace("<", "").Replace(">", "") + ".</b><br><br>Die Bestätigung der Korrektheit Ihrer E-Mail-Adresse ist nur einmalig erforderlich. Leiten Sie dazu diese E-Mail an unsere Adresse " + to.Replace("<", "").Replace(">", "") + " weiter oder senden Sie uns die ursprüngliche E-Mail nochmal zu.<br><br><b>Bitte beachten Sie, dass dabei die Angabe des Authentifizierungscodes (" + code + ") im Betreff zwingend erforderlich ist.</b><br><br>";
                        if (pgpIsActive) str += "Außerdem stellen wir Ihnen anliegend unseren öffentlichen PGP-Verschlüsselungs-Key zur Verfügung. Bitte senden Sie uns Ihre E-Mails, insbesondere wenn sie vertrauliche oder persönliche Daten enthalten, zukünfig ausschliesslich verschlüsselt zu. Die Verifikation zur Registrierung Ihrer E-Mail-Adresse senden Sie bitte noch unverschlüsselt.<br><br>";
                        str += "Vielen Dank für Ihr Verständnis und Ihren Beitrag, E-Mails ein Stück sicherer zu machen.<br>Ihre lanrera GmbH<br><br><br>Ihre Nachricht an uns:";


                    }

                }
                // HtmlBody or TextBody can be null; string concatenation treats null as empty, so
                // the part then holds only the reply text.
                var text = new TextPart("html") { Text = str + "<br>" + message.HtmlBody };
                var text1 = new TextPart("text") { Text = str + "<br>" + message.TextBody };
                // Both parts sit side by side in multipart/mixed, not as alternatives, so mail
                // clients may show the reply twice, once as HTML and once as text.
                var multipart = new Multipart("mixed");
                multipart.Add(text);
                multipart.Add(text1);
                if (pgpIsActive)
                {
                    // The key file is opened as a stream for the attachment and read when the
                    // message is written out by Send.
                    MimePart attachment = new MimePart("application", "pgp-keys")
                    {
                        Content = new MimeContent(File.OpenRead(Form1.pgppublic), ContentEncoding.Default),
                        ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                        ContentDescription = "OpenPGP public key/",
                        ContentTransferEncoding = ContentEncoding.QuotedPrintable,
                        FileName = Path.GetFileName(Form1.pgppublic)
                    };

                    multipart.Add(attachment);
                }
                receipt.Body = multipart;

                // The secret key is loaded when both key files exist; the returned key is not used
                // by the rest of this method.
                if (pgpIsActive && File.Exists(Form1.pgpprivate))
                {
                    PgpSecretKey pgpSec = GetPgpSecretKey(Form1.pgpprivate, Form1.pgppassw);
                }

                using (var client = new SmtpClient())
                {

                    try
                    {
                        // A failed connect is ignored here; Authenticate on the unconnected client
                        // then throws, and that error reaches one of the catches below.
                        client.Connect(Form1.smtp, Convert.ToInt32(Form1.eport), SecureSocketOptions.Auto);
                    }
                    catch (Exception ex) { }
                    client.Authenticate(Form1.euser, Form1.epassw);
                    client.Send(receipt);
                    client.Disconnect(true);

                }
                // Shown once per program run: only a test subject sent with code 4711 while
                // Form1.testkz is false shows the message and sets the flag.
                if ((betreff.Contains("Verbindungstest") && code.Equals("4711")) && !Form1.testkz)
                {
                    WindowsFormsMessageBox.Show("E-Mail wurde versendet, in wenigen Augenblicken können Sie die Anzeige über den Aktualisieren Button neu laden und die Testnachricht abrufen");
                    Form1.testkz = true;
                }
                // Cleanup uses the static timestamp set by sendMail, not the Mail path, so it
                // deletes the temp files of the message being processed; any later step that
                // reloads tmp/eml for this timestamp will not find the file.
                File.Delete(System.Environment.CurrentDirectory + "/tmp/eml/" + timestamp + ".eml");
                File.Delete(System.Environment.CurrentDirectory + "/tmp/html/" + timestamp + ".html");
                File.Delete(System.Environment.CurrentDirectory + "/tmp/html/" + timestamp + "_checked.html");

                File.Delete(System.Environment.CurrentDirectory + "/tmp/mail/" + timestamp + ".eml");
                File.Delete(System.Environment.CurrentDirectory + "/tmp/mail/fileName" + timestamp);
            }
            catch (System.IO.IOException exdd)
            {
                // IOExceptions, which include a missing original mail, are only logged; the user
                // gets no message.
                using (StreamWriter sw = new StreamWriter(System.Environment.CurrentDirectory + "\\log\\email_versand.log", true, Encoding.Default))
                {
                    sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim() + " - Versand an Partner " + from.Replace("<", "").Replace(">", "") + " mit dem Betreff " + betreff + " ist fehlgeschlagen\r\n" + exdd.ToString());
                }
            }
            catch (MailKit.Net.Smtp.SmtpCommandException exd)
            {
                // The first rejection retries with the mailbox address as sender; the retry passes
                // the from value already stripped of brackets and leads to at most one more
                // attempt.
                if (!changeSender)
                {
                    CreateMDNMessage(betreff, code, from, to, Mail, firstResponse, true);
                }
                else
                {

                    // The log line takes the text after the first "tion:" in the exception text,
                    // which normally follows the exception type name, and keeps only its first
                    // line.
                    string msg = exd.ToString().Split("tion:")[1];
                    msg = msg.Split(Environment.NewLine)[0];
                    using (StreamWriter sw = new StreamWriter(System.Environment.CurrentDirectory + "\\log\\email_versand.log", true, Encoding.Default))
                    {
                        sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim() + " - Versand an Partner " + from.Replace("<", "").Replace(">", "") + " mit dem Betreff " + betreff + " ist fehlgeschlagen:\r\n" + msg + "\r\n\r\n");
                    }

                }

            }
            catch (System.Net.Mail.SmtpException ex)
            {
                // This catch handles the System.Net.Mail type, not MailKit's; errors from the
                // MailKit client used above arrive in the other catches.
                using (StreamWriter sw = new StreamWriter(System.Environment.CurrentDirectory + "\\log\\email_versand.log", true, Encoding.Default))
                {
                    sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim() + " - Versand an Partner " + from.Replace("<", "").Replace(">", "") + " mit dem Betreff " + betreff + " ist fehlgeschlagen\r\n" + ex.ToString());
                }
                WindowsFormsMessageBox.Show("Beim Versand ist ein Fehler aufgetreten. Beachten Sie die email_versand.log");
            }
            catch (Exception exc)
            {
                // Every other error, including a failed login after a failed connect, is shown
                // together with the hint to check the mail settings.
                WindowsFormsMessageBox.Show("Überprüfen Sie die hinterlegten EMail-Einstellungen \r\n\r\n\r\nMailFehler :" + exc.ToString());
            }

        }



        //https://github.com/jstedfast/MailKit/blob/master/Documentation/Examples/OpenPgpExamples.cs
        private static PgpPrivateKey FindSecretKey(PgpSecretKeyRingBundle pgpSec, long keyId, char[] pass)
        {
            // Looks up the secret key with the given ID in the bundle and returns null if it is
            // not there, so a caller can try several IDs; a wrong passphrase makes
            // ExtractPrivateKey throw.
            PgpSecretKey pgpSecKey = pgpSec.GetSecretKey(keyId);

            if (pgpSecKey == null)
                return null;

            return pgpSecKey.ExtractPrivateKey(pass);
        }
        /// <summary>
        /// Reads an ASCII-armored public key file and returns the first public key of the first key
        /// ring, normally the primary key. The armor is removed while reading, the bytes are parsed
        /// as a key ring bundle, and a file with no ring throws InvalidOperationException; PGP and
        /// IO errors are written to the console and rethrown.
        /// </summary>
        public static PgpPublicKey GetPgpPubKey(string publicKeyFilePath)
        {
            using (Stream keyIn = File.OpenRead(publicKeyFilePath))
            using (ArmoredInputStream armoredStream = new ArmoredInputStream(keyIn))
            {
                try
                {
                    // The whole de-armored key is read into memory first, so the bundle is parsed
                    // from a separate memory stream once the file has been read.
                    byte[] keyBytes = Streams.ReadAll(armoredStream);

                    using (Stream memoryStream = new MemoryStream(keyBytes))
                    {
                        PgpPublicKeyRingBundle pgpPub = new PgpPublicKeyRingBundle(memoryStream);

                        // With several rings in the file, only the first is used, and the others
                        // are ignored.
                        PgpPublicKeyRing keyRing = pgpPub.GetKeyRings().OfType<PgpPublicKeyRing>().FirstOrDefault();

                        if (keyRing != null)
                        {
                            return keyRing.GetPublicKeys().OfType<PgpPublicKey>().FirstOrDefault();
                        }
                        else
                        {
                            throw new InvalidOperationException("No public key ring found in the specified key file.");
                        }
                    }
                }
                catch (PgpException e)
                {
                    Console.WriteLine("Error reading the key file: " + e.Message);
                    throw;
                }
                catch (IOException ex)
                {
                    Console.WriteLine("IO error reading the key file: " + ex.Message);
                    throw;
                }
            }
        }
        /// <summary>
        /// Opens a secret key file, armored or binary, since GetDecoderStream detects the format,
        /// reads one secret key ring, takes its first secret key and decrypts it with the
        /// passphrase, where null counts as an empty passphrase. Any error is written to the
        /// console and rethrown.
        /// </summary>
        public static PgpPrivateKey GetPgpPrivateKey(string privateKeyFilePath, string passphrase)
        {
            try
            {
                using (FileStream privateKeyFile = new FileStream(privateKeyFilePath, FileMode.Open))
                {
                    PgpSecretKeyRing privateKeyRing = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(privateKeyFile));
                    // GetSecretKey without an ID returns the first secret key of the ring,
                    // normally the master key, not a subkey meant for encryption.
                    PgpSecretKey secretKey = privateKeyRing.GetSecretKey();

                    // Decrypt the private key using the provided passphrase
                    PgpPrivateKey privateKey = secretKey.ExtractPrivateKey((passphrase ?? "").ToCharArray());

                    return privateKey;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading PGP private key from file: " + ex.Message);
                throw; // Propagate the exception for better handling
            }
        }

        /// <summary>
        /// Like GetPgpPrivateKey, but returns the first secret key still locked, so passphrase is
        /// not used and a wrong passphrase causes no error here.
        /// </summary>
        public static PgpSecretKey GetPgpSecretKey(string privateKeyFilePath, string passphrase)
        {
            try
            {
                using (FileStream privateKeyFile = new FileStream(privateKeyFilePath, FileMode.Open))
                {
                    PgpSecretKeyRing privateKeyRing = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(privateKeyFile));
                    PgpSecretKey secretKey = privateKeyRing.GetSecretKey();

                    return secretKey;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading PGP private key from file: " + ex.Message);
                throw; // Propagate the exception for better handling
            }
        }
        #endregion

        #endregion









        /// <summary>
        /// Saves a processed mail as a new read-only .eml in Form1.emails, or in an emls folder
        /// under the working directory if that setting is empty, and records it in the eml table.
        /// The file name is the subject made unique, and the file is a hand-built multipart message
        /// whose first part holds Body as HTML and, when attachment is not empty, a base64 part
        /// named anhang.html. A database error is shown and writing the file still goes on; file
        /// errors are only logged.
        /// </summary>
        private static void Mailsave(string Absender, string Empfaenger, string Betreff, string Body, string attachment, string CopyTo, string attachment2, string maildate)
        {
            string folder = Form1.emails;
            // The subject is already free of characters not allowed in file names, but an empty
            // subject gives the file name ".eml".
            string file = Betreff + ".eml";
            if (folder.Equals(""))
            {
                if (!Directory.Exists(System.Environment.CurrentDirectory + "\\emls\\"))
                {
                    Directory.CreateDirectory(System.Environment.CurrentDirectory + "\\emls\\");
                }
                folder = System.Environment.CurrentDirectory + "\\emls\\";
            }

            DirectoryInfo direc = new DirectoryInfo(folder + "\\");
            // The trailing backslash added to the folder is needed because GetUniqueFilename joins
            // directory and name by plain concatenation.
            file = GetUniqueFilename(direc, file);
            try
            {
                // This insert uses a fixed database file name relative to the working directory,
                // not the path in Form1.sqlite_pfad used by the rest of this class.
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=rentarix.sqlite"))
                {


                    conn.Open();
                    SQLiteCommand cmd = new SQLiteCommand(conn);
                    SQLiteCommand sql_user = new SQLiteCommand("INSERT INTO eml (betreff,von,an, datum,maildate) VALUES(@betreff,@von,@an,@datum,@maildate)", conn);
                    // The stored subject is the unique file name without its four-character ".eml"
                    // suffix, so a second mail "Offer" is stored as "Offer1".
                    sql_user.Parameters.AddWithValue("@betreff", file.Substring(0, file.Length - 4));
                    sql_user.Parameters.AddWithValue("@von", Absender);
                    sql_user.Parameters.AddWithValue("@an", Empfaenger);
                    sql_user.Parameters.AddWithValue("@datum", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim());
                    sql_user.Parameters.AddWithValue("@maildate", maildate);
                    SQLiteDataReader result_user = sql_user.ExecuteReader();

                    conn.Close();
                }
            }
            catch (Exception exd)
            {
                WindowsFormsMessageBox.Show(exd.ToString());
            }
            var dF = folder + "\\" + file;


            try
            {
                // The name was just made unique, so this delete only acts if a file with that name
                // appears between the two steps.
                if (File.Exists(dF))
                {
                    File.Delete(dF);
                }
            }
            catch (Exception exf)
            {
                using (StreamWriter sw = new StreamWriter(System.Environment.CurrentDirectory + "\\log\\email.log", true, Encoding.Default))
                {
                    sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim() + " - Fehler in functions 1 " + exf.ToString());
                }
            }
            try
            {
                // The writer appends; since the file was deleted above, it starts empty anyway.
                using (StreamWriter sw = new StreamWriter(dF, true, Encoding.UTF8))
                {
                    // The boundary gets a random number from 10000 to 99999; Next excludes its
                    // upper bound.
                    var number = new Random().Next(10000, 100000);

                    sw.WriteLine("Return-Path: " + Absender);
                    // The header lines are written with WriteLine, so line breaks follow
                    // Environment.NewLine, which is CRLF on Windows.
                    sw.WriteLine("Content-Type: multipart/mixed; boundary=\"__=_Part_Boundary_" + number + "\"");
                    sw.WriteLine("MIME-Version: 1.0");
                    sw.WriteLine("From: " + Absender);
                    sw.WriteLine("Subject: " + Betreff);
                    sw.WriteLine("To: " + Empfaenger);
                    // A CC header is always written, and it is empty when CopyTo is empty;
                    // HTML-escaped angle brackets are turned back into real ones.
                    sw.WriteLine("CC: " + CopyTo.Replace("&lt;", "<").Replace("&gt;", ">"));
                    // The Date header is the time of saving, in an RFC 5322 style format with the
                    // invariant culture so day and month names stay English; the original mail
                    // date goes only into the database.
                    sw.WriteLine("Date: " + System.DateTime.Now.ToString("ddd, dd MMM yyyy HH:mm:ss K", CultureInfo.InvariantCulture));
                    sw.WriteLine("");
                    sw.WriteLine("This is a multi-part message in MIME format.");
                    sw.WriteLine("");
                    sw.WriteLine("--__=_Part_Boundary_" + number);
                    sw.WriteLine("Content-Type: text/html; charset=\"utf-8\"");
                    sw.WriteLine("Content-Transfer-Encoding: quoted-printable");
                    sw.WriteLine("");
                    // Body is written raw even though its header says quoted-printable, so a mail
                    // reader may change "=" sequences in the HTML when it decodes them.
                    sw.WriteLine(Body);
                    // The closing boundary is written only together with the attachment part;
                    // without attachment links, the multipart has no closing delimiter.
                    if (!attachment.Equals(""))
                    {
                        sw.WriteLine("");
                        sw.WriteLine("");
                        sw.WriteLine("");
                        sw.WriteLine("--__=_Part_Boundary_" + number);
                        sw.WriteLine("Content-Transfer-Encoding: base64");
                        sw.WriteLine("Content-Type: application/octet-stream; name=\"anhang.html\"");
                        sw.WriteLine("Content-Disposition: inline; filename=\"anhang.html\"");
                        sw.WriteLine("");
                        sw.WriteLine(Base64Encode(attachment));
                        sw.WriteLine("");
                        sw.WriteLine("--__=_Part_Boundary_" + number + "--");
                    }
                    // The read-only flag is set while the writer is still open; writes still go
                    // through because the handle was opened before, and the flag only blocks later
                    // changes and deletes.
                    File.SetAttributes(dF, FileAttributes.ReadOnly);
                }
                // Each saved file gets one line in email.log with its full path.
                using (StreamWriter sw = new StreamWriter(System.Environment.CurrentDirectory + "\\log\\email.log", true, Encoding.Default))
                {

                    sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim() + " - Datei konvertiert " + dF);

                }
            }
            catch (Exception exff)
            {
                using (StreamWriter sw = new StreamWriter(System.Environment.CurrentDirectory + "\\log\\email.log", true, Encoding.Default))
                {

                    sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim() + " - Fehler in functions 2 " + exff.ToString());

                }
            }
        }
        #region bas64 encode
        /// <summary>
        /// base64 encoder string
        /// </summary>
        /// <param name="plainText">string to return base64 string for</param>
        /// <returns>base64 encoded string</returns>
        public static string Base64Encode(string plainText)
        {
            // Encodes the text as UTF-8 and then as base64: "ab" becomes the bytes 0x61 0x62 and
            // then "YWI=". Umlauts take two bytes each before encoding.
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        #endregion
    }


}
