using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using HtmlAgilityPack;
using MimeKit;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace rentarix_User_Version
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Id of the message last opened through mailExternOeffnen, taken from the row's Tag. Every
        /// einlesen run selects the row whose id equals this value, so the opened message stays
        /// highlighted after the reload that follows opening it.
        /// </summary>
        public static int merk = 0;
        /// <summary>
        /// When false, a left click first clears every checkbox and then checks only the clicked
        /// row, so a single row stays checked. It is read from config.ini by confUeberpruefen and
        /// changed by the Datei menu toggle, which also writes it back.
        /// </summary>
        public static bool markieren = true;
        /// <summary>
        /// Read only at the end of ascKonverter: when true, the saved PDF is opened with the shell
        /// after a pause. It is cleared only when config.ini has a pdf_öffnen line containing the
        /// word false; no handler in this form sets it.
        /// </summary>
        public static bool pdf_öffnen = true;
        public static string version = "01.1.025";
        /// <summary>
        /// Built once when the type is initialised, from the process working directory rather than
        /// the executable folder. Starting the program from another folder therefore makes it look
        /// for config.ini there, and exit if that file is missing.
        /// </summary>
        public static string configPath = Environment.CurrentDirectory + "\\config.ini";
        /// <summary>
        /// Folder holding the .eml files. Each message's file is this folder plus the message's
        /// betreff value plus .eml, so every lookup of a file depends on the folder and the betreff
        /// text together.
        /// </summary>
        public static string emails = "";
        /// <summary>
        /// Target folder for the PDFs that ascKonverter writes, and the folder whose files the junk
        /// cleanup deletes after confirmation. It comes from config.ini, falls back to Incoming
        /// under the working directory, or is derived from server_path.
        /// </summary>
        public static string xrechnungen = "";

        /// <summary>
        /// The four credential fields are filled from the text after '=' in config lines whose text
        /// contains dbport, database, username or password. confUeberpruefen joins them into
        /// connString as its last step.
        /// </summary>
        public static string port;
        public static string database;
        public static string username;
        public static string password;
        public static string connString;

        public static bool mariadb = false;
        public static bool mysql = false;
        /// <summary>
        /// Set from a sqlite_pfad line, then replaced with server_path plus \\zb.sqlite whenever a
        /// server_path line is read later in the same pass.
        /// </summary>
        public static string sqlite_pfad = "";

        /// <summary>
        /// Root of the main installation. The SQLite database, the emls and Incoming folders, the
        /// attachment folder messages\\anhang and the converter executable used for attachments are
        /// all resolved beneath it, so an empty or wrong value breaks loading, previews and
        /// conversion together.
        /// </summary>
        public static string server_path;
        public static bool testkz = false;


        /// <summary>
        /// Collects the decoded HTML of attachment index parts found by the two-argument
        /// SucheAnhaenge. ListFiles turns this text into listBox1 entries. Only the preview handler
        /// clears it; every other path appends to whatever it already holds.
        /// </summary>
        public static string anhangliste = "";



        /// <summary>
        /// The order of steps matters. The lock file is written first. Then the designer controls
        /// are created, because confUeberpruefen sets menu checks. Then config values are written
        /// back and reread, and only after that does einlesen use server_path to open the database.
        /// </summary>
        public Form1()
        {
            // The lock file holds a timestamp to hundredths of a second and is written to the
            // working directory. The exit menu, the form-closing handler and the missing-config
            // path all delete it again.
            using (StreamWriter sw = new StreamWriter("basics.lck"))
            {
               sw.WriteLine(DateTime.Now.ToString("yyyyMMddHHmmssff"));
            }

            InitializeComponent();

            listmessage.Focus();
            // Writes the current static value into every config line containing sqlite_pfad. On
            // first construction that value is the field initializer, so the stored entry is
            // replaced before confUeberpruefen reads the file; a later server_path line recomputes
            // it.
            configBearbeiten(sqlite_pfad, "sqlite_pfad");
            configBearbeiten(emails, "emails");//Ruft die Methode configBearbeiten() auf und schreibt die Variable emails in die config.ini
            configBearbeiten(xrechnungen, "xrechnungen");//Ruft die Methode configBearbeiten() auf und schreibt die Variable xrechnungen in die config.ini
            confUeberpruefen();//Ruft die Methode confUeberpruefen auf, um die Konfigurationsdatei zu prüfen und die emails und xrechnungen zu den aus der config.ini gelesenen, abhängig vom Vorhandensein der Verzeichnisse, anzupassen

            try
            {
                // Throws DirectoryNotFoundException while tmp does not exist yet. It also fails on
                // a file that is in use. In either case the catch below only shows a hint, and the
                // startup goes on to fill the list.
                string[] dateien = Directory.GetFiles(Environment.CurrentDirectory + "\\tmp");
                foreach (string idatei in dateien)//Alle Dateien auslesen und durchgehen
                {
                    FileInfo datei = new FileInfo(idatei);
                    // The read-only flag is cleared first because File.Delete refuses read-only
                    // files. The copies that korrigiereAnhaenge creates can inherit that flag from
                    // their source.
                    datei.IsReadOnly = false;
                    File.Delete(idatei);//Datei in dem Verzeichnis löschen
                }
            }
            catch
            {
                MessageBox.Show("Fehler beim Leeren des tmp -Verzeichnisses. Bitte per Menü Junk-Dateien löschen.");
                //Wahrscheinlich müssen erst Emails geholt werden, bevor dieses Verzeichnis existiert
            }

            try
            {
                // Passing 0 makes einlesen also add the seven column headers. Every later reload
                // passes 1, so the headers are not added a second time.
                einlesen(0);//Liest die emails aus der sqlite-Datenbank aus und gibt sie in der ListView aus
            }
            catch (Exception ex)
            {    
                MessageBox.Show(ex.ToString());
            }
            listBox1.Visible = false;//Unter der ListView der Emails soll eine Liste mit Anhängen stehen (wenn vorhanden). Eingeblendet wird sie über die Methode ListFiles(string sDir)
        }



        #region Ausgaben

        //Füllt die ListView (listmessage) mit den Nachrichten, sofern eine sqlite-Datenbank aus dem Hauptprozess von rentarix existiert
        private void einlesen(int update)
        {
            // Only the rows are removed here. Columns stay and are added just once, when update is
            // 0, so calling einlesen(0) again would append a second set of headers.
            listmessage.Items.Clear();

            //Hiernach werden die Informationen zu den einzelnen E-Mails in der ListView ausgefüllt:
            try
            {
                // The connection string is built from server_path at every call. A new
                // installation folder chosen in the configuration menu therefore takes effect on
                // the next reload without a restart.
                using (SQLiteConnection con = new SQLiteConnection(@"Data Source=" + server_path + "\\rentarix.sqlite"))
                {
                    con.Open();

                    try
                    {
                        // Rows arrive with the highest id first. Every column is read by name
                        // below, so the table needs the columns id, betreff, von, an, datum,
                        // maildate and gelesen.
                        SQLiteCommand comm = new SQLiteCommand(@"SELECT * FROM eml order by id desc", con);
                        SQLiteDataReader dr = comm.ExecuteReader();
                        listmessage.View = View.Details;
                        listmessage.CheckBoxes = true;
                        listmessage.FullRowSelect = true;

                        //Die ListView wird hier mit den Werten des SQLite-Readers abgeglichen, ein entsprechender sub-Eintrag erstellt und die ListView entsprechend aufgefüllt
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // GetInt32 and GetString throw on NULL or on unexpected column
                                // types. Such an exception ends the loop in the inner catch, whose
                                // message speaks of a missing file, while the rows added up to
                                // that point stay in the list.
                                int id = dr.GetInt32(dr.GetOrdinal("id"));
                                string betreff = dr.GetString(dr.GetOrdinal("betreff"));
                                string von = dr.GetString(dr.GetOrdinal("von"));
                                string an = dr.GetString(dr.GetOrdinal("an"));
                                string datum = dr.GetString(dr.GetOrdinal("datum"));
                                string maildate = dr.GetString(dr.GetOrdinal("maildate"));
                                int gelesen = dr.GetInt32(dr.GetOrdinal("gelesen"));

                                // The item's own Text, the first column, stays empty and shows
                                // only the checkbox. The id goes both into the second column and
                                // into Tag; the preview and double-click code read Tag, while the
                                // delete, open and filter code read the column text.
                                ListViewItem item = new ListViewItem();
                                item.SubItems.Add(id + "");
                                item.Tag = id;
                                item.Checked = false;

                                item.SubItems.Add(betreff);
                                item.SubItems.Add(von);
                                item.SubItems.Add(an);
                                item.SubItems.Add(datum);
                                item.SubItems.Add(maildate);

                                // Reselects the message that was last opened externally, so the
                                // row stays highlighted after the reload that mailExternOeffnen
                                // triggers.
                                if (id == merk)
                                {
                                    item.Selected = true;
                                }

                                // Any gelesen value other than 1 counts as unread and is shown in
                                // bold. Both fonts are 8 point, so read and unread rows differ
                                // only in weight. mailExternOeffnen sets gelesen to 1.
                                if (gelesen == 1)
                                {
                                    item.Font = new Font(item.Font.Name, 8, FontStyle.Regular);
                                }
                                else
                                {
                                    item.Font = new Font(item.Font.Name, 8, FontStyle.Bold);
                                }

                                listmessage.AllowColumnReorder = true;
                                // Adds the rows one at a time in reader order; AllowColumnReorder
                                // is set again on every row with the same value.
                                listmessage.Items.AddRange(new ListViewItem[] { item });
                            }
                        }

                        dr.Close();
                        
                    }
                    catch
                    {
                        // Any failure while running the query or reading a row ends here, not only
                        // a missing file. Examples are a missing eml table or a NULL in a text
                        // column.
                        MessageBox.Show("Keine sqlite Datei vorhanden!", "Unvollständige Einrichtung",
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    con.Close();
                }
            }
            catch
            {
                // Reached when opening the connection fails, for instance when the folder in
                // server_path does not exist. If the folder exists, the SQLite provider creates an
                // empty database file on Open, and the missing table then fails in the inner catch
                // instead.
                MessageBox.Show("Überprüfen Sie den Pfad zu ihrem Installationsverzeichnis zum rentarix Client -Installationsverzeichnis in der config.ini.\nSiehe: " + Environment.CurrentDirectory);
            }

            if (update == 0)
            {
                // A width of -2 makes each column fit its header text. The empty first column
                // holds the checkbox, and the second column holds the id that other methods parse
                // back from the text.
                listmessage.Columns.Add("", -2, HorizontalAlignment.Left);
                listmessage.Columns.Add("ID", -2, HorizontalAlignment.Left);
                listmessage.Columns.Add("Betreff", -2, HorizontalAlignment.Left);
                listmessage.Columns.Add("von", -2, HorizontalAlignment.Left);
                listmessage.Columns.Add("an", -2, HorizontalAlignment.Left);
                listmessage.Columns.Add("Datum", -2, HorizontalAlignment.Left);
                listmessage.Columns.Add("Maildatum", -2, HorizontalAlignment.Left);
            }
        }

        //Anpassen der Konfigurationsdatei (Edits on config.ini-File)
        public void confUeberpruefen()
        {
            string line = "";
            if (File.Exists(configPath))//Wenn die config.ini vorhanden ist, soll sie aus- und eingelesen werden
            {
                bool serverPathGeaendert = false;
                // The whole file is read into memory first. configBearbeiten can then rewrite
                // config.ini while this loop is still going through the old text, without running
                // into an open file handle.
                using (System.IO.StringReader file = new System.IO.StringReader(File.ReadAllText(configPath)))
                {
                    //Einlesen der einzelnen Zeilen der config.ini zu den bestehenden Konfigurationen:
                    while ((line = file.ReadLine()) != null)
                    {
                        // Keys are matched by substring, and the first branch in this chain that
                        // matches wins. A line is handled by the earliest key name it contains
                        // anywhere, value included. For example, a line whose value holds the word
                        // vorschau lands in this branch.
                        if (line.Contains("vorschau"))
                        {
                            // Only a line containing false unchecks the menu item. Without such a
                            // line the designer default, checked, stays in place, and any other
                            // value leaves it checked.
                            if (line.Contains("false"))
                            {
                                vorschau.Checked = false;
                            }
                        }
                        else if (line.Contains("markieren"))
                        {
                            // Unlike vorschau, this branch also sets the static flag in both
                            // directions, so the last markieren line in the file decides.
                            if (line.Contains("false"))
                            {
                                markieren = false;
                                beiAuswahlAuchMarkierenToolStripMenuItem.Checked = false;
                            }
                            else
                            {
                                markieren = true;
                            }
                        }
                        else if (line.Contains("emails"))
                        {
                            // The value is the second field of Split('='), so text after a second
                            // '=' is dropped. A key line without '=' has no index 1, and the
                            // resulting IndexOutOfRangeException leaves the constructor, because
                            // nothing on that path catches it.
                            string[] ordner_emails = line.Split('=');
                            if (Directory.Exists(ordner_emails[1]))//Sollte das Verzeichnis der emails noch nicht dem hier eingelesenen aus der config.ini gleichen, wird es angepasst
                            {
                                // A folder that exists is taken as is; this branch does not write
                                // it back to config.ini.
                                emails = ordner_emails[1];
                            }
                            else
                            {
                                configBearbeiten(Environment.CurrentDirectory, "emails");//setzt die neuen emls auf Environment.CurrentDirectory
                                emails = Environment.CurrentDirectory;
                            }
                        }
                        else if (line.Contains("xrechnungen"))
                        {
                            string[] ordner_xrechnungen = line.Split('=');
                            if (Directory.Exists(ordner_xrechnungen[1]))//Sollte das Verzeichnis der xrechnungen noch nicht dem hier eingelesenen aus der config.ini gleichen, wird es angepasst
                            {
                                xrechnungen = ordner_xrechnungen[1];
                            }
                            else
                            {
                                // A missing xrechnungen folder falls back to Incoming under the
                                // working directory, and that fallback is written to config.ini at
                                // once.
                                configBearbeiten(Environment.CurrentDirectory + "\\Incoming", "xrechnungen");
                                xrechnungen = Environment.CurrentDirectory + "\\Incoming";
                            }
                        }
                        else if (line.Contains("pdf_öffnen"))
                        {
                            if (line.Contains("false"))
                            {
                                // There is no branch that turns this flag back on; a line without
                                // false simply leaves the initializer value, true.
                                pdf_öffnen = false;
                            }
                        }
                        else if (line.Contains("sqlite_pfad"))
                        {
                            string[] d_path = line.Split('=');
                            // sqlite_pfad is read here but is recomputed from server_path if a
                            // server_path line follows.
                            sqlite_pfad = d_path[1];
                        }
                        else if (line.Contains("dbport"))
                        {
                            string[] d_path = line.Split('=');
                            // The key tested is dbport, while the field is port; the connection
                            // string below uses the field.
                            port = d_path[1];
                        }
                        else if (line.Contains("database"))
                        {
                            string[] d_path = line.Split('=');
                            database = d_path[1];
                        }
                        else if (line.Contains("username"))
                        {
                            string[] d_path = line.Split('=');
                            username = d_path[1];
                        }
                        else if (line.Contains("password"))
                        {
                            string[] d_path = line.Split('=');
                            password = d_path[1];
                        }
                        else if (line.Contains("server_path"))
                        {
                            // A server_path line also resets sqlite_pfad, emails and xrechnungen
                            // from the new root. Reading continues afterwards, so an emails or
                            // xrechnungen line placed after server_path in the file replaces these
                            // derived values once more.
                            string[] d_path = line.Split('=');
                            server_path = d_path[1];
                            // An empty value opens the folder prompt right away. The chosen folder
                            // is only written back to config.ini after the whole file has been
                            // processed.
                            if (server_path == "")
                            {
                                askForServer_path();
                                serverPathGeaendert = true;
                            }
                            // Example: server_path C:\\s gives C:\\s\\zb.sqlite, C:\\s\\emls and
                            // C:\\s\\Incoming.
                            sqlite_pfad = server_path + "\\zb.sqlite";
                            emails = server_path + "\\emls";
                            xrechnungen = server_path + "\\Incoming";
                        }
                    }
                }
                // Writes back the folder picked in the prompt, together with the sqlite path
                // derived from it. Both keys are rewritten through the substring match of
                // configBearbeiten.
                if (serverPathGeaendert)
                {
                    configBearbeiten(server_path, "server_path");
                    configBearbeiten(sqlite_pfad, "sqlite_pfad");
                }
            }
            else//Wenn keine Konfigurationsdatei vorhanden ist, soll diese hier erstellt werden:
            {
                // Without config.ini nothing else can be set up. The message names the expected
                // path, the lock file is removed, and the process ends with exit code 0 before the
                // form is ever shown.
                MessageBox.Show(
                    "Die config-Datei fehlt. Bitte stellen Sie diese wiederher, oder konfigurieren Sie eine neue, bevor Sie das Programm starten. \r\n Die Datei fehlt in diesem Verzeichnis: \t" +
                    configPath, "Warnung: ini-Datei fehlt", MessageBoxButtons.OK, MessageBoxIcon.Error);

                File.Delete("basics.lck");
                Environment.Exit(0);
            }

            // Built from whatever the four credential lines supplied. A field whose line was
            // absent is still null, and string concatenation turns null into empty text, so the
            // affected part of the string just has no value.
            connString =
                "Server=localhost;" +
                "Database=" + database + ";" +
                "port=" + port + ";" +
                "User Id=" + username + ";" +
                "password=" + password;
        }

        //Methode schreibt Inhalte in die Konfigurationsdatei:
        public static void configBearbeiten(String wert, String pLine)
        {
            // Rewrites config.ini one line at a time. Every line containing pLine becomes the text
            // before its first '=' plus '=' plus wert, and all other lines are copied unchanged.
            // Because matching is by substring, a key also hits every other line that contains its
            // text. All exceptions are swallowed: a missing file, or a matching line without '=',
            // leaves config.ini untouched without any notice.
            try
            {
                int li = 0;
                // Fixed buffer of 60 slots. A config.ini with more lines throws
                // IndexOutOfRangeException, which the empty catch swallows, and nothing is
                // written. Unused slots stay null, WriteLine(null) writes an empty line, and so
                // after any rewrite the file has exactly 60 lines, padded with blank ones.
                string[] contents = new string[60];
                string line = "";
                using (System.IO.StreamReader file = new System.IO.StreamReader(configPath))
                {
                    while ((line = file.ReadLine()) != null)
                    {
                        if (line.Contains(pLine))//Wenn der (reservierte) Zeilenname gefunden wurde, soll er mit neuem Wert überschrieben werden
                        {
                            // Example: with wert "true" and the line "vorschau=false", zeile
                            // becomes ["vorschau", "false"] and the stored line becomes
                            // "vorschau=true". A line "a=b=c" would become "a=" plus wert,
                            // dropping "=c".
                            string[] zeile = line.Split('=');//Splitten wenn Zeilen-Wert gefunden wurde
                            zeile[1] = wert;
                            contents[li] = zeile[0] + '=' + zeile[1];
                            line = zeile[0] + '=' + zeile[1];
                        }

                        if (line.Contains("dateipfad") || line.Contains("password") || line.Contains("epassw"))//Zeichen, die auf diese Zeile hindeuten 
                        {
                            contents[li] = line;
                            li++;
                        }
                        else
                        {
                            contents[li] = line;
                            li++;
                        }
                    }

                    file.Close();
                    file.Dispose();
                    file.DiscardBufferedData();
                }

                // append is false, so the file is truncated and written again from contents, slot
                // by slot in the original order.
                StreamWriter schreiblader = new StreamWriter(configPath, false);

                foreach (string s in contents)
                {
                    schreiblader.WriteLine(s);
                }

                schreiblader.Close();
                schreiblader.Dispose();
            }
            catch
            {
            }
        }

        //Methoden zu Nachrichtenanzeige

        //Anzeige der aktiven Mail über das webBrowser-Control, wenn Vorschau aktiv
        private void listmessage_MouseClick(object sender, MouseEventArgs e)
        {
            // With marking switched off, all rows are unchecked first, so the statement below
            // leaves only the clicked row checked. Listmessage_MouseDown has already checked the
            // row under the pointer before this handler runs.
            if(!markieren)
            { 
                foreach (ListViewItem item in listmessage.Items)//entfernt Markierungen bei allen nicht angeklickten Mails
                {
                        item.Checked = false;
                }
            }
            try
            {
                listmessage.SelectedItems[0].Checked = true;//markiert die Mail, die mit der Maus angeklickt wurde
            }
            catch
            {
            }


            // Preview path. The row's Tag id is looked up in the database to get betreff, the .eml
            // path is built from emails, the HTML part is written to a temp file and shown in
            // webBrowser1, and the attachment names are listed in listBox1.
            if (vorschau.Checked)
            {
                //Man merkt auch den markierten Eintrag anhand der tag - Eigenschaft der markierten Zeile raus:
                try
                {
                    webBrowser1.Visible = true;//Aktiviert die browse-Control...
                    button3.Visible = true;//und Button
                    splitContainer1.Panel2Collapsed = false;//und die Mailansicht des geöffneten EMail
                    listBox1.Visible = true;

                    string config_d = "";

                    using (SQLiteConnection con = new SQLiteConnection(@"Data Source=" + server_path + "\\rentarix.sqlite"))
                    {
                        con.Open();

                        SQLiteCommand comm = new SQLiteCommand(con);//Erstellt eine leere SQ-Command
                        SQLiteCommand comm1 = new SQLiteCommand(@"SELECT * from eml WHERE id = @id", con);
                        // Tag holds the int id set by einlesen. If no row is selected,
                        // SelectedItems[0] throws here, and the outer catch closes the preview
                        // pane without a message.
                        comm1.Parameters.AddWithValue("@id", listmessage.SelectedItems[0].Tag);

                        SQLiteDataReader dr = comm1.ExecuteReader();

                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // If the id matches no row, config_d keeps its initial value and
                                // ReadAllText below throws. That ends in the general catch, which
                                // closes the pane and reports the mail as not found.
                                config_d = emails + "\\" + dr.GetString(dr.GetOrdinal("betreff")) + ".eml";
                            }
                        }

                        dr.Close();

                        con.Close();
                    }
                    try
                    {
                        
                        string content = File.ReadAllText(config_d); // Read the EML file content
                        // Cleared before ListAnhaenge runs, so the attachment list shows only
                        // entries of this message and nothing left over from an earlier one.
                        anhangliste = "";
                        // ExtractHtmlBody returns the marker "a" when it finds no text/html header
                        // followed by a complete <html>…</html> block. That marker selects the
                        // fallback below.
                        string htmlBody = ExtractHtmlBody(content); // Extract HTML inhalt

                        // The same temp file name is used for every preview, so each preview
                        // overwrites the HTML of the one before.
                        string localPath = Path.Combine(Path.GetTempPath(), "tempEmail.html");

                        
                        if (htmlBody == "a")
                        {
                            // Fallback for messages the regex did not match. With a
                            // quoted-printable header, the raw text after the first such header is
                            // written without decoding. Otherwise the text between the first
                            // base64 header and the next "--", where the MIME boundary begins, is
                            // decoded and read as UTF-8.
                            string coding = "Content-Transfer-Encoding: quoted-printable";
                            string[] coding_schlechtestmoeglich;
                            string coding_art_ergebnis = "";

                            if(content.Contains(coding))
                            {
                                // Element [1] is everything from just after the first
                                // quoted-printable header to the next occurrence of that header or
                                // the end of the file. It includes any following headers,
                                // boundaries and the raw encoded text.
                                coding_schlechtestmoeglich = content.Split(new string[] { coding }, StringSplitOptions.None);
                                coding_art_ergebnis = coding_schlechtestmoeglich[1];
                            }
                            else
                            {
                                coding = "Content-Transfer-Encoding: base64";
                                coding_schlechtestmoeglich = content.Split(new string[] { coding }, StringSplitOptions.None);
                                // Convert.FromBase64String skips the blank lines and line breaks
                                // inside the cut-out text. A message with neither header has no
                                // element [1]; the IndexOutOfRangeException below then closes the
                                // pane silently, while text that is not valid base64 reaches the
                                // general catch with its message.
                                coding_art_ergebnis = Encoding.UTF8.GetString(Convert.FromBase64String(coding_schlechtestmoeglich[1].Split("--")[0]));
                            }


                            File.WriteAllText(localPath, coding_art_ergebnis, System.Text.Encoding.UTF8);
                        }
                        else
                        {
                            File.WriteAllText(localPath, htmlBody, System.Text.Encoding.UTF8); // Save HTML to a temporary file
                        }

                        // The browser loads the file from disk, so relative links inside the HTML
                        // resolve against the temp folder and not against the mail folder.
                        webBrowser1.Navigate(localPath); // Load the HTML into the WebBrowser control

                        // The .eml is parsed a second time, now with MimeKit, only to fill the
                        // attachment list. ListAnhaenge descends only into a multipart body.
                        MimeMessage message = MimeMessage.Load(config_d);
                        //Schaut nach zzugehörigen Anhängen und speichert deren Namen in die listBox1 ein:
                        ListAnhaenge(message.Body);
                    }
                    catch (IndexOutOfRangeException ex)
                    {
                        //Beim Löschen der (vorherigen) Nachricht kann es hier zu einer Exception kommen, die aber wegen der darauf auch reagierenden manuellen Datenbankaktualisierung irrelevant bleibt...
                        webBrowser1.Visible = false;//Deaktiviert die browse-Control...
                        button3.Visible = false;//und Button
                        splitContainer1.Panel2Collapsed = true;//und die Mailansicht des geöffneten EMail
                        listBox1.Visible = false;
                    }
                    catch (Exception ex)
                    {
                        // Any other failure, such as a missing .eml, bad base64 or a MimeKit parse
                        // error, closes the preview pane and reports the mail as not found.
                        webBrowser1.Visible = false;//Deaktiviert die browse-Control...
                        button3.Visible = false;//und Button
                        splitContainer1.Panel2Collapsed = true;//und die Mailansicht des geöffneten EMail
                        listBox1.Visible = false;
                        MessageBox.Show("EMail konnte nicht gefunden werden");           
                    }

                    
                }
                catch
                {
                    // Reached when no row is selected or the database lookup fails. The pane is
                    // closed without a message.
                    webBrowser1.Visible = false;//Deaktiviert die browse-Control...
                    button3.Visible = false;//und Button
                    splitContainer1.Panel2Collapsed = true;//und die Mailansicht des geöffneten EMail
                    listBox1.Visible = false;
                }
            }
        }

        //oeffnen von besonderen mails
        private void listmessage_MouseDoubleClick(object sender, EventArgs e)
        {
            // Closes the preview first. Then it finds the file of the first checked row, or of the
            // selected row when nothing is checked, and hands it to mailExternOeffnen.
            webBrowser1.Visible = false;//Deaktiviert die browse-Control...
            button3.Visible = false;//und Button
            splitContainer1.Panel2Collapsed = true;//und die Mailansicht des geöffneten EMail
            listBox1.Visible = false;
            string config_d = "";
            try
            {
                using (SQLiteConnection con = new SQLiteConnection(@"Data Source=" + server_path + "\\rentarix.sqlite"))
                {
                    con.Open();


                    object tag_of_selected;
                    // Checked rows take precedence over the clicked one. Since a click also checks
                    // its row while marking is on, several checked rows mean the first of them in
                    // list order is the one opened, not necessarily the row that was
                    // double-clicked.
                    if (listmessage.CheckedItems.Count != 0)
                    {
                        tag_of_selected = listmessage.CheckedItems[0].Tag;
                    }
                    else
                    {
                        tag_of_selected = listmessage.SelectedItems[0].Tag;
                    }



                    // The id is unique per row here, so the ORDER BY has no effect on which
                    // betreff is read; the while loop keeps the last value read.
                    SQLiteCommand comm1 = new SQLiteCommand(@"SELECT * from eml WHERE id = @id Order By id DESC", con);
                    comm1.Parameters.AddWithValue("@id", tag_of_selected);

                    SQLiteDataReader dr = comm1.ExecuteReader();

                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            config_d = emails + "\\" + dr.GetString(dr.GetOrdinal("betreff")) + ".eml";
                        }
                    }

                    dr.Close();

                    con.Close();
                }
            }
            catch (Exception ex)
            {
                // After this message execution still goes on to mailExternOeffnen, with config_d
                // holding whatever it had when the failure happened.
                MessageBox.Show("E-Mail nicht mehr vorhanden");
            }
            mailExternOeffnen(config_d);
        }

        //Methode zum öffnen der Emails und diese als gelesen zu markieren, welche doppelt angeklickt wurden (Abarbeitung im Hauptprozess)
        private void mailExternOeffnen(string file)
        {
            //Man merkt sich die markierte mail mit Merk anhand der Nummer des markierten Eintrags aus der eigenen ListView raus
            object tag_of_selected;
            // Chooses the row in the same way as the double-click handler, first checked or else
            // selected, and keeps its Tag id in merk so einlesen can reselect it later.
            if (listmessage.CheckedItems.Count != 0)
            {
                tag_of_selected = listmessage.CheckedItems[0].Tag;
            }
            else
            {
                tag_of_selected = listmessage.SelectedItems[0].Tag;

            }

            try
            {
                merk = Convert.ToInt32(tag_of_selected);
            }
            catch
            {
                merk = Convert.ToInt32(tag_of_selected);
            }

            try
            {
                try
                {
                    try
                    {
                        // Works on a copy in tmp. korrigiereAnhaenge rewrites the HTML attachment
                        // index parts so their links point into server_path\\messages\\anhang,
                        // writes the message to tmp and returns that path; the original .eml is
                        // left as it was. A copy failure shows the exception and stops before
                        // anything is opened or marked.
                        file = korrigiereAnhaenge(file);
                    }
                    catch(Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                        return;
                    }

                    // The shell opens the tmp copy with the program registered for .eml files.
                    // Trim removes whitespace around the path that would otherwise become part of
                    // the file name.
                    ProcessStartInfo sci = new ProcessStartInfo { FileName = file.Trim(), UseShellExecute = true };
                    Process.Start(sci);

                }
                catch (Exception ex)
                {
                    MessageBox.Show("EMail konnte nicht gefunden werden ");
                    return;
                }
                 // The read mark is set only after the shell start succeeded; both failures above
                 // return before reaching this point.
                 using (SQLiteConnection con = new SQLiteConnection(@"Data Source=" + server_path + "\\rentarix.sqlite"))
                {
                    con.Open();

                    SQLiteCommand comm = new SQLiteCommand(con); //erstellt eine leere SQ-Command
                    SQLiteCommand comm1 = new SQLiteCommand("");

                    string SubIte_Text = "";

                    if (listmessage.CheckedItems.Count != 0)
                    {
                        // Uses the same row choice as at the start of the method, so the id marked
                        // as read belongs to the first checked row, or to the selected row when
                        // nothing is checked.
                        SubIte_Text = listmessage.CheckedItems[0].SubItems[1].Text; // Wert der AttributSpalte für diese Zeile
                    }
                    else
                    {
                        SubIte_Text = listmessage.SelectedItems[0].SubItems[1].Text; // Wert der AttributSpalte für diese Zeile
                    }

                    // Strips a "ListViewSubItem: {…}" wrapper in case the text carries one.
                    // Example: "ListViewSubItem: {42}" becomes "42}" after Replace and "42" after
                    // Trim; a plain "42" passes through unchanged.
                    SubIte_Text = SubIte_Text.Replace("ListViewSubItem: {", "");
                    SubIte_Text = SubIte_Text.Trim('}');

                    // ExecuteReader still runs the UPDATE, although no rows are read back. The id
                    // is bound as text; if the id column is declared as an integer, SQLite's
                    // affinity rules convert "42" before comparing.
                    comm1 = new SQLiteCommand(@"UPDate eml set gelesen = 1 WHERE id = @id", con);
                    comm1.Parameters.AddWithValue("@id", SubIte_Text);
                    SQLiteDataReader dr = comm1.ExecuteReader();
                    con.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            // The reload turns the row's font from bold to regular and reselects the row recorded
            // in merk.
            einlesen(1);

        }

        private void button5_Click(object sender, EventArgs e)
        {
            // Opens every checked message; the row choice and read marking happen in
            // extern_oeffnen and mailExternOeffnen.
            extern_oeffnen();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Deletes the checked messages after two yes/no questions; see eintrag_loeschen for
            // what each answer controls.
            eintrag_loeschen();
        }

        private void button2_Click(object sender, EventArgs e) //updaten
        {
            // Reloads the rows from the database without adding the column headers again; all
            // checkmarks are lost.
            einlesen(1);
        }

        private void beenden_Click(object sender, EventArgs e)
        {
            DialogResult result = MessageBox.Show("Soll die Anwendung wirklich beendet werden?", "rentaRix",
                MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                // The lock file is removed before exit. Form1_FormClosing deletes it again during
                // shutdown, and File.Delete does not throw when the file is already gone.
                File.Delete("basics.lck");
                Application.Exit();
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            webBrowser1.Visible = false;//Deaktiviert die browse-Control...
            button3.Visible = false;//und Button
            splitContainer1.Panel2Collapsed = true;//und die Mailansicht des geöffneten EMail
            listBox1.Visible = false;
            // Hides the preview pane, the attachment list and this button, and clears the row
            // selection; checkmarks stay.
            listmessage.SelectedItems.Clear();
        }

        private void vorschau_Click(object sender, EventArgs e)
        {
            // With CheckOnClick, Checked has already flipped when this handler runs, so the new
            // state is what gets saved. Switching the preview off also closes a pane that is open
            // at that moment.
            if (vorschau.Checked == false)
            {
                configBearbeiten("false", "vorschau");
                webBrowser1.Visible = false;//Deaktiviert die browse-Control...
                button3.Visible = false;//und Button
                splitContainer1.Panel2Collapsed = true;//und die Mailansicht des geöffneten EMail
                listBox1.Visible = false;
            }
            else
            {
                configBearbeiten("true", "vorschau");
            }
        }

        private void beiAuswahlAuchMarkierenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Checked has already flipped through CheckOnClick. The static flag and the config
            // line follow it, so the next start restores the same setting.
            if (beiAuswahlAuchMarkierenToolStripMenuItem.Checked == true)
            {
                markieren = true; // bei der Auswahl auch das Häkchen setzen
                configBearbeiten("true", "markieren");
            }
            else
            {
                markieren = false;
                configBearbeiten("false", "markieren");
            }
        }

        private void button4_Click(object sender, EventArgs e)
        {
            // Follows the attachment links and invoice attachments of every checked message; see
            // anhang_herunterladen.
            anhang_herunterladen();
        }

        #endregion





        //Methode sucht die Anhänge einer Email anhand von Zeilen aus der Datei
        private void SucheAnhaenge(MimeEntity entity, bool open)
        {
            // Walks the MIME tree depth-first. A leaf named .html or .htm is decoded and appended
            // to anhangliste, and with open set its links are followed. Leaves named .xml or .pdf
            // go to the XRechnung or ZUGFeRD checks only when open is set. The visibility step and
            // ListFiles run after every node, multiparts included, so with open false listBox1 is
            // rebuilt many times from the growing text.
            if (entity is Multipart multipart)
            {
                foreach (var subEntity in multipart)
                {
                    SucheAnhaenge(subEntity, open);
                }
            }
            else if (entity is MimePart mimePart)
            {
                // MimeKit takes FileName from the filename parameter of Content-Disposition, or
                // else from the name parameter of Content-Type. Parts with neither are skipped
                // completely.
                string fileName = mimePart.FileName;

                if (!string.IsNullOrEmpty(fileName) && (fileName.EndsWith(".html", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".htm", StringComparison.OrdinalIgnoreCase)))
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        // DecodeTo undoes the transfer encoding, base64 or quoted-printable.
                        // Position is reset so the reader starts at the first decoded byte rather
                        // than at the end of the stream.
                        mimePart.Content.DecodeTo(memoryStream);
                        memoryStream.Position = 0;

                        // The reader decodes as UTF-8 unless a byte order mark at the start names
                        // another encoding.
                        using (StreamReader reader = new StreamReader(memoryStream))
                        {
                            string htmlContent = reader.ReadToEnd();                            
                            anhangliste += htmlContent;

                            // Link following runs only for downloads and manual conversion, never
                            // for the preview, which calls with open false.
                            if(open)
                                ExtractAndOpenLinks(htmlContent);
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(fileName) && fileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    // Only mimePart.FileName is handed on. This method writes none of the part's
                    // content to disk, so the check works on whatever file that name resolves to.
                    if(open)
                    ueberpruefeAufXRechnung(fileName);
                }
                else if (!string.IsNullOrEmpty(fileName) && fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    if(open)
                    ueberpruefeAufZugferd(fileName);
                }
            }

            if (anhangliste.Equals(""))
            {
                listBox1.Visible = false;
            }
            else
            {
                listBox1.Visible = true;
            }

            // With open false, the list box is rebuilt from anhangliste after this node; with open
            // true, listBox1's items are left alone.
            if (!open)
            {
                ListFiles(anhangliste);
            }
        }

        

        //Liste alle körpereigenen Anhänge auf
        private void ListAnhaenge(MimeEntity entity)
        {
            // Entry point for the preview. Only a multipart body is searched, so a message with a
            // single-part body skips the search entirely and neither the items nor the visibility
            // of listBox1 are changed here.
            string list = "";
            if (entity is Multipart multipart)
            {
                foreach (var subEntity in multipart)
                {
                    SucheAnhaenge(subEntity, false);
                }
            }
        }

       

        //Methode öffnet bestimmte Html-Inhalte zu eInvoice-Dateien
        private void ExtractAndOpenLinks(string htmlContent)
        {
            // Parses the HTML with HtmlAgilityPack and acts on every <a> element that has an href.
            // Targets ending in .xml go to the XRechnung check, targets ending in .pdf to the
            // ZUGFeRD check, and anything else is opened with the shell only when
            // IstOeffenbarerLink accepts it.
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(htmlContent);

            // SelectNodes returns null rather than an empty collection when nothing matches, which
            // is why the null check is needed before the loop.
            HtmlNodeCollection anchorTags = doc.DocumentNode.SelectNodes("//a[@href]");
            if (anchorTags != null)
            {
                foreach (HtmlNode anchor in anchorTags)
                {
                    string href = anchor.GetAttributeValue("href", string.Empty);
                    if (href.StartsWith("file:///"))
                    {
                        Uri fileUri = new Uri(href);
                        href = fileUri.LocalPath;
                    }
                    // The extension tests ignore case. An empty href matches none of the three
                    // branches and is skipped.
                    if (!string.IsNullOrEmpty(href) && !href.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) && !href.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        if (IstOeffenbarerLink(href))
                        {
                            // UseShellExecute lets Windows choose the program for a URL or a
                            // document; without it Process.Start would try to run the target as an
                            // executable.
                            Process.Start(new ProcessStartInfo(href) { UseShellExecute = true });
                        }
                    }
                    else if (!string.IsNullOrEmpty(href) && href.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        ueberpruefeAufXRechnung(href);
                    }
                    else if (!string.IsNullOrEmpty(href) && href.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        ueberpruefeAufZugferd(href);
                    }
                }
            }
        }

        //Webadressen oder Dateien aus dem Anhangsverzeichnis dürfen geöffnet werden
        private bool IstOeffenbarerLink(string href)
        {
            // Absolute http and https URLs are always accepted. Anything else must resolve to a
            // path inside server_path\\messages\\anhang. A relative name such as "a.txt" is
            // resolved against the working directory, so it passes only if that directory lies
            // inside the attachment folder.
            if (Uri.TryCreate(href, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return true;
            }
            return LiegtInVerzeichnis(href, server_path + "\\messages\\anhang");
        }

        //Prüft, ob der Pfad innerhalb des Basisverzeichnisses liegt
        private static bool LiegtInVerzeichnis(string pfad, string basis)
        {
            // Both paths go through GetFullPath, so ".." segments are resolved before the prefix
            // test. The base gets exactly one trailing separator so that a sibling folder such as
            // anhang2 does not count as inside anhang. Example: base C:\\s\\messages\\anhang and
            // path C:\\s\\messages\\anhang\\..\\x.exe; the path resolves to C:\\s\\messages\\x.exe
            // and the result is false. Case is ignored, and a path that GetFullPath rejects counts
            // as outside.
            try
            {
                string basisVoll = Path.GetFullPath(basis).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(pfad).StartsWith(basisVoll, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        //Holt inhaltliche Textteile aus dem eml heraus, Anhänge weden in ListAnhaenge() von diesem Körper abgetrennt
        private string ExtractHtmlBody(string emlContent)
        {
            // Regular expression to match the HTML content part
            string pattern = @"Content-Type: text/html;.*?\r?\n\r?\n(.*?<html.*?</html>)";
            // Singleline lets "." cross line breaks. The lazy parts take the first text/html
            // header and the first <html>…</html> after the first blank line that follows it.
            // Group 1 is the raw text of the part: no transfer decoding is applied, so
            // quoted-printable HTML is returned with its escape sequences still in it.
            Match match = Regex.Match(emlContent, pattern, RegexOptions.Singleline | RegexOptions.IgnoreCase);

            if (match.Success)
            {
                return match.Groups[1].Value;
            }
            else
            {
                return "a"; // anzeigen, dass das Mailformat nicht dem gewohnten Ablauf entspricht
            }
        }

        private void ueberpruefeAufXRechnung(string dateipfad)
        {
            // Reads at most the first 25 lines and looks for "xrechnung" (case-sensitive) or
            // "crossindustryinvoice" (any case). A hit sends the file to the converter; otherwise
            // the file is opened with the shell and the user is told it was not recognised as an
            // invoice.
            bool istErechnung = false;

            // WebClient.OpenRead accepts http and https URLs as well as absolute local paths, so
            // remote and local XML are read through the same code.
            using (WebClient client = new WebClient())
            {
                Stream stream = client.OpenRead(dateipfad);

                using (StreamReader reader = new StreamReader(stream))
                {
                    for (int i = 0; i < 25; ++i)
                    {
                        string zeile = reader.ReadLine();
                        if (zeile == null)
                        {
                            break;
                        }
                        if (zeile.Contains("xrechnung") || zeile.ToLower().Contains("crossindustryinvoice"))
                        {
                            istErechnung = true;
                            break;
                        }
                    }
                }
            }
            if (istErechnung)
            {
                string file = "";
                // Any path containing "http" is downloaded to temp.xml in the working directory
                // first, replacing an older temp.xml. A relative path is anchored at the working
                // directory, and a rooted path is used as given.
                if (dateipfad.Contains("http"))
                {
                    file = dateipfad;
                    using (WebClient webClient = new WebClient())
                    {
                        webClient.DownloadFile(file, "temp.xml");
                        file = Environment.CurrentDirectory + "\\temp.xml";
                    }
                }
                else if (!Path.IsPathRooted(dateipfad))
                {
                    file = Environment.CurrentDirectory + "\\" + dateipfad;
                }
                else
                {
                    file = dateipfad;
                }

                try
                {
                    // Converter errors are shown together with the file path instead of being
                    // passed to the caller.
                    lanreraAufruf(file);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(file + "\r\n" + ex.ToString());
                }
            }
            else
            {
                // XML that is not recognised is still opened with the shell, and the notice
                // appears after that.
                Process.Start(new ProcessStartInfo(dateipfad) { UseShellExecute = true });
                MessageBox.Show("Angegebene eRechnung im xml-Format nicht als eRechnung erkannt.");
            }
        }

        private void ueberpruefeAufZugferd(string dateipfad)
        {
            // Runs the converter on the file. The appearance of rechnung.asc in the working
            // directory is the only sign that the file held an invoice.
            bool istErechnung = false;

            if (dateipfad.Contains("file:///"))
            {
                string[] h = dateipfad.Split("file:///");
                dateipfad = h[1];
            }
            // Deleting first prevents a leftover rechnung.asc from being taken as the result of
            // this run. File.Delete does nothing when the file is absent.
            File.Delete(Environment.CurrentDirectory + "\\rechnung.asc");
            // WaitForExit blocks the UI thread until the converter ends. The path is quoted so
            // that spaces in it reach the converter as one argument. The converter is taken from
            // server_path, but its result is looked for in the working directory.
            Process.Start(Path.Combine(server_path, "lanrera.exe"), "\"" + dateipfad + "\"").WaitForExit();

            if (File.Exists(Environment.CurrentDirectory + "\\rechnung.asc"))
            {
                // ascKonverter reads rechnung.asc from the working directory and writes the PDF
                // into xrechnungen.
                ascKonverter(Environment.CurrentDirectory, "rechnung.asc");
            }
            else
            {
                // Without a result file, the PDF is opened as a normal document and the notice is
                // shown.
                Process.Start(new ProcessStartInfo(dateipfad) { UseShellExecute = true });
                MessageBox.Show("PDF-Datei nicht als ZUGFeRD-Datei erkannt");
            }
        }

        private void lanreraAufruf(string dateipfad)
        {
            
            // The same converter run as in ueberpruefeAufZugferd. On success, however, it draws
            // the newest *.asc file in the working directory, chosen by creation time, instead of
            // rechnung.asc by name.
            string fileOutPath = Environment.CurrentDirectory;


            if (dateipfad.Contains("file:///"))
            {
                string[] h = dateipfad.Split("file:///");
                dateipfad = h[1];
            }
            File.Delete(Environment.CurrentDirectory + "\\rechnung.asc");
            Process.Start(Path.Combine(server_path, "lanrera.exe"), "\"" + dateipfad + "\"").WaitForExit();
            // No rechnung.asc means the converter produced nothing usable; the method ends after
            // the message.
            if (!File.Exists(Environment.CurrentDirectory + "\\rechnung.asc"))
            {
                MessageBox.Show("PDF-Datei nicht als ZUGFeRD-Datei erkannt");
                return;
            }

            DirectoryInfo d = new DirectoryInfo(@fileOutPath);
            // rechnung.asc exists at this point, so Files has at least one entry and Files[0] is a
            // valid starting point.
            FileInfo[] Files = d.GetFiles("*.asc");

            FileInfo newestFile = Files[0];
            // Keeps the file with the latest CreationTime; when times are equal, the file listed
            // first stays.
            foreach (FileInfo file in Files)
            {
                if (file.CreationTime > newestFile.CreationTime)
                {
                    newestFile = file;
                }
            }

            ascKonverter(fileOutPath, newestFile.Name);
        }

        private void button7_Click(object sender, EventArgs e)
        {
            // Batch conversion of the incoming folder under the working directory: first every
            // PDF, then every XML. Each file goes to the converter from the working directory.
            // When rechnung.asc appears, it is moved into incoming and drawn, and after a
            // five-second pause the source file is moved to incoming\\ablage under a name that is
            // not yet taken there.
            string incomingPath = Environment.CurrentDirectory + "\\incoming";
            DirectoryInfo d = new DirectoryInfo(@incomingPath);
            FileInfo[] Files = d.GetFiles("*.pdf");

            foreach (FileInfo file in Files)
            {
                // Each run is waited for, so the files are converted strictly one after another on
                // the UI thread.
                Process prozess = Process.Start("lanrera.exe", file.FullName);
                prozess.WaitForExit();

                if (File.Exists("rechnung.asc"))
                {
                    // The result is moved next to the input files, and ascKonverter then reads it
                    // from incoming.
                    File.Move("rechnung.asc", incomingPath + "\\rechnung.asc");
                    ascKonverter(Environment.CurrentDirectory + "\\incoming\\", "rechnung.asc");
                    // A five-second pause on the UI thread before the source file is moved away.
                    Thread.Sleep(5000);
                    if (Directory.Exists("ablage") == false)
                        Directory.CreateDirectory(Environment.CurrentDirectory + "\\incoming\\ablage");
                    DirectoryInfo ablageDirectory = new DirectoryInfo(Environment.CurrentDirectory + "/incoming/ablage/");
                    // GetUniqueFilename appends a counter when the name is already taken in
                    // ablage. Example: with a.pdf present, the next file is stored as a1.pdf.
                    File.Move(file.FullName, Environment.CurrentDirectory + "\\incoming\\ablage\\" + GetUniqueFilename(ablageDirectory, file.Name));
                }
            }
            // The same steps for the XML files, run after all PDFs are done.
            Files = d.GetFiles("*.xml");
            foreach (FileInfo file in Files)
            {
                Process prozess = Process.Start("lanrera.exe", file.FullName);
                prozess.WaitForExit();

                if (File.Exists("rechnung.asc"))
                {
                    File.Move("rechnung.asc", incomingPath + "\\rechnung.asc");
                    ascKonverter(Environment.CurrentDirectory + "\\incoming\\", "rechnung.asc");
                    Thread.Sleep(5000);
                    if (Directory.Exists("ablage") == false)
                        Directory.CreateDirectory(Environment.CurrentDirectory + "\\incoming\\ablage");
                    DirectoryInfo ablageDirectory = new DirectoryInfo(Environment.CurrentDirectory + "/incoming/ablage/");
                    File.Move(file.FullName, Environment.CurrentDirectory + "\\incoming\\ablage\\" + GetUniqueFilename(ablageDirectory, file.Name));
                }
            }
        }

        private void hilfeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // UseShellExecute is needed to open a URL in the default browser; without it
            // Process.Start would treat the URL as a program name.
            Process.Start(new ProcessStartInfo("https://wiki.vendor.example/index.php?title=Rentarix_BASICS") { UseShellExecute = true });
        }

        private void überUnsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Static about box; the only variable part is the version field.
            MessageBox.Show(" dordevex-eMail-Client \n Version " + version + "\n\n Der dordevex-eMail-Client wird von der lanrera GmbH vertrieben \n Musterstraße 1 \n 12345 Musterstadt \n info@vendor.example \n\n Copyright (c) 2015-2025 lanrera GmbH \n DORDEVEX ist eine eingetragene Marke der lanrera GmbH", "Über uns", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void cacheLeerenToolStripMenuItem_Click_1(object sender, EventArgs e)
        {
            // Runs before the warning dialog, so tmp is emptied even if the user then cancels.
            string[] dateien = Directory.GetFiles(Environment.CurrentDirectory + "\\tmp");
            foreach (string idatei in dateien)
            {
                File.Delete(idatei);
            }
            try
            {
                DialogResult result = MessageBox.Show("Hierdurch werden die geöffneten XRechnungen im Incoming-Verzeichnis gelöscht! Sollten Sie die Rechnungen nicht drucken oder extern speichern und die EMails mit diesen Rechnungen bereits gelöscht haben, gehen diese verloren!", "Junk löschen", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.OK)
                {
                    // Deletes only the files directly inside xrechnungen; subfolders and their
                    // contents are left in place.
                    string[] files = Directory.GetFiles(xrechnungen);
                    foreach(string file in files)
                    {
                        File.Delete(file);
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
            // Checks every row now in the list; a reload clears all checks again.
            foreach (ListViewItem item in listmessage.Items)
            {
                item.Checked = true;
            }
        }

        private void geleseneMailsAuswählenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Checks the rows whose id has gelesen = 1 in the database, matching on the text of
            // the id column. Checks already set stay, so this adds to the current marking instead
            // of replacing it.
            using (SQLiteConnection con = new SQLiteConnection(@"Data Source=" + server_path + "\\rentarix.sqlite"))
            {
                con.Open();

                SQLiteCommand comm1 = new SQLiteCommand(@"SELECT id FROM eml WHERE gelesen = 1", con);
                SQLiteDataReader dr = comm1.ExecuteReader();

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        int id = dr.GetInt32(0);
                        foreach (ListViewItem item in listmessage.Items)
                        {
                            // The same wrapper stripping as elsewhere. An id text that
                            // int.TryParse rejects never matches any row.
                            string subIteText = item.SubItems[1].Text;
                            subIteText = subIteText.Replace("ListViewSubItem: {", "");
                            subIteText = subIteText.Trim('}');

                            // break stops the scan for this id at its first matching row, which
                            // assumes ids are unique in the list.
                            if (int.TryParse(subIteText, out int itemId) && itemId == id)
                            {
                                item.Checked = true;
                                break;
                            }
                        }
                    }
                }

                dr.Close();
                con.Close();
            }
        }

        private void ungeleseneMailsAuswählenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Mirror of the read-mail filter with gelesen = 0. Rows with any other gelesen value
            // are matched by neither filter.
            using (SQLiteConnection con = new SQLiteConnection(@"Data Source=" + server_path + "\\rentarix.sqlite"))
            {
                con.Open();

                SQLiteCommand comm1 = new SQLiteCommand(@"SELECT id FROM eml WHERE gelesen = 0", con);
                SQLiteDataReader dr = comm1.ExecuteReader();

                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        int id = dr.GetInt32(0);
                        foreach (ListViewItem item in listmessage.Items)
                        {
                            string subIteText = item.SubItems[1].Text;
                            subIteText = subIteText.Replace("ListViewSubItem: {", "");
                            subIteText = subIteText.Trim('}');

                            if (int.TryParse(subIteText, out int itemId) && itemId == id)
                            {
                                item.Checked = true;
                                break;
                            }
                        }
                    }
                }

                dr.Close();
                con.Close();
            }
        }

        private void markierungAufhebenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Unchecking is done by reloading: einlesen rebuilds every row with Checked set to
            // false.
            einlesen(1);
        }

        private void eRechnungManuellKonvertierenButton_Click(object sender, EventArgs e)
        {
            // One filter entry with four patterns. The dialog object is reused for every call, so
            // FileName keeps the previous choice.
            eRechnungWaehlen.Filter = "eRechnungen |*.eml;*.pdf;*.xml;*.asc";
            eRechnungWaehlen.Multiselect = false; //keine Mehrfachauswahl
            eRechnungWaehlen.Tag = "";
            eRechnungWaehlen.Title = "Manuelle Konvertierung";
            // Cancel ends here. The branches below are chosen by the exact, case-sensitive ending,
            // so a file named X.PDF matches none of them and nothing happens.
            if (eRechnungWaehlen.ShowDialog(this) != DialogResult.OK) return;
            //Abfrage nach der Datei
            string gewaehlteDatei = eRechnungWaehlen.FileName;

            if (string.IsNullOrEmpty(gewaehlteDatei)) return;

            if (!File.Exists(gewaehlteDatei)) return;

            if (gewaehlteDatei.EndsWith(".eml"))
            {
                try
                {
                    // For .eml files the MIME tree is searched with open true: HTML index parts
                    // have their links followed, and XML and PDF attachments are checked by name.
                    // Every error in this branch is swallowed.
                    var message = MimeMessage.Load(gewaehlteDatei);

                    SucheAnhaenge(message.Body, true);
                }
                catch { }
            }
            else if (gewaehlteDatei.EndsWith(".pdf"))
            {
                // A chosen PDF goes straight to the converter run that picks the newest .asc file.
                lanreraAufruf(gewaehlteDatei);
            }
            else if (gewaehlteDatei.EndsWith(".xml"))
            {
                string gewaehlterDateinameOhnePfad = Path.GetFileName(gewaehlteDatei);
                // The XML is copied into incoming under the working directory, replacing a copy
                // with the same name. It is converted there, and on success the copy is moved into
                // incoming\\ablage.
                string gewaehlteDateiImZielverzeichis = Environment.CurrentDirectory + "\\incoming\\" + gewaehlterDateinameOhnePfad;
                string incomingPfad = Environment.CurrentDirectory + "\\incoming\\";
                Directory.CreateDirectory(incomingPfad);
                File.Copy(gewaehlteDatei, gewaehlteDateiImZielverzeichis, true);
                // Unlike the PDF branch, which uses the converter under server_path, this starts
                // the converter from the working directory, with the path quoted.
                Process prozess = Process.Start("lanrera.exe", "\"" + gewaehlteDateiImZielverzeichis + "\"");
                prozess.WaitForExit();

                if (File.Exists("rechnung.asc"))
                {
                    // An older result in incoming is removed first, because File.Move does not
                    // overwrite an existing target.
                    File.Delete(incomingPfad + "\\rechnung.asc");
                    File.Move("rechnung.asc", incomingPfad + "\\rechnung.asc");
                    ascKonverter(Environment.CurrentDirectory + "\\incoming\\", "rechnung.asc");
                    Thread.Sleep(5000);
                    if (Directory.Exists("ablage") == false)
                        Directory.CreateDirectory(Environment.CurrentDirectory + "\\incoming\\ablage");
                    // Same filing step as in the batch button: a name already taken in ablage gets
                    // a counter before the extension.
                    DirectoryInfo ablageDirectory = new DirectoryInfo(Environment.CurrentDirectory + "/incoming/ablage/");
                    File.Move(gewaehlteDateiImZielverzeichis, Environment.CurrentDirectory + "\\incoming\\ablage\\" + GetUniqueFilename(ablageDirectory, gewaehlterDateinameOhnePfad));
                }
            }
            else if (gewaehlteDatei.EndsWith(".asc"))
            {
                // SafeFileName is the bare file name. Removing it from the full path leaves the
                // folder with its trailing separator, e.g. C:\\r\\x.asc gives C:\\r\\, which
                // ascKonverter joins with another separator.
                string gewaehlterDateinameOhnePfad = eRechnungWaehlen.SafeFileName;
                string incomingPfad = gewaehlteDatei.Replace(gewaehlterDateinameOhnePfad, "");
                ascKonverter(incomingPfad, gewaehlterDateinameOhnePfad);
            }
        }

        // Methode wandelt die Datei in eine pdf-Datei
        private void ascKonverter(string currentDir, string data)
        {
            // Works in two phases. First, every line of the .asc file is sorted by its first three
            // characters into fixed arrays. Then those arrays are drawn with PDFsharp on 590 × 842
            // point pages, and the document is saved in xrechnungen under a timestamp name.
            // Position data is indexed from 1 by POsNr, which advances on each 099 line, so a 099
            // record closes a position. Setting UseWindowsFontsUnderWindows before any XFont is
            // created lets Arial come from the installed Windows fonts.
            PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            PdfDocument document = new PdfDocument();//neues Dokument
            document.Info.Title = "Created with PDFsharp";

            XFont font8, font10, font14, font12;

            PdfPage page = document.AddPage();
            page.Height = 842;
            page.Width = 590;
            //Seite und Schriftart

            XGraphics gfx = XGraphics.FromPdfPage(page);
            // XTextFormatter.DrawString only accepts top-left formats, which is why format uses
            // Near for both alignments; the actual alignment comes from the formatter's Alignment
            // property.
            XStringFormat format = new XStringFormat();
            format.LineAlignment = XLineAlignment.Near;
            format.Alignment = XStringAlignment.Near;

            XStringFormat format_r = new XStringFormat();
            format_r.Alignment = XStringAlignment.Far;
            format_r.LineAlignment = XLineAlignment.Far;



            // Three formatters share one XGraphics: tf aligns left, tf2 aligns right for amounts,
            // and tf_r centres the header labels. Each new page gets its own XGraphics, so all
            // three have to be created again.
            XTextFormatter tf = new XTextFormatter(gfx);
            XTextFormatter tf2 = new XTextFormatter(gfx);
            tf2.Alignment = XParagraphAlignment.Right;
            XTextFormatter tf_r = new XTextFormatter(gfx);
            tf_r.Alignment = XParagraphAlignment.Center;


            // The names do not match the sizes: font14 is 12 point bold and font12 is 9 point
            // regular.
            font10 = new XFont("Arial", 10, XFontStyleEx.Regular);
            font8 = new XFont("Arial", 8, XFontStyleEx.Regular);
            font14 = new XFont("Arial", 12, XFontStyleEx.Bold);       // XFontStyleEx.Regular / XFontStyleEx.Italic / XFontStyleEx.Bold / XFontStyleEx.BoldItalic
            font12 = new XFont("Arial", 9, XFontStyleEx.Regular);



            // wunitmm, 20 points, is the base vertical unit: 0.75 × 20 = 15 points per line in the
            // address blocks, 0.5 × 20 = 10 in the contact blocks, and 2 × 20 = 40 per position
            // slot in the table.
            double wunitmm = 20;
            int linkerRand = 20;
            int oberenRand = 20;
            // zeilengroesse is the height of each text box. XTextFormatter does not draw lines
            // that do not fit into the box, so longer text is cut off at the bottom.
            int zeilengroesse = 30;//Abstand der Textzeilen
            int tabulator = 15;
            int abstand = 2;//Breite des Abstands
            XSolidBrush hellgrau = new XSolidBrush(XColors.LightGray);
            XSolidBrush dunkelgrau = new XSolidBrush(XColors.DarkGray);
            XPen Strich = new XPen(XColors.Black);


            // OpenOrCreate with FileShare.None: a missing file is created empty, which yields a
            // page with only the fixed labels, and no other handle can open the file while it is
            // being read.
            FileStream fs = File.Open(currentDir + "\\" + data, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            BufferedStream bs = new BufferedStream(fs);


            // Reads as UTF-8. The using block also encloses drawing and saving, so the .asc file
            // stays locked until the PDF has been written.
            using (StreamReader sr = new StreamReader(bs, System.Text.Encoding.UTF8))
            {
                //einlesen der XRechnung
                string[] position_bezeichnung = new string[22];
                string[] position_besonderes = new string[10];
                int[] position_breite = new int[18];
                string zeilendaten;
                // Every running counter starts at 1, so slot 0 of each array stays empty. After
                // parsing, POsNr is one past the last filled position, and the table loop counts
                // up to it.
                int POsNr = 1; // Zähler Positionsnr
                int rattNr = 1; // Zähler ratt
                int ratterestNr = 1; // Zähler ratterest
                int rattCodeNr = 1; // Zähler rattCode
                int kondArtNr = 1; // Zähler Konditionsarten
                int kondProzentNr = 1; // Zähler Prozentsätze der Konditionen
                int kondBetragNr = 1; // Zähler Beträge der Konditionen
                int artpos = 1; //Zähler artpos
                int posGTIN = 1;// Zähler posGTIN

                // Counts finished positions plus one. A 100 line stores (zwischensummeAnzahl − 1),
                // the number of the position last closed by 099, in front of its text. Example:
                // after two 099 lines the counter is 3, so a 100 line with text X is stored as
                // "2;X".
                int zwischensummeAnzahl = 1;// Zähler Anzahl der Mwst.-Prozentgruppen
                // Header records use the slots 1 to 34 of this array; what each slot holds is
                // fixed only by the case labels below and by where the drawing code prints it.
                string[] beleg_ansprechpartner_informationen = new string[35];
                string[] beleg_zu_rabatt_informationen = new string[19];
                // definieren eines Arrays für die Positionen der Rechnung
                string[] POs = new string[150];
                string[] POsakz = new string[150];
                string[] POsId = new string[150];
                string[] POsWert = new string[150];
                string[] POsMeEinh = new string[150];
                string[] POsMng = new string[150];
                string[] POsZB = new string[150];
                string[] POsAB = new string[150];
                string[] POsZuAblAkz = new string[150];
                string[] POsZuAblartcode = new string[150];
                string[] POsZuAbl = new string[150];
                string[] POsZuAblProzent = new string[150];
                string[] POsZuAblBetrag = new string[150];
                string[] POsZuAblBasis = new string[150];
                string[] POsZuAblMwst = new string[150];
                string[] POsMwstSatz = new string[150];
                string[] POsMwstCode = new string[150];

                string[] ratterest = new string[30];
                string[] ratt = new string[30];
                string[] rattCode = new string[30];
                //definieren eines Arrays für Zusatzinformationen
                string[] POsAnmerkungen = new string[150];
                //Arrays für die Belegkonditionen
                string[] belegKondArt = new string[150];
                string[] belegKondProzent = new string[150];
                string[] belegKondBetrag = new string[150];

                //string-Array für Bedingungen mit Mehrwertsteuer
                string[,] conditions = new string[5, 150];

                // Substring(0, 3) throws on a line shorter than three characters, an empty line
                // included, and that ends the conversion with an exception. Lines with unknown
                // prefixes are skipped.
                while ((zeilendaten = sr.ReadLine()) != null)
                {
                    // Einlesen der EDI-Datei
                    switch (zeilendaten.Substring(0, 3))
                    {
                        // Header records: each prefix in this group fills one fixed slot of
                        // beleg_ansprechpartner_informationen with the text after the prefix. A
                        // repeated prefix overwrites the earlier value. No case writes slot 0, and
                        // 027 goes to slot 34.
                        case "00A":
                            beleg_ansprechpartner_informationen[1] = zeilendaten.Substring(3);
                            break;
                        case "00E":
                            beleg_ansprechpartner_informationen[2] = zeilendaten.Substring(3);
                            break;
                        case "00K":
                            beleg_ansprechpartner_informationen[3] = zeilendaten.Substring(3);
                            break;
                        case "00P":
                            beleg_ansprechpartner_informationen[4] = zeilendaten.Substring(3);
                            break;
                        case "00R":
                            beleg_ansprechpartner_informationen[5] = zeilendaten.Substring(3);
                            break;
                        case "00S":
                            beleg_ansprechpartner_informationen[6] = zeilendaten.Substring(3);
                            break;
                        case "001":
                            beleg_ansprechpartner_informationen[7] = zeilendaten.Substring(3);
                            break;
                        case "002":
                            beleg_ansprechpartner_informationen[8] = zeilendaten.Substring(3);
                            break;
                        case "003":
                            beleg_ansprechpartner_informationen[9] = zeilendaten.Substring(3);
                            break;
                        case "004":
                            beleg_ansprechpartner_informationen[10] = zeilendaten.Substring(3);
                            break;
                        case "010":
                            beleg_ansprechpartner_informationen[11] = zeilendaten.Substring(3);
                            break;
                        case "011":
                            beleg_ansprechpartner_informationen[12] = zeilendaten.Substring(3);
                            break;
                        case "012":
                            beleg_ansprechpartner_informationen[13] = zeilendaten.Substring(3);
                            break;
                        case "013":
                            beleg_ansprechpartner_informationen[14] = zeilendaten.Substring(3);
                            break;
                        case "014":
                            beleg_ansprechpartner_informationen[15] = zeilendaten.Substring(3);
                            break;
                        case "015":
                            beleg_ansprechpartner_informationen[16] = zeilendaten.Substring(3);
                            break;
                        case "016":
                            beleg_ansprechpartner_informationen[17] = zeilendaten.Substring(3);
                            break;
                        case "017":
                            beleg_ansprechpartner_informationen[18] = zeilendaten.Substring(3);
                            break;
                        case "027":
                            beleg_ansprechpartner_informationen[34] = zeilendaten.Substring(3);
                            break;
                        case "028":
                            beleg_ansprechpartner_informationen[19] = zeilendaten.Substring(3);
                            break;
                        case "029":
                            beleg_ansprechpartner_informationen[20] = zeilendaten.Substring(3);
                            break;
                        case "030":
                            beleg_ansprechpartner_informationen[21] = zeilendaten.Substring(3);
                            break;
                        case "031":
                            beleg_ansprechpartner_informationen[22] = zeilendaten.Substring(3);
                            break;
                        case "032":
                            beleg_ansprechpartner_informationen[23] = zeilendaten.Substring(3);
                            break;
                        case "033":
                            beleg_ansprechpartner_informationen[24] = zeilendaten.Substring(3);
                            break;
                        case "034":
                            beleg_ansprechpartner_informationen[25] = zeilendaten.Substring(3);
                            break;
                        case "041":
                            beleg_ansprechpartner_informationen[26] = zeilendaten.Substring(3);
                            break;
                        case "043":
                            beleg_ansprechpartner_informationen[27] = zeilendaten.Substring(3);
                            break;
                        case "044":
                            beleg_ansprechpartner_informationen[28] = zeilendaten.Substring(3);
                            break;
                        case "045":
                            beleg_ansprechpartner_informationen[29] = zeilendaten.Substring(3);
                            break;
                        case "046":
                            beleg_ansprechpartner_informationen[30] = zeilendaten.Substring(3);
                            break;
                        case "047":
                            beleg_ansprechpartner_informationen[31] = zeilendaten.Substring(3);
                            break;
                        case "048":
                            beleg_ansprechpartner_informationen[32] = zeilendaten.Substring(3);
                            break;
                        case "049":
                            beleg_ansprechpartner_informationen[33] = zeilendaten.Substring(3);
                            break;

                        // Position records 068 to 099 write into index POsNr of the parallel
                        // arrays, and each one also sets its column label and width for the table.
                        // The array names do not match their content: POsZuAblBetrag, for example,
                        // holds the value shown under Bestellnr.
                        case "068":
                            position_bezeichnung[0] = "Positionsnr.";
                            position_bezeichnung[1] = "GTIN";
                            // 068 carries "value;alternative id". Without a second field, the
                            // running counter posGTIN becomes the shown position id. Example:
                            // "068400123" gives POs "400123" and POsId "1" for the first position,
                            // while "068400123;A7" gives POsId "A7".
                            string[] altern = zeilendaten.Substring(3).Split(';');

                            try   //überprüfen ob ein alterner Positionscode vorhanden ist  
                            {
                                POsId[POsNr] = altern[1]; //ansonsten ist er gleich der fortlaufenden Postionsnr   
                            }
                            catch (Exception ex)
                            {
                                POsId[POsNr] = posGTIN + "";
                            }

                            POs[POsNr] = altern[0]; //GTIN

                            position_breite[0] = 60;
                            position_breite[1] = 80;

                            posGTIN++;
                            break;
                        case "070":
                            position_bezeichnung[2] = "Lieferantenartnr.";
                            POsakz[POsNr] = zeilendaten.Substring(3);
                            position_breite[2] = 80;
                            break;
                        case "071":
                            position_bezeichnung[3] = "Kundenartnr.";
                            POsWert[POsNr] = zeilendaten.Substring(3);
                            position_breite[3] = 80;
                            break;
                        case "072":
                            // 072 is stored only when its text is not exactly "1"; it is later
                            // drawn as an extra line under the position.
                            if (zeilendaten.Substring(3).Equals("1") == false)
                            {
                                POsMeEinh[POsNr] = zeilendaten.Substring(3);
                            }
                            break;
                        case "073":
                            position_bezeichnung[5] = "ME";
                            POsZB[POsNr] = zeilendaten.Substring(3);
                            position_breite[5] = 40;
                            break;
                        case "082":
                            position_bezeichnung[6] = "Menge";
                            POsMng[POsNr] = zeilendaten.Substring(3);
                            position_breite[6] = 50;
                            break;
                        case "084":
                            position_bezeichnung[7] = "MoB";
                            POsAB[POsNr] = zeilendaten.Substring(3);
                            position_breite[7] = 50;
                            break;
                        case "085":
                            POsZuAblAkz[POsNr] = zeilendaten.Substring(3);
                            break;
                        case "086":
                            position_bezeichnung[9] = "Positionsbetrag";
                            POsZuAblartcode[POsNr] = zeilendaten.Substring(3);
                            position_breite[9] = 95;
                            break;
                        case "087":
                            position_bezeichnung[10] = "Zu-/Abschläge";
                            POsZuAbl[POsNr] = zeilendaten.Substring(3);
                            position_breite[10] = 80;
                            break;

                        //Wenn MoB gleich EK oder VK angelegt ist nach folgender Zeile überprüfen und ein zusätzliches Objekt für EK/VK erstellen
                        case "091":
                            position_bezeichnung[11] = "Einzelpreis";
                            // Only the part before the first ';' is kept. Example: "12,50;EUR"
                            // stores "12,50".
                            if (zeilendaten.Substring(3).Contains(";"))
                            {
                                string[] felder = zeilendaten.Substring(3).Split(';');
                                POsZuAblProzent[POsNr] = felder[0];
                            }
                            else
                                POsZuAblProzent[POsNr] = zeilendaten.Substring(3);
                            position_breite[11] = 45;
                            break;
                        case "094":
                            position_bezeichnung[12] = "Bestellnr.";
                            POsZuAblBetrag[POsNr] = zeilendaten.Substring(3);
                            position_breite[12] = 60;
                            break;
                        case "095":
                            position_bezeichnung[13] = "Bestelldatum";
                            POsZuAblBasis[POsNr] = zeilendaten.Substring(3);
                            position_breite[13] = 70;
                            break;
                        case "096":
                            position_bezeichnung[14] = "Auftragsnr.";
                            POsZuAblMwst[POsNr] = zeilendaten.Substring(3);
                            position_breite[14] = 65;
                            break;
                        case "097":
                            position_bezeichnung[15] = "Lieferscheinnr.";
                            POsMwstSatz[POsNr] = zeilendaten.Substring(3);
                            position_breite[15] = 80;
                            break;
                        case "098":
                            position_bezeichnung[16] = "Lieferscheindatum";
                            POsMwstCode[POsNr] = zeilendaten.Substring(3);
                            position_breite[16] = 80;
                            break;
                        case "099":
                            position_bezeichnung[17] = "MwSt";
                            // Same cut at the first ';' for the value shown in the MwSt column.
                            if (zeilendaten.Substring(3).Contains(";"))
                            {
                                string[] felder = zeilendaten.Substring(3).Split(';');
                                POsAnmerkungen[POsNr] = felder[0]; //MwSt
                            }
                            else
                                POsAnmerkungen[POsNr] = zeilendaten.Substring(3); //MwSt
                            position_breite[17] = 50;
                            // 099 closes the current position. Any later position record goes to
                            // the next index, and the position count used for conditions moves on
                            // with it.
                            POsNr++;
                            zwischensummeAnzahl++;
                            break;

                        // Records 100 to 104 form one condition row at index artpos, and 104
                        // closes that row. The number of the preceding position stored in the 100
                        // text is what the table loop uses to attach the row to its position.
                        case "100":
                            conditions[1, artpos] = (zwischensummeAnzahl - 1) + ";" + zeilendaten.Substring(3);
                            break;
                        case "102":
                            conditions[2, artpos] = zeilendaten.Substring(3);
                            break;
                        case "103":
                            conditions[3, artpos] = zeilendaten.Substring(3);
                            break;
                        case "104":
                            conditions[4, artpos] = zeilendaten.Substring(3);
                            artpos++;
                            break;

                        // Totals and payment terms go into beleg_zu_rabatt_informationen by fixed
                        // slot. 061, 063 and 065 also append to the lists for the document
                        // condition table, and 156, 157 and 158 to the three tax lists.
                        case "051":
                            beleg_zu_rabatt_informationen[1] = zeilendaten.Substring(3);
                            break;
                        case "052":
                            beleg_zu_rabatt_informationen[2] = zeilendaten.Substring(3);
                            break;
                        case "053":
                            beleg_zu_rabatt_informationen[3] = zeilendaten.Substring(3);
                            break;
                        case "054":
                            beleg_zu_rabatt_informationen[4] = zeilendaten.Substring(3);
                            break;
                        case "055":
                            beleg_zu_rabatt_informationen[5] = zeilendaten.Substring(3);
                            break;
                        case "056":
                            beleg_zu_rabatt_informationen[6] = zeilendaten.Substring(3);
                            break;
                        case "057":
                            beleg_zu_rabatt_informationen[7] = zeilendaten.Substring(3);
                            break;
                        case "061":
                            beleg_zu_rabatt_informationen[8] = zeilendaten.Substring(3);
                            // A repeated 061 overwrites slot 8 but appends a new entry to
                            // belegKondArt, so the table lists every one while slot 8 keeps only
                            // the last.
                            belegKondArt[kondArtNr] = zeilendaten.Substring(3);
                            kondArtNr++;
                            break;
                        case "063":
                            beleg_zu_rabatt_informationen[9] = zeilendaten.Substring(3);
                            belegKondProzent[kondProzentNr] = zeilendaten.Substring(3);
                            kondProzentNr++;
                            break;
                        case "065":
                            beleg_zu_rabatt_informationen[10] = zeilendaten.Substring(3);
                            belegKondBetrag[kondBetragNr] = zeilendaten.Substring(3);
                            kondBetragNr++;
                            break;
                        case "145":
                            beleg_zu_rabatt_informationen[11] = zeilendaten.Substring(3);
                            break;
                        case "148":
                            beleg_zu_rabatt_informationen[12] = zeilendaten.Substring(3);
                            break;
                        case "149":
                            beleg_zu_rabatt_informationen[13] = zeilendaten.Substring(3);
                            break;
                        case "150":
                            beleg_zu_rabatt_informationen[14] = zeilendaten.Substring(3);
                            break;
                        case "151":
                            beleg_zu_rabatt_informationen[15] = zeilendaten.Substring(3);
                            break;

                        case "156":
                            beleg_zu_rabatt_informationen[16] = zeilendaten.Substring(3);

                            // 156, 157 and 158 fill ratt, ratterest and rattCode at their own
                            // counters; the tax table reads all three at the same index, so they
                            // pair up only when the records come in matching numbers.
                            ratt[rattNr] = zeilendaten.Substring(3);
                            rattNr++;
                            break;
                        case "157":
                            beleg_zu_rabatt_informationen[17] = zeilendaten.Substring(3);
                            ratterest[ratterestNr] = zeilendaten.Substring(3);
                            ratterestNr++;
                            break;
                        case "158":
                            beleg_zu_rabatt_informationen[18] = zeilendaten.Substring(3);
                            rattCode[rattCodeNr] = zeilendaten.Substring(3);
                            rattCodeNr++;
                            break;
                    }
                }

                //Beginn
                double mm = 0.75 * wunitmm;
                // Both columns start at counter value 2, so the first left-hand line is at y = 15
                // × 2 = 30.
                int lineHeight = 2; // Initialisierung für die Zeile 

                
                //Absender
                int lineHeighter = 2; // Initialisierung für die Zeile 
                tf.DrawString("Rechnungssteller:", font12, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width, zeilengroesse));

                lineHeight++;
                // A null slot skips the whole block; the heading above is drawn anyway.
                if (beleg_ansprechpartner_informationen[27] != null)
                {
                    int plz_absender = 0;
                    // Pads the record with ';' to at least seven fields so indices 4 to 6 always
                    // exist. Example: "A;B;C" has 3 fields, gets four more ';' and splits into
                    // seven.
                    string[] absender = (beleg_ansprechpartner_informationen[27] + new string(';', Math.Max(0, 7 - beleg_ansprechpartner_informationen[27].Split(';').Length))).Split(';');
                    foreach (string absend in absender)
                    {
                        // Field 1 is drawn in bold as the name line. Fields 4 to 6 are placed side
                        // by side, 30 points apart, on one line. Once plz_absender reaches 3,
                        // every remaining field adds two lines; with exactly seven fields that
                        // happens once. All comparisons are by text, so another field with the
                        // same text as field 1 or fields 4 to 6 is treated like them. A field
                        // longer than 40 characters reserves an extra line for wrapping.
                        if (absender[1] != null && absender[1] != "" && absend.Equals(absender[1]))
                        {
                            tf.DrawString(absender[1], font14, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.4 * page.Width, zeilengroesse));
                            lineHeight++;
                        }
                        if (absend != "" && absend != absender[1] && absend != absender[4] && absend != absender[5] && absend != absender[6])
                        {
                            tf.DrawString(absend, font12, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeight++;
                        }
                        else if (absend.Equals(absender[4]) || absend.Equals(absender[5]) || absend.Equals(absender[6]))
                        {
                            tf.DrawString(absend, font12, XBrushes.Black, new XRect(linkerRand + 30 * plz_absender, mm * lineHeight, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            plz_absender++;
                        }
                        if (plz_absender == 3)
                        {
                            lineHeight++;
                            lineHeight++;
                        }
                        if (absend.Length > 40)
                        {
                            lineHeight++;
                        }
                    }
                }

                //Empfänger
                tf.DrawString("Rechnungsempfänger:", font12, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width, zeilengroesse));
                lineHeight++;
                if (beleg_ansprechpartner_informationen[19] != null)
                {
                    int plz_empf = 0;
                    // Same seven-field padding and side-by-side fields 4 to 6 as the sender block,
                    // but normal lines use font10 in boxes half the usual height.
                    string[] empf = (beleg_ansprechpartner_informationen[19] + new string(';', Math.Max(0, 7 - beleg_ansprechpartner_informationen[19].Split(';').Length))).Split(';');
                    foreach (string empfan in empf)
                    {
                        if (empf[1] != null && empf[1] != "" && empfan.Equals(empf[1]))
                        {
                            tf.DrawString(empf[1], font14, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.4 * page.Width, zeilengroesse));
                            lineHeight++;
                        }
                        if (empfan != "" && empfan != empf[1] && empfan != empf[4] && empfan != empf[5] && empfan != empf[6])
                        {
                            tf.DrawString(empfan, font10, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width, zeilengroesse * 0.5));
                            lineHeight++;
                        }
                        else if (empfan.Equals(empf[4]) || empfan.Equals(empf[5]) || empfan.Equals(empf[6]))
                        {
                            tf.DrawString(empfan, font10, XBrushes.Black, new XRect(linkerRand + 30 * plz_empf, mm * lineHeight, 0.5 * page.Width, zeilengroesse * 0.5));
                            plz_empf++;
                        }
                        if (plz_empf == 3)
                        {
                            lineHeight++;
                            lineHeight++;
                        }
                        if (empfan.Length>40)
                        {
                            lineHeight++;
                        }
                    }
                }
                // Slot 20 prints as one line under the recipient block when present.
                if (beleg_ansprechpartner_informationen[20] != null)
                {
                    tf.DrawString(beleg_ansprechpartner_informationen[20], font12, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width, zeilengroesse));
                    lineHeight++;
                }
                // Shown when any of the slots 30 to 32 is set. Slots 30 and 32 are split on ';'
                // with one line per non-empty field; slot 31 is one line.
                if (beleg_ansprechpartner_informationen[30] != null || beleg_ansprechpartner_informationen[31] != null || beleg_ansprechpartner_informationen[32] != null)
                {
                    tf.DrawString("Regulierer:", font10, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                    if (beleg_ansprechpartner_informationen[30] != null)
                    {
                        string[] regulierer = beleg_ansprechpartner_informationen[30].Split(';');
                        foreach (string reguliere in regulierer)
                        {
                            if (reguliere != "")
                            {
                                tf.DrawString(reguliere, font10, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                                lineHeight++;
                            }
                        }
                    }
                    if (beleg_ansprechpartner_informationen[31] != null)
                    {
                        tf.DrawString(beleg_ansprechpartner_informationen[31], font10, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                        lineHeight++;
                    }
                    if (beleg_ansprechpartner_informationen[32] != null)
                    {
                        string[] regulierer = beleg_ansprechpartner_informationen[32].Split(';');
                        foreach (string reguliere in regulierer)
                        {
                            if (reguliere != "")
                            {
                                tf.DrawString(reguliere, font10, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                                lineHeight++;
                            }
                        }
                    }
                }

                //Kontakt

                //USTID
                try
                {
                    // The contact block uses 10-point steps and starts six steps lower. Afterwards
                    // lineHeight is moved back by 7, so the net change is the number of lines
                    // drawn minus one. Example: three contact lines give +6 + 3 − 7 = +2.
                    mm = 0.5 * wunitmm;
                    if (beleg_ansprechpartner_informationen[21] != null)
                    {
                        lineHeight = lineHeight + 6; //Zeile



                        // If the record has fewer fields than a test below reads, the first
                        // missing index throws, the catch ends the block early, and the −7 step is
                        // not applied.
                        string[] kontakt = beleg_ansprechpartner_informationen[21].Split(';');
                        if (kontakt[0] != null && kontakt[0] != "")
                        {
                            tf.DrawString("Ust.-ID: ", font8, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(kontakt[0], font8, XBrushes.Black, new XRect(linkerRand + 70, mm * lineHeight, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeight++;
                        }
                        if (kontakt[2] != null && kontakt[1] != "")
                        {
                            tf.DrawString("Ansprechpartner: ", font8, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(kontakt[1], font8, XBrushes.Black, new XRect(linkerRand + 70, mm * lineHeight, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeight++;
                        }
                        if (kontakt[3] != null && kontakt[2] != "")
                        {
                            tf.DrawString("Telefon: ", font8, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(kontakt[2], font8, XBrushes.Black, new XRect(linkerRand + 70, mm * lineHeight, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeight++;
                        }
                        if (kontakt[4] != null && kontakt[3] != "")
                        {
                            tf.DrawString("Fax: ", font8, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(kontakt[3], font8, XBrushes.Black, new XRect(linkerRand + 70, mm * lineHeight, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeight++;
                        }
                        if (kontakt[5] != null && kontakt[4] != "")
                        {
                            tf.DrawString("EMail: ", font8, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(kontakt[4], font8, XBrushes.Black, new XRect(linkerRand + 70, mm * lineHeight, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeight++;
                        }
                        lineHeight = lineHeight - 7; //merken
                    }
                }
                catch { }
                // Back to 15-point steps for the rest of the left column.
                mm = 0.75 * wunitmm;

                //Lieferant
                if (beleg_ansprechpartner_informationen[24] != null)
                {
                    string[] lieferant = beleg_ansprechpartner_informationen[24].Split(';');
                    foreach (string liefe in lieferant)
                    {
                        if (liefe != "")
                        {
                            // Slot 24 prints one line per non-empty field.
                            tf.DrawString(liefe, font8, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width, zeilengroesse));
                            lineHeight++;
                        }
                    }
                }

                if (beleg_ansprechpartner_informationen[22] != null)
                {
                    tf.DrawString("Rechnungsempfänger:", font12, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width, zeilengroesse));
                    lineHeight++;

                    int plz_zurechn = 0;
                    // Same seven-field padding and shared line for fields 4 to 6 as the sender
                    // block; one extra line closes the block.
                    string[] zurechn = (beleg_ansprechpartner_informationen[22] + new string(';', Math.Max(0, 7 - beleg_ansprechpartner_informationen[22].Split(';').Length))).Split(';');
                    foreach (string zueRe in zurechn)
                    {
                        if (zurechn[1] != null && zurechn[1] != "" && zueRe.Equals(zurechn[1]))
                        {
                            tf.DrawString(zurechn[1], font14, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.4 * page.Width, zeilengroesse));
                            lineHeight++;
                        }
                        if (zueRe != "" && zueRe != zurechn[1] && zueRe != zurechn[4] && zueRe != zurechn[5] && zueRe != zurechn[6])
                        {
                            tf.DrawString(zueRe, font10, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width, zeilengroesse * 0.5));//-40 für Breitenanpassung bei OxygenXML
                            lineHeight++;
                        }
                        else if (zueRe.Equals(zurechn[4]) || zueRe.Equals(zurechn[5]) || zueRe.Equals(zurechn[6]))
                        {
                            //Weitere Einstellung für PLZ, ORT und Vorwahl in eine Zeile
                            tf.DrawString(zueRe, font10, XBrushes.Black, new XRect(linkerRand + 30 * plz_zurechn, mm * lineHeight, 0.5 * page.Width, zeilengroesse * 0.5));
                            plz_zurechn++;
                        }
                        if (zueRe.Length > 40)
                        {
                            lineHeight++;
                        }
                    }
                    lineHeight++;
                }
                if (beleg_ansprechpartner_informationen[23] != null)
                {
                    tf.DrawString(beleg_ansprechpartner_informationen[23], font10, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width, zeilengroesse));
                    lineHeight++;
                }
                if (beleg_ansprechpartner_informationen[26] != null)
                {
                    // The value is printed right after its label in the same box.
                    tf.DrawString("GLN Endempfänger: " + beleg_ansprechpartner_informationen[26], font10, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.5 * page.Width, zeilengroesse));
                    lineHeight++;
                }
                

                //POs

                lineHeight++;
                // Title line: slot 7 followed by slot 8 in parentheses. A null slot prints as
                // empty text, so with neither present only " ()" appears.
                tf.DrawString(beleg_ansprechpartner_informationen[7] + " (" + beleg_ansprechpartner_informationen[8] + ")", font14, XBrushes.Black, new XRect(linkerRand, mm * lineHeight, 0.25 * page.Width, zeilengroesse));
                lineHeight++;
                if (beleg_ansprechpartner_informationen[34] != null)
                {
                    tf.DrawString(beleg_ansprechpartner_informationen[34], font8, XBrushes.Black, new XRect(linkerRand, mm * lineHeight + 10, 0.5 * page.Width - 15, zeilengroesse));
                    lineHeight++;
                }
                if (beleg_ansprechpartner_informationen[11] != null)
                {
                    tf.DrawString(beleg_ansprechpartner_informationen[11], font8, XBrushes.Black, new XRect(linkerRand, mm * lineHeight + 10, 0.5 * page.Width - 15, zeilengroesse));
                    // Slot 11 reserves five lines for text that may wrap across several lines.
                    lineHeight = lineHeight + 5;
                }

                // The right column starts at counter value 2 with its own counter, so it is placed
                // independently of how long the left column became.
                tf.DrawString("Lieferung:", font14, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                lineHeighter++;
                lineHeighter++;
                lineHeighter++;

                //Versand an
                mm = 0.5 * wunitmm;
                // From here on the right column uses 10-point steps: the heading above sat at 15 ×
                // 2 = 30, and this label sits at 10 × 5 = 50.
                tf.DrawString("Lieferadresse:", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 70, zeilengroesse)); //70
                if (beleg_ansprechpartner_informationen[25] != null)
                {
                    int plz_lief = 0;
                    // Address fields start 70 points right of the label. Fields 4 to 6 share one
                    // line, 30 points apart, and, as in the sender block, two lines are added once
                    // the third of them is placed.
                    string[] lieferadr = (beleg_ansprechpartner_informationen[25] + new string(';', Math.Max(0, 7 - beleg_ansprechpartner_informationen[25].Split(';').Length))).Split(';');
                    foreach (string lie in lieferadr)
                    {
                        if (lie != "" && lie != lieferadr[4] && lie != lieferadr[5] && lie != lieferadr[6])
                        {
                            tf.DrawString(lie, font8, XBrushes.Black, new XRect(linkerRand + 0.5 * page.Width + 70, mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                        else if (lie.Equals(lieferadr[4]) || lie.Equals(lieferadr[5]) || lie.Equals(lieferadr[6]))
                        {
                            tf.DrawString(lie, font8, XBrushes.Black, new XRect(linkerRand + 0.5 * page.Width + 70 + (30 * plz_lief), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            plz_lief++;
                        }
                        if (plz_lief == 3)
                        {
                            lineHeighter++;
                            lineHeighter++;
                        }
                        if (lie.Length > 30)
                        {
                            lineHeighter++;
                        }
                    }
                }
                try
                {
                    if (beleg_ansprechpartner_informationen[28] != null)
                    {
                        // Each field prints only when non-empty. A record with fewer than seven
                        // fields throws at the first missing index, and the catch skips the
                        // remaining fields.
                        string[] zahlungsdaten = beleg_ansprechpartner_informationen[28].Split(';');
                        if (zahlungsdaten[0] != null && zahlungsdaten[0] != "")
                        {
                            tf.DrawString("Lieferantennr.: ", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(zahlungsdaten[0], font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width + 70), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                        if (zahlungsdaten[1] != null && zahlungsdaten[1] != "")
                        {
                            tf.DrawString("IBAN: ", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(zahlungsdaten[1], font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width + 70), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                        if (zahlungsdaten[2] != null && zahlungsdaten[2] != "")
                        {
                            tf.DrawString("BIC: ", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(zahlungsdaten[2], font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width + 70), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                        if (zahlungsdaten[3] != null && zahlungsdaten[3] != "")
                        {
                            tf.DrawString("Leitweg-ID: ", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(zahlungsdaten[3], font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width + 70), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                        if (zahlungsdaten[4] != null && zahlungsdaten[4] != "")
                        {
                            tf.DrawString("Zahlungsmittel: ", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(zahlungsdaten[4], font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width + 70), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                        if (zahlungsdaten[5] != null && zahlungsdaten[5] != "")
                        {
                            tf.DrawString("Mandatsreferenz: ", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(zahlungsdaten[5], font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width + 70), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                        if (zahlungsdaten[6] != null && zahlungsdaten[6] != "")
                        {
                            tf.DrawString("Gläubiger-ID: ", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(zahlungsdaten[6], font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width + 70), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                    }
                }
                catch { }

                try
                {
                    if (beleg_ansprechpartner_informationen[29] != null)
                    {
                        // Same per-field pattern for slot 29: a record shorter than six fields
                        // stops at the first missing index.
                        string[] lieferantenkontakt = beleg_ansprechpartner_informationen[29].Split(';');
                        if (lieferantenkontakt[0] != null && lieferantenkontakt[0] != "")
                        {
                            tf.DrawString("Ust.-ID(Lieferant): ", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(lieferantenkontakt[0], font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width + 70), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                        if (lieferantenkontakt[1] != null && lieferantenkontakt[1] != "")
                        {
                            tf.DrawString("Ust.-ID(Eigene): ", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(lieferantenkontakt[1], font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width + 70), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                        if (lieferantenkontakt[2] != null && lieferantenkontakt[2] != "")
                        {
                            tf.DrawString("Ansprechpartner: ", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(lieferantenkontakt[2], font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width + 70), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                        if (lieferantenkontakt[3] != null && lieferantenkontakt[3] != "")
                        {
                            tf.DrawString("Telefon: ", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(lieferantenkontakt[3], font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width + 70), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                        if (lieferantenkontakt[4] != null && lieferantenkontakt[4] != "")
                        {
                            tf.DrawString("Fax: ", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(lieferantenkontakt[4], font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width + 70), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                        if (lieferantenkontakt[5] != null && lieferantenkontakt[5] != "")
                        {
                            tf.DrawString("Email: ", font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            tf.DrawString(lieferantenkontakt[5], font8, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width + 70), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand) - 70, zeilengroesse));//-40 für Breitenanpassung bei OxygenXML
                            lineHeighter++;
                        }
                    }
                }
                catch { }


                lineHeighter++;
                // Label and value pairs: the label sits at the left of the right column, the value
                // 100 points further right, and the counter moves on only with the value line.
                if (beleg_ansprechpartner_informationen[9] != null)
                {
                    tf.DrawString("Belegdatum: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                }
                if (beleg_ansprechpartner_informationen[9] != null)
                {
                    tf.DrawString(beleg_ansprechpartner_informationen[9], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    lineHeighter++;
                }
                if (beleg_ansprechpartner_informationen[10] != null)
                {
                    tf.DrawString("Lieferdatum: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                }
                if (beleg_ansprechpartner_informationen[10] != null)
                {
                    tf.DrawString(beleg_ansprechpartner_informationen[10], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    lineHeighter++;
                }
                if (beleg_ansprechpartner_informationen[14] != null)
                {
                    tf.DrawString("Lieferscheinnr.: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                }
                if (beleg_ansprechpartner_informationen[14] != null)
                {
                    tf.DrawString(beleg_ansprechpartner_informationen[14], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    lineHeighter++;
                }
                if (beleg_ansprechpartner_informationen[15] != null)
                {
                    tf.DrawString("Lieferscheindatum: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                }
                if (beleg_ansprechpartner_informationen[15] != null)
                {
                    tf.DrawString(beleg_ansprechpartner_informationen[15], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    lineHeighter++;
                }
                if (beleg_ansprechpartner_informationen[16] != null)
                {
                    tf.DrawString("Rechnungslistennr.: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                }
                if (beleg_ansprechpartner_informationen[16] != null)
                {
                    tf.DrawString(beleg_ansprechpartner_informationen[16], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    lineHeighter++;
                }
                if (beleg_ansprechpartner_informationen[17] != null)
                {
                    tf.DrawString("Rechnungslistendatum: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                }
                if (beleg_ansprechpartner_informationen[17] != null)
                {
                    tf.DrawString(beleg_ansprechpartner_informationen[17], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    lineHeighter++;
                }
                if (beleg_ansprechpartner_informationen[18] != null)
                {
                    tf.DrawString("Abkommensnr.: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                }
                if (beleg_ansprechpartner_informationen[18] != null)
                {
                    tf.DrawString(beleg_ansprechpartner_informationen[18], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    lineHeighter++;
                }
                if (beleg_ansprechpartner_informationen[12] != null)
                {
                    tf.DrawString("Kundenbestellnr.: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                }
                if (beleg_ansprechpartner_informationen[12] != null)
                {
                    tf.DrawString(beleg_ansprechpartner_informationen[12], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    lineHeighter++;
                }
                if (beleg_ansprechpartner_informationen[13] != null)
                {
                    tf.DrawString("Bestelldatum: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                }
                if (beleg_ansprechpartner_informationen[13] != null)
                {
                    tf.DrawString(beleg_ansprechpartner_informationen[13], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm * lineHeighter, 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    lineHeighter++;
                }



                // Turns both column counters into y positions: the right column in 10-point steps,
                // the left in 15-point steps, each plus the 20-point margin. The table starts 100
                // points below the lower of the two. Example: lineHeighter 20 gives 220 and
                // lineHeight 18 gives 290, so the table starts at y = 390.
                double laenge1 = oberenRand + (mm * (lineHeighter));
                double laenge2 = oberenRand + (0.75 * wunitmm * (lineHeight));

                if (laenge1 > laenge2)
                {
                    mm = laenge1;
                }
                else
                {
                    mm = laenge2;
                }

                mm = mm + 100;
                // Zeilenanfang counts table rows on the current page in 40-point slots.
                // hellgrauzaehler counts page breaks, zaehler is the 1-based position number used
                // to match conditions, and zaehl_art_rab walks through the condition rows in
                // order.
                double Zeilenanfang = 0;
                int hellgrauzaehler = 0;
                int zaehler = 1;
                int zaehl_art_rab = 1;
                double mm2 = mm;
                // Iteration 0 draws the header. Iterations 1 to POsNr − 1 draw the positions
                // filled by the parser.
                for (int z = 0; z < POsNr; z++)
                {
                    // Each row's y is computed again from Zeilenanfang and then shifted by the
                    // table start on the first page, or by the top margin on later pages.
                    mm = (2 * wunitmm * Zeilenanfang);


                    //Positionen
                    if (Zeilenanfang == 0)
                    {
                        //Kopfzeile
                        if (z == 0)
                        {
                            mm = mm + mm2;
                        }
                        else
                        {
                            mm = mm + oberenRand;
                        }
                        // The dark header bar spans the page width minus both margins, 550 points,
                        // and is 30 points high (15 + 0.75 × 20).
                        gfx.DrawRectangle(dunkelgrau, linkerRand, mm, 590 - (2 * linkerRand), tabulator + (0.75 * wunitmm));
                        // Header cells are placed left to right in the order below, each only if
                        // its record type occurred somewhere in the file. lsum1 adds up the widths
                        // for the first header line, lsum2 for the second.
                        int lsum1 = 0; //Länge Postionen dynamisch ermitteln von erste Position
                        int lsum2 = 0;
                        if (position_bezeichnung[0] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[0], font10, XBrushes.White, new XRect(linkerRand, mm, position_breite[0], zeilengroesse), format);
                            lsum1 = lsum1 + position_breite[0];
                        }
                        if (position_bezeichnung[1] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[1], font10, XBrushes.White, new XRect(linkerRand + lsum1 + abstand, mm, position_breite[1], zeilengroesse), format);
                            lsum1 = lsum1 + position_breite[1];
                        }
                        if (position_bezeichnung[2] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[2], font10, XBrushes.White, new XRect(linkerRand + lsum1 + abstand, mm, position_breite[2], zeilengroesse), format);
                            lsum1 = lsum1 + position_breite[2];
                        }
                        if (position_bezeichnung[6] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[6], font10, XBrushes.White, new XRect(linkerRand + lsum1 + abstand, mm, position_breite[6], zeilengroesse), format);
                            lsum1 = lsum1 + position_breite[6];
                        }
                        if (position_bezeichnung[5] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[5], font10, XBrushes.White, new XRect(linkerRand + lsum1 + abstand, mm, position_breite[5], zeilengroesse), format);
                            lsum1 = lsum1 + position_breite[5];
                        }
                        if (position_bezeichnung[11] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[11], font10, XBrushes.White, new XRect(linkerRand + lsum1 + abstand, mm, position_breite[11], zeilengroesse), format);
                            lsum1 = lsum1 + position_breite[11];
                        }
                        if (position_bezeichnung[9] != null)
                        {
                            tf2.DrawString(position_bezeichnung[9], font10, XBrushes.White, new XRect(linkerRand + lsum1 + abstand, mm, position_breite[9], zeilengroesse), format);
                            lsum1 = lsum1 + position_breite[9];
                        }
                        if (position_bezeichnung[17] != null)
                        {
                            tf2.DrawString(position_bezeichnung[17], font10, XBrushes.White, new XRect(linkerRand + lsum1 + abstand, mm, position_breite[17], zeilengroesse), format);
                            lsum1 = lsum1 + position_breite[17];
                        }
                        // The second header line sits 15 points lower and starts again at the left
                        // margin with its own width sum.
                        if (position_bezeichnung[3] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[3], font10, XBrushes.White, new XRect(linkerRand, mm + (0.75 * wunitmm), position_breite[3], zeilengroesse), format);
                            lsum2 = lsum2 + position_breite[3];
                        }
                        if (position_bezeichnung[4] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[4], font10, XBrushes.White, new XRect(linkerRand + lsum2 + abstand, mm + (0.75 * wunitmm), position_breite[4], zeilengroesse), format);
                            lsum2 = lsum2 + position_breite[4];
                        }
                        if (position_bezeichnung[7] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[7], font10, XBrushes.White, new XRect(linkerRand + lsum2 + abstand, mm + (0.75 * wunitmm), position_breite[7], zeilengroesse), format);
                            lsum2 = lsum2 + position_breite[7];
                        }
                        if (position_bezeichnung[10] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[10], font10, XBrushes.White, new XRect(linkerRand + lsum2 + abstand, mm + (0.75 * wunitmm), position_breite[10], zeilengroesse), format);
                            lsum2 = lsum2 + position_breite[10];
                        }
                        if (position_bezeichnung[12] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[12], font10, XBrushes.White, new XRect(linkerRand + lsum2 + abstand, mm + (0.75 * wunitmm), position_breite[12], zeilengroesse), format);
                            lsum2 = lsum2 + position_breite[12];
                        }
                        if (position_bezeichnung[13] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[13], font10, XBrushes.White, new XRect(linkerRand + lsum2 + abstand, mm + (0.75 * wunitmm), position_breite[13], zeilengroesse), format);
                            lsum2 = lsum2 + position_breite[13];
                        }
                        if (position_bezeichnung[14] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[14], font10, XBrushes.White, new XRect(linkerRand + lsum2 + abstand, mm + (0.75 * wunitmm), position_breite[14], zeilengroesse), format);
                            lsum2 = lsum2 + position_breite[14];
                        }
                        if (position_bezeichnung[15] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[15], font10, XBrushes.White, new XRect(linkerRand + lsum2 + abstand, mm + (0.75 * wunitmm), position_breite[15], zeilengroesse), format);
                            lsum2 = lsum2 + position_breite[15];
                        }
                        if (position_bezeichnung[16] != null)
                        {
                            tf_r.DrawString(position_bezeichnung[16], font10, XBrushes.White, new XRect(linkerRand + lsum2 + abstand, mm + (0.75 * wunitmm), position_breite[16], zeilengroesse), format);
                            lsum2 = lsum2 + position_breite[16];
                        }

                        // The header takes one and a half slots, 60 points.
                        Zeilenanfang += 1.5;
                    }
                    else
                    {
                        // On the first page, position rows are shifted by the table start minus
                        // the margin.
                        if (hellgrauzaehler == 0)
                        {
                            mm = mm + mm2 - oberenRand;
                        }
                        bool WechselNoetig = false;
                        // anfang tracks the x position in the first row. A column that has a label
                        // but no value for this position still moves it on, so the columns stay
                        // aligned with the header.
                        int anfang = linkerRand;
                        int anfang2 = 2 * linkerRand; // Position für die zweite Zeile

                        //Postionen
                        if (POsId[z] != null)
                        {
                            // The position id is indented by 15 points inside its column.
                            tf.DrawString(POsId[z], font12, XBrushes.Black, new XRect(anfang + 15, mm, position_breite[0] - 15, zeilengroesse));
                            anfang = anfang + position_breite[0];
                        }
                        else if (position_bezeichnung[0] != null)
                        {
                            anfang = anfang + position_breite[0];
                        }

                        if (POs[z] != null)
                        {
                            tf.DrawString(POs[z], font12, XBrushes.Black, new XRect(anfang, mm, position_breite[1], zeilengroesse));
                            anfang = anfang + position_breite[1];
                        }
                        else if (position_bezeichnung[1] != null)
                        {
                            anfang = anfang + position_breite[1];
                        }

                        if (POsakz[z] != null)
                        {
                            tf.DrawString(POsakz[z], font12, XBrushes.Black, new XRect(anfang, mm, position_breite[2], zeilengroesse));
                            anfang = anfang + position_breite[2];
                        }
                        else if (position_bezeichnung[2] != null)
                        {
                            anfang = anfang + position_breite[2];
                        }

                        // Quantities are right-aligned, 5 points short of the column edge.
                        if (POsMng[z] != null)
                        {
                            tf2.DrawString(POsMng[z], font12, XBrushes.Black, new XRect(anfang, mm, position_breite[6] - 5, zeilengroesse));
                            anfang = anfang + position_breite[6];
                        }
                        else if (position_bezeichnung[6] != null)
                        {
                            anfang = anfang + position_breite[6];
                        }

                        if (POsZB[z] != null)
                        {
                            tf.DrawString(POsZB[z], font12, XBrushes.Black, new XRect(anfang, mm, position_breite[5], zeilengroesse));
                            anfang = anfang + position_breite[5];
                        }
                        else if (position_bezeichnung[5] != null)
                        {
                            anfang = anfang + position_breite[5];
                        }

                        if (POsZuAblProzent[z] != null)
                        {
                            tf2.DrawString(POsZuAblProzent[z], font12, XBrushes.Black, new XRect(anfang, mm, position_breite[5], zeilengroesse));
                            anfang = anfang + position_breite[11];
                        }
                        else if (position_bezeichnung[11] != null)
                        {
                            anfang = anfang + position_breite[11];
                        }

                        // Position amounts are right-aligned in the Positionsbetrag column.
                        if (POsZuAblartcode[z] != null)
                        {
                            tf2.DrawString(POsZuAblartcode[z], font12, XBrushes.Black, new XRect(anfang, mm, position_breite[9], zeilengroesse));
                            anfang = anfang + position_breite[9];
                        }
                        else if (position_bezeichnung[9] != null)
                        {
                            anfang = anfang + position_breite[9];
                        }

                        // The tax value is right-aligned in a box of 0.6 times the amount column
                        // width.
                        if (POsAnmerkungen[z] != null)
                        {
                            tf2.DrawString(POsAnmerkungen[z], font12, XBrushes.Black, new XRect(anfang, mm, position_breite[9] *0.6, zeilengroesse));
                            anfang = anfang + position_breite[17];
                        }
                        else if (position_bezeichnung[17] != null)
                        {
                            anfang = anfang + position_breite[17];
                        }

                        // Zweite Zeile
                        if (POsWert[z] != null)
                        {
                            // The second row starts 40 points from the left and sits 15 points
                            // lower. WechselNoetig records that it holds at least one value.
                            tf.DrawString(POsWert[z], font12, XBrushes.Black, new XRect(anfang2, mm + (0.75 * wunitmm), position_breite[3], zeilengroesse));
                            anfang2 = anfang2 + position_breite[3];
                            WechselNoetig = true;
                        }
                        else if (position_bezeichnung[3] != null)
                        {
                            anfang2 = anfang2 + position_breite[3];
                        }

                        if (POsAB[z] != null)
                        {
                            tf2.DrawString(POsAB[z], font12, XBrushes.Black, new XRect(anfang2, mm + (0.75 * wunitmm), position_breite[7], zeilengroesse));
                            anfang2 = anfang2 + position_breite[7];
                            WechselNoetig = true;
                        }
                        else if (position_bezeichnung[7] != null)
                        {
                            anfang2 = anfang2 + position_breite[7];
                        }
                            
                        // The two-argument XRect constructor call with spaces is the same as the
                        // others; the value comes from record 087.
                        if(POsZuAbl[z] != null)
                        {
                            tf2.DrawString(POsZuAbl[z], font12, XBrushes.Black, new XRect (anfang2, mm + (0.75 * wunitmm), position_breite[10], zeilengroesse ));
                            anfang2 = anfang2 + position_breite[10];
                            WechselNoetig = true;
                        }
                        else if(position_bezeichnung[10] != null)
                        {
                            anfang2 = anfang2 + position_breite[10];
                        }
  
                        if (POsZuAblBetrag[z] != null)
                        {
                            tf.DrawString(POsZuAblBetrag[z], font12, XBrushes.Black, new XRect(anfang2, mm + (0.75 * wunitmm), position_breite[12], zeilengroesse));
                            anfang2 = anfang2 + position_breite[12];
                            WechselNoetig = true;
                        }
                        else if (position_bezeichnung[12] != null)
                        {
                            anfang2 = anfang2 + position_breite[12];
                        }
                        if (POsZuAblBasis[z] != null)
                        {
                            tf.DrawString(POsZuAblBasis[z], font12, XBrushes.Black, new XRect(anfang2, mm + (0.75 * wunitmm), position_breite[13], zeilengroesse));
                            anfang2 = anfang2 + position_breite[13];
                            WechselNoetig = true;
                        }
                        else if (position_bezeichnung[13] != null)
                        {
                            anfang2 = anfang2 + position_breite[13];
                        }
                        if (POsZuAblMwst[z] != null)
                        {
                            tf.DrawString(POsZuAblMwst[z], font12, XBrushes.Black, new XRect(anfang2, mm + (0.75 * wunitmm), position_breite[14], zeilengroesse));
                            anfang2 = anfang2 + position_breite[14];
                            WechselNoetig = true;
                        }
                        else if (position_bezeichnung[14] != null)
                        {
                            anfang2 = anfang2 + position_breite[14];
                        }
                        if (POsMwstSatz[z] != null)
                        {
                            tf.DrawString(POsMwstSatz[z], font12, XBrushes.Black, new XRect(anfang2, mm + (0.75 * wunitmm), position_breite[15], zeilengroesse));
                            anfang2 = anfang2 + position_breite[15];
                            WechselNoetig = true;
                        }
                        else if (position_bezeichnung[15] != null)
                        {
                            anfang2 = anfang2 + position_breite[15];
                        }
                        if (POsMwstCode[z] != null)
                        {
                            tf.DrawString(POsMwstCode[z], font12, XBrushes.Black, new XRect(anfang2, mm + (0.75 * wunitmm), position_breite[16], zeilengroesse));
                            anfang2 = anfang2 + position_breite[16];
                            WechselNoetig = true;
                        }
                        else if (position_bezeichnung[16] != null)
                        {
                            anfang2 = anfang2 + position_breite[16];
                        }

                        // Die Variable mm wird nur eventuell vergrößert, wenn in der zweiten Zeile ein entsprechnder Wert vorhanden war.
                        // Wenn das der Fall ist, wird die Höhe (und evtl. auch die Breite) angepasst.
                        if (WechselNoetig)
                        {
                            // The row grows by 15 points and half a slot only when its second row
                            // has content.
                            mm = mm + (0.75 * wunitmm);
                            Zeilenanfang += (0.5);
                        }

                        // 072 text is drawn below the row, 25 points in and 15 points lower.
                        if (POsMeEinh[z] != null && POsMeEinh[z] != "1")
                        {
                            tf.DrawString(POsMeEinh[z], font12, XBrushes.Black, new XRect(linkerRand + 25, (0.75*oberenRand) + mm , 320, zeilengroesse));
                        }

                        //Rabatte der Positionen
                        int z1 = 1;
                        // Conditions attach to a position through the number stored in field 0 of
                        // their 100 text. The loop takes consecutive condition rows while that
                        // number equals zaehler, and each takes half a slot. When the next row has
                        // no 100 record, the marker "a" ends the loop.
                        int zaehler_art_rab = 0;
                        if (conditions[1, zaehl_art_rab] != null)
                        {
                            string[] rabatt_zu_abschlaege = conditions[1, zaehl_art_rab].Split(';');
                            // The match compares the stored number text with zaehler as text, for
                            // example "2" for the second position.
                            while (rabatt_zu_abschlaege[0].Equals(zaehler) || rabatt_zu_abschlaege[0] ==  zaehler.ToString())
                            {
                                Zeilenanfang = Zeilenanfang + 0.5;
                                if (hellgrauzaehler == 0)
                                {
                                    mm =  (2*wunitmm * Zeilenanfang) + (mm2 - oberenRand);
                                }
                                else
                                {
                                    mm = (2*wunitmm * Zeilenanfang);
                                }
                                // The first condition under a position is pushed down by the
                                // margin; later ones are spaced by zaehler_art_rab steps of 15
                                // points.
                                if (zaehler_art_rab == 0)
                                {
                                    mm = mm + oberenRand;
                                }
                                if (conditions[1, zaehl_art_rab] != null)
                                {
                                    // Condition fields: the type text right-aligned in 75 points,
                                    // then percent, amount and basis in 100-point steps, each with
                                    // its unit suffix.
                                    tf2.DrawString(rabatt_zu_abschlaege[1], font12, XBrushes.Black, new XRect(linkerRand, mm + (zaehler_art_rab * 0.75 * wunitmm), 75, zeilengroesse));
                                }

                                if (conditions[2, zaehl_art_rab] != null)
                                {
                                    tf.DrawString(conditions[2, zaehl_art_rab] + "%", font12, XBrushes.Black, new XRect(linkerRand + (100 * z1), mm + (zaehler_art_rab * 0.75 * wunitmm), 100, zeilengroesse));
                                    z1++;
                                }

                                if (conditions[3, zaehl_art_rab] != null)
                                {
                                    tf.DrawString(conditions[3, zaehl_art_rab] + "€", font12, XBrushes.Black, new XRect(linkerRand + (100 * z1), mm + (zaehler_art_rab * 0.75 * wunitmm), 100, zeilengroesse));
                                    z1++;
                                }

                                if (conditions[4, zaehl_art_rab] != null)
                                {
                                    tf.DrawString(conditions[4, zaehl_art_rab] + "(Zu- oder Abschlagsbasis)", font12, XBrushes.Black, new XRect(linkerRand + (100 * z1), mm + (zaehler_art_rab * 0.75 * wunitmm), 150, zeilengroesse));
                                    z1++;
                                }
                                zwischensummeAnzahl++;
                                z1 = 1;
                                // Both counters move on: zaehl_art_rab across all condition rows
                                // of the file, zaehler_art_rab only within this position.
                                zaehl_art_rab++;
                                zaehler_art_rab++;

                                // Looks ahead to the next condition row to decide whether it still
                                // belongs to this position.
                                if (conditions[1, zaehl_art_rab] != null)
                                {
                                    string[] rabatt_zu_abschlaege_temp = conditions[1, zaehl_art_rab].Split(';');
                                    rabatt_zu_abschlaege[0] = rabatt_zu_abschlaege_temp[0];
                                }
                                else
                                {
                                    rabatt_zu_abschlaege[0] = "a";
                                }
                            }
                        }
                        // Next position number for matching conditions.
                        zaehler++;

                        //Extra Textzeilen zu jeder Position
                        if(POsZuAblAkz[z] != null)
                        {
                            // 085 text is drawn in small type below the row, across the full
                            // width, and then half a slot is added.
                            if (hellgrauzaehler == 0)
                            {
                                mm = (2*wunitmm * Zeilenanfang) + (mm2 - oberenRand);
                                tf.DrawString(POsZuAblAkz[z], font8, XBrushes.Black, new XRect (2 * linkerRand, mm + (1.75 * wunitmm), (page.Width - (2*linkerRand)), zeilengroesse));
                                mm = 2 * wunitmm * Zeilenanfang + mm2;
                                Zeilenanfang = Zeilenanfang + 0.5;
                            }
                            else
                            {
                                tf.DrawString(POsZuAblAkz[z], font8, XBrushes.Black, new XRect(2 * linkerRand, mm + (1.75 * wunitmm), (page.Width - (2 * linkerRand)), zeilengroesse));
                                mm = 2 * wunitmm * Zeilenanfang +oberenRand;
                                Zeilenanfang = Zeilenanfang + 0.5;
                            }
                        }
                        // Separator line under each position, from x = 15 to x = 575.
                        gfx.DrawLine(Strich, linkerRand - 5, oberenRand + mm + (0.65 * wunitmm), linkerRand + 555, oberenRand + mm + (0.65 * wunitmm));
                        Zeilenanfang++;
                        //neue Seite
                        if (mm >= 700)
                        {
                            page = document.AddPage();
                            page.Height = 842;
                            page.Width = 590;
                            gfx = XGraphics.FromPdfPage(page);
                            tf = new XTextFormatter(gfx);
                            tf2 = new XTextFormatter(gfx);
                            tf2.Alignment = XParagraphAlignment.Right;
                            tf_r = new XTextFormatter(gfx);
                            tf_r.Alignment = XParagraphAlignment.Center;

                            Zeilenanfang = 0;

                            font10 = new XFont("Arial", 10, XFontStyleEx.Regular);
                            font8 = new XFont("Arial", 8, XFontStyleEx.Regular);
                            font14 = new XFont("Arial", 12, XFontStyleEx.Bold);
                            hellgrauzaehler++;
                            z--;
                        }
                    }
                }



                //Zusammenfassungen

                mm = mm + wunitmm;

                double mmwst = mm;

                int lineHeight1 = 2;
                int lineHeight2 = 2; 
               
                // The document condition table on the left is drawn only when at least one 061,
                // 063 or 065 record occurred.
                if (beleg_zu_rabatt_informationen[8] != null || beleg_zu_rabatt_informationen[9] != null || beleg_zu_rabatt_informationen[10] != null)
                {
                    tf.DrawString("Belegkonditionen", font14, XBrushes.Black, new XRect(linkerRand, mm + (wunitmm * lineHeight1), 0.5 * page.Width, zeilengroesse));
                    lineHeight1++;
                    tf_r.DrawString("Konditionsart", font10, XBrushes.Black, new XRect(linkerRand, mm + (wunitmm * lineHeight1), 60, zeilengroesse));
                    tf_r.DrawString("Prozentsatz", font10, XBrushes.Black, new XRect(linkerRand + 65, mm + (wunitmm * lineHeight1), 60, zeilengroesse));
                    tf_r.DrawString("Betrag", font10, XBrushes.Black, new XRect(linkerRand + 125, mm + (wunitmm * lineHeight1), 60, zeilengroesse));
                    lineHeight1++;
                    gfx.DrawLine(Strich, linkerRand, mm + (1 * wunitmm * lineHeight1)-5, linkerRand + 180, mm + (1 * wunitmm * lineHeight1)-5);

                    int cursorBelege = 1;
                    // Goes over all 150 slots of belegKondArt, while cursorBelege advances only
                    // after an amount has been drawn. lineHeight2 counts the non-empty type
                    // entries and sets the height of the vertical separators.
                    foreach(string bedingungen in belegKondArt)
                    {
                        if(belegKondArt[cursorBelege] != null)
                        {
                            tf.DrawString(belegKondArt[cursorBelege], font12, XBrushes.Black, new XRect(linkerRand, mm + (wunitmm * lineHeight1), 60, zeilengroesse));
                        }
                        if(belegKondProzent[cursorBelege] != null)
                        {
                            tf2.DrawString(belegKondProzent[cursorBelege], font12, XBrushes.Black, new XRect(linkerRand + 70, mm + (wunitmm * lineHeight1), 40, zeilengroesse));
                        }
                        if(belegKondBetrag[cursorBelege] != null)
                        {
                            tf2.DrawString(belegKondBetrag[cursorBelege], font12, XBrushes.Black, new XRect(linkerRand + 130, mm + (wunitmm * lineHeight1), 40, zeilengroesse));
                            lineHeight1++;
                            cursorBelege++;
                        }
                        if(bedingungen != null && bedingungen != "")
                        {
                            lineHeight1++;
                            lineHeight2++;
                        }
                    }

                    // Vertical separators between the three columns, spanning the rows counted in
                    // lineHeight2.
                    gfx.DrawLine(Strich, linkerRand + 65, mm + (wunitmm * (lineHeight1 - lineHeight2)), linkerRand + 65, mm + (wunitmm * lineHeight1));
                    gfx.DrawLine(Strich, linkerRand + 125, mm + (wunitmm * (lineHeight1 - lineHeight2)), linkerRand + 125, mm + (wunitmm * lineHeight1));
                    lineHeight1++;
                }
                // The totals column on the right starts again at mmwst with its own line counter
                // Zms, one 20-point line per total present.
                mm = mmwst;
                int Zms = 1;
                if (beleg_zu_rabatt_informationen[12] != null)
                {
                    tf.DrawString("Positionssumme: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm + (wunitmm * Zms), 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    tf2.DrawString(beleg_zu_rabatt_informationen[12], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm + (wunitmm * Zms), 70, zeilengroesse));
                    Zms++;
                }
                if (beleg_zu_rabatt_informationen[14] != null)
                {
                    tf.DrawString("Rabattsumme: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm + (wunitmm * Zms), 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    tf2.DrawString(beleg_zu_rabatt_informationen[14], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm + (wunitmm * Zms), 70, zeilengroesse));
                    Zms++;
                }
                if (beleg_zu_rabatt_informationen[13] != null)
                {
                    tf.DrawString("Summe ohne MwSt.: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm + (wunitmm * Zms), 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    tf2.DrawString(beleg_zu_rabatt_informationen[13], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm + (wunitmm * Zms), 70, zeilengroesse));
                    Zms++;
                }

                // The tax line shows the rate from slot 1 when present; otherwise, if an amount
                // exists, it is labelled without a rate.
                if (beleg_zu_rabatt_informationen[1] != null)
                {
                    tf.DrawString("MwSt. (" + beleg_zu_rabatt_informationen[1] + "%) zzgl.: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm + (wunitmm * Zms), 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    tf2.DrawString(beleg_zu_rabatt_informationen[15], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm + (wunitmm * Zms), 70, zeilengroesse));
                    Zms++;
                }
                else if (beleg_zu_rabatt_informationen[15] != null)
                {
                    tf.DrawString("MwSt. zzgl.: ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm + (wunitmm * Zms), 0.5 * page.Width - (2 * linkerRand), zeilengroesse));
                    tf2.DrawString(beleg_zu_rabatt_informationen[15], font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm + (wunitmm * Zms), 70, zeilengroesse));
                    Zms++;
                }
                // Rule above the grand total, across the right half of the page.
                gfx.DrawLine(Strich, linkerRand + (0.5 * page.Width), mm + (wunitmm * Zms)-5, page.Width - linkerRand, mm + (wunitmm * Zms)-5);

                // The grand total label carries slot 2 in parentheses when present. Its value is
                // drawn only when slot 11 exists, and Zms moves on in either case.
                if (beleg_zu_rabatt_informationen[2] != null)
                {
                    tf.DrawString("Gesamtbetrag: (" + beleg_zu_rabatt_informationen[2] + ") ", font10, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm + (wunitmm * Zms), 0.5 * page.Width - (2 * linkerRand), 2 * zeilengroesse));
                }
                else
                {
                    tf.DrawString("Gesamtbetrag: ", font14, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width), mm + (wunitmm * Zms), 0.5 * page.Width - (2 * linkerRand), 2 * zeilengroesse));
                }
                if (beleg_zu_rabatt_informationen[11] != null)
                {
                    tf2.DrawString(beleg_zu_rabatt_informationen[11], font14, XBrushes.Black, new XRect(linkerRand + (0.5 * page.Width) + 100, mm + (wunitmm * Zms), 70, zeilengroesse));
                    Zms++;
                }
                else
                {
                    Zms++;
                }

                // mm becomes the y below the totals. From 650 on, the tax details move to a new
                // page starting at the top margin.
                mm = mm + (wunitmm * Zms);
                if (mm >= 650)
                {
                    page = document.AddPage();
                    page.Height = 842;
                    page.Width = 590;
                    gfx = XGraphics.FromPdfPage(page);
                    tf = new XTextFormatter(gfx);
                    tf2 = new XTextFormatter(gfx);
                    tf2.Alignment = XParagraphAlignment.Right;
                    tf_r = new XTextFormatter(gfx);
                    tf_r.Alignment = XParagraphAlignment.Center;

                    font10 = new XFont("Arial", 10, XFontStyleEx.Regular);
                    font8 = new XFont("Arial", 8, XFontStyleEx.Regular);
                    font14 = new XFont("Arial", 12, XFontStyleEx.Bold);
                    hellgrauzaehler++;
                    mm = oberenRand;
                    lineHeight1 = 0;
                }

                int Zmst = 0;
                if (beleg_zu_rabatt_informationen[16] != null)
                {
                    // One line per 156 entry in the form "rest (rate) + code = sum". If either
                    // text contains the current culture's decimal separator, the sum is multiplied
                    // by 100; then it is rounded, padded to three digits and split before the last
                    // two. Examples with a comma culture: "3,61" + "19,00" = 22.61 → 2261 →
                    // "22,61"; "5" + "0" = 5 → "005" → "0,05".
                    tf.DrawString("Steuerdetails:", font14, XBrushes.Black, new XRect(linkerRand, mm + (wunitmm * lineHeight1), 0.5 * page.Width, zeilengroesse));
                    lineHeight1++;
                    foreach (string ratten in ratt)
                    {
                        if (ratten != null)
                        {
                            if (ratten != "")
                            {
                                string gleich = "";
                                double sum = 0;
                                sum = Convert.ToDouble(rattCode[Zmst]) + Convert.ToDouble(ratterest[Zmst]);
                                if ((rattCode[Zmst] + ratterest[Zmst]).Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                                    sum = sum * 100;
                                string s = Math.Round(sum).ToString("000");
                                int l = s.Length;
                                string s2 = s.Substring(0, l - 2);
                                string s3 = s.Substring(l - 2);
                                gleich = ratterest[Zmst] + " (" + ratt[Zmst] + ")  + " + rattCode[Zmst];
                                tf.DrawString(gleich, font12, XBrushes.Black, new XRect(linkerRand, mm + (wunitmm * lineHeight1), 150, zeilengroesse));
                                tf.DrawString("=", font12, XBrushes.Black, new XRect(150, mm + (wunitmm * lineHeight1), 10, zeilengroesse));
                                tf2.DrawString(s2 + "," + s3, font12, XBrushes.Black, new XRect(150 + linkerRand, mm + (wunitmm * lineHeight1), 70, zeilengroesse));
                                lineHeight1++;
                            }
                        }
                        // Zmst follows the foreach index, so all three tax arrays are read at the
                        // same slot as ratt.
                        Zmst++;
                    }
                    // Underlines the sums and prints the total from slot 11 below them.
                    gfx.DrawLine(Strich, 150, mm + (wunitmm * lineHeight1) - (0.25 * wunitmm), 240, mm + (wunitmm * lineHeight1) - (0.25 * wunitmm));
                    tf.DrawString("Gesamtbetrag: ", font10, XBrushes.Black, new XRect(110, mm + (wunitmm * lineHeight1), 40, zeilengroesse));
                    if (beleg_zu_rabatt_informationen[11] != null)
                    {
                        tf2.DrawString(beleg_zu_rabatt_informationen[11], font10, XBrushes.Black, new XRect(150 + linkerRand, mm + (wunitmm * lineHeight1), 70, zeilengroesse));
                        lineHeight1++;
                    }
                }
                int ZmsVar; //var = Variable

                // Payment terms start below the longer of the two columns (totals in Zms, tax
                // details in lineHeight1) plus one line. Past y = 750 they move to a new page.
                if (Zms < lineHeight1)
                {
                    ZmsVar = lineHeight1;
                }
                else
                {
                    ZmsVar = Zms;
                }
                ZmsVar++;
                double Qmm = mm + (wunitmm * ZmsVar);
                if (Qmm > 750)
                {
                    page = document.AddPage();
                    page.Height = 842;
                    page.Width = 590;
                    gfx = XGraphics.FromPdfPage(page);
                    tf = new XTextFormatter(gfx);
                    tf2 = new XTextFormatter(gfx);
                    tf2.Alignment = XParagraphAlignment.Right;
                    tf_r = new XTextFormatter(gfx);
                    tf_r.Alignment = XParagraphAlignment.Center;

                    font10 = new XFont("Arial", 10, XFontStyleEx.Regular);
                    font8 = new XFont("Arial", 8, XFontStyleEx.Regular);
                    font14 = new XFont("Arial", 12, XFontStyleEx.Bold);
                    hellgrauzaehler++;
                    lineHeight1 = 1;
                    mm = oberenRand;
                    ZmsVar = 0;
                }

                // The first sentence needs both days and date. The discount sentence is chosen by
                // which of the slots 5 to 7 are set, the fullest match first.
                if (beleg_zu_rabatt_informationen[3] != null && beleg_zu_rabatt_informationen[4] != null)
                {
                    tf.DrawString("Zahlung ohne Abzug innerhalb " + beleg_zu_rabatt_informationen[3] + " Tagen bis zum " + beleg_zu_rabatt_informationen[4] + ".", font10, XBrushes.Black, new XRect(linkerRand, mm + (wunitmm * ZmsVar), (page.Width - (2*linkerRand)) , zeilengroesse));
                    ZmsVar++;
                }
                if (beleg_zu_rabatt_informationen[5] != null && beleg_zu_rabatt_informationen[6] != null && beleg_zu_rabatt_informationen[7] != null)
                {
                    tf.DrawString("Zahlungsbedingung mit Abzug von " + beleg_zu_rabatt_informationen[7] + "% innerhalb " + beleg_zu_rabatt_informationen[5] + " Tagen bis zum " + beleg_zu_rabatt_informationen[6] + ".", font10, XBrushes.Black, new XRect(linkerRand, mm + (wunitmm * ZmsVar), (page.Width - (2 * linkerRand)), zeilengroesse));
                    ZmsVar++;
                }
                else if (beleg_zu_rabatt_informationen[5] != null && beleg_zu_rabatt_informationen[6] != null)
                {
                    tf.DrawString("Zahlung mit Abzug innerhalb " + beleg_zu_rabatt_informationen[5] + " Tagen bis zum " + beleg_zu_rabatt_informationen[6] + ".", font10, XBrushes.Black, new XRect(linkerRand, mm + (wunitmm * ZmsVar), (page.Width - (2 * linkerRand)), zeilengroesse));
                    ZmsVar++;
                }
                else if (beleg_zu_rabatt_informationen[5] != null)
                {
                    tf.DrawString("Zahlung mit Abzug innerhalb " + beleg_zu_rabatt_informationen[5] + " Tagen", font10, XBrushes.Black, new XRect(linkerRand, mm + (wunitmm * ZmsVar), (page.Width - (2 * linkerRand)), zeilengroesse));
                    ZmsVar++;
                }

                // Close finishes the document, and Save then writes it. The name is the current
                // time to hundredths of a second.
                document.Close();
                string filename = DateTime.Now.ToString("yyyyMMddHHmmssff");

                // Creates xrechnungen when it is missing, so a new installation can save without
                // setting the folder up by hand.
                if (!Directory.Exists(xrechnungen))
                {
                    Directory.CreateDirectory(xrechnungen);
                }

                document.Save(xrechnungen + "\\" + filename + ".pdf");

                if (pdf_öffnen == true)
                {
                    // Waits six seconds on the UI thread, then lets the shell open the PDF in the
                    // default viewer.
                    Thread.Sleep(6000);
                    Process pdf = new Process();
                    pdf.StartInfo = new ProcessStartInfo(xrechnungen + "\\" + filename + ".pdf")
                    {
                        UseShellExecute = true
                    };
                    pdf.Start();
                }
            }
        }
        //Ende [ Methode wandelt die Datei in eine pdf-Datei ]

        private void listmessage_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Removes the lock file on every close, including the confirmed exit from the menu,
            // which also passes through this event.
            File.Delete("basics.lck");
        }

        private void idLabel_Click(object sender, EventArgs e)
        {
            // The label's image opens the same help page as the Help menu.
            Process.Start(new ProcessStartInfo("https://wiki.vendor.example/index.php?title=Rentarix_BASICS") { UseShellExecute = true });
        }

        private bool ListFiles(string sDir)
        {
            // Rebuilds listBox1 from anhangliste. The HTML is split on "<br>", and for each piece
            // the text before "<a href", minus its last two characters, becomes an entry; "name -
            // <a href=…>" gives "name " with its trailing space. A piece shorter than two
            // characters, such as the empty text after a final "<br>", throws; the catch writes to
            // the console and the method returns false, keeping the entries added so far.
            bool returnValue = false;
            listBox1.Items.Clear();
            try
            {
                string[] lines = sDir.Split("<br>");
                foreach (string stri in lines)
                {
                    string[] strings = stri.Split("<a href");
                    listBox1.Items.Add(strings[0].Substring(0, strings[0].Length - 2));
                }
                returnValue = true;
            }
            catch (Exception excpt)
            {
                Console.WriteLine("Exception: " + excpt.Message);
                Console.WriteLine("StackTrace: " + excpt.StackTrace);
            }
            return returnValue;
        }

        private void listBox1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            string name = listBox1.SelectedItems[0].ToString();
            try
            {
                // Builds the path under messages\\anhang in the working directory and turns down
                // names that resolve outside it, such as "..\\x". Every failure, the turned-down
                // name included, shows the "no longer present" message. Links followed from HTML
                // are checked against server_path instead.
                string anhangPfad = Environment.CurrentDirectory + "\\messages\\anhang\\" + name;
                if (!LiegtInVerzeichnis(anhangPfad, Environment.CurrentDirectory + "\\messages\\anhang"))
                {
                    throw new FileNotFoundException(anhangPfad);
                }
                Process.Start(new ProcessStartInfo(anhangPfad) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Die Datei (" + name + ") konnte nicht geöffnet werden, da sie im Verzeichnis '" + Environment.CurrentDirectory + "\\messages\\anhang' nicht mehr vorhanden ist.");
            }
        }

        private void Listmessage_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                // Checks the row under the pointer for any mouse button, before MouseClick runs.
                // Over empty space GetItemAt returns null, and the resulting exception is ignored.
                listmessage.GetItemAt(e.X, e.Y).Checked = true;//markiert die Mail, die mit der rechten Maustaste angeklickt wurde
            }
            catch
            {
            }
            // A right click on a row opens the context menu at the cursor; its three items call
            // the same helpers as the buttons.
            if (e.Button == MouseButtons.Right)
            {
                if (listmessage.GetItemAt(e.X, e.Y) != null)
                {
                    //Show Cantext
                    contextMenuStrip1.Show(Cursor.Position);
                }
            }
        }

        private void toolStripMenuItem2_Click(object sender, EventArgs e)
        {
            //menu Löschen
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
            // The count is taken once. The loop indexes CheckedItems, which stays stable because
            // the list is reloaded only after the loop.
            int count = listmessage.CheckedItems.Count;
            if (count == 0)
            {
                MessageBox.Show("Keine Nachrichten ausgewählt");
            }
            else
            {
                // Both questions are asked before anything happens. If the first is answered No,
                // nothing is deleted at all, not even the database entries.
                DialogResult result = MessageBox.Show("Sollen die Nachrichten lokal gelöscht werden?", "rentaRix",
                    MessageBoxButtons.YesNo);
                DialogResult erg = MessageBox.Show("Soll der dazugehörige Datenbankeintrag auch gelöscht werden? (Empfohlen)", "rentaRix",
                    MessageBoxButtons.YesNo);
                string config_d = "";
                if (result == DialogResult.Yes)
                {
                    using (SQLiteConnection con = new SQLiteConnection(@"Data Source=" + server_path + "\\rentarix.sqlite"))
                    {
                        con.Open();

                        for (int i = 0; i < count; i++)
                        {
                            // The id is read from the second column, with the same wrapper
                            // stripping as in mailExternOeffnen.
                            string SubIte_Text = listmessage.CheckedItems[i].SubItems[1].Text;
                            SubIte_Text = SubIte_Text.Replace("ListViewSubItem: {", "");
                            SubIte_Text = SubIte_Text.Trim('}');


                            SQLiteCommand comm1 = new SQLiteCommand(@"SELECT * from eml WHERE id = @id", con);
                            comm1.Parameters.AddWithValue("@id", SubIte_Text);
                            SQLiteDataReader dr = comm1.ExecuteReader();
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    
                                    // The file path comes from betreff, so rows that share a
                                    // betreff point to the same file, and deleting one removes the
                                    // file for all of them.
                                    config_d = emails + "\\" + dr.GetString(dr.GetOrdinal("betreff")) + ".eml";           
                                    if (result == DialogResult.Yes && File.Exists(config_d))
                                    {
                                        try
                                        {
                                            // Read-only is cleared so that File.Delete can remove
                                            // the file.
                                            new FileInfo(config_d).IsReadOnly = false;
                                            File.Delete(config_d);
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show("Die Datei " + config_d + " konnte nicht gelöscht werden");
                                        }
                                    }
                                }
                            }
                            dr.Close();

                            // The database row is deleted separately from the file. With the
                            // second answer No, the row stays and comes back after the reload.
                            if (erg == DialogResult.Yes)
                            {
                                try
                                {
                                    SQLiteCommand comm11 = new SQLiteCommand(@"DELETE FROM eml WHERE id= @id", con);
                                    comm11.Parameters.AddWithValue("@id", SubIte_Text);
                                    comm11.ExecuteNonQuery();// Verbindungsaufbau
                                }
                                catch (Exception e1)
                                {
                                    MessageBox.Show("Die Datei " + config_d + " konnte nicht aus der Datenbank gelöscht werden " + e1.ToString());
                                }
                            }
                        }
                        con.Close();
                    }
                    // The reload drops the deleted rows and clears every checkmark.
                    einlesen(1);
                }
            }
        }

        private void extern_oeffnen()
        {
            // For each checked row the file path is looked up and mailExternOeffnen is called.
            // That method reloads the list with einlesen at its end, which rebuilds every row
            // unchecked. Failures inside an iteration are swallowed.
            int count = listmessage.CheckedItems.Count;
            if (count == 0)
            {
                MessageBox.Show("Keine Nachrichten ausgewählt");
            }
            else
            {
                using (SQLiteConnection con = new SQLiteConnection(@"Data Source=" + server_path + "\\rentarix.sqlite"))
                {
                    con.Open();

                    for (int i = 0; i < count; i++)
                    {
                        string config_d = "";
                        string SubIte_Text = listmessage.CheckedItems[i].SubItems[1].Text;
                        SubIte_Text = SubIte_Text.Replace("ListViewSubItem: {", "");
                        SubIte_Text = SubIte_Text.Trim('}');
                        try
                        {
                            SQLiteCommand comm1 = new SQLiteCommand(@"SELECT * from eml WHERE id = @id", con);
                            comm1.Parameters.AddWithValue("@id", SubIte_Text);
                            SQLiteDataReader dr = comm1.ExecuteReader();
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    config_d = emails + "\\" + dr.GetString(dr.GetOrdinal("betreff")) + ".eml";
                                }
                            }
                            dr.Close();
                            mailExternOeffnen(config_d);
                        }
                        catch
                        {
                        }
                    }
                    con.Close();
                }
            }
        }

        private void anhang_herunterladen()
        {
            // For each checked row: find its .eml, let korrigiereAnhaenge write a link-rewritten
            // copy to tmp under the betreff name, then search that copy with open true, so HTML
            // index links are followed and XML and PDF attachments are checked by name.
            int count = listmessage.CheckedItems.Count;
            if (count == 0)
            {
                MessageBox.Show("Keine Nachrichten ausgewählt");
            }
            else
            {
                string config_d = "";
                using (SQLiteConnection con = new SQLiteConnection(@"Data Source=" + server_path + "\\rentarix.sqlite"))
                {
                    con.Open();

                    for (int i = 0; i < count; i++)
                    {
                        string SubIte_Text = listmessage.CheckedItems[i].SubItems[1].Text;
                        SubIte_Text = SubIte_Text.Replace("ListViewSubItem: {", "");
                        SubIte_Text = SubIte_Text.Trim('}');
                        SQLiteCommand comm1 = new SQLiteCommand(@"SELECT * from eml WHERE id = @id", con);
                        comm1.Parameters.AddWithValue("@id", SubIte_Text);
                        SQLiteDataReader dr = null;
                        try
                        {
                            dr = comm1.ExecuteReader();

                            string gelister_dateiname = "";
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // gelister_dateiname stays empty when the id has no row.
                                    // korrigiereAnhaenge then fails while copying, and the outer
                                    // catch shows the exception.
                                    gelister_dateiname = dr.GetString(dr.GetOrdinal("betreff")) + ".eml";
                                    config_d = emails + "\\" + gelister_dateiname;
                                }
                            }
                            dr.Close();

                            // From here on config_d points to the copy in tmp, not to the original
                            // in emails.
                            config_d = korrigiereAnhaenge(config_d, gelister_dateiname);

                            try
                            {
                                // MimeKit parses the rewritten copy, so the HTML links followed
                                // below are the ones korrigiereAnhaenge pointed into
                                // server_path\\messages\\anhang.
                                MimeMessage message = MimeMessage.Load(config_d);
                                //Schaut nach zzugehörigen Anhängen und speichert deren Namen in die listBox1 ein:
                                SucheAnhaenge(message.Body, true);
                                

                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.ToString());
                                MessageBox.Show("Es konnten keine Anhänge gefunden werden");
                            }
                        }
                        catch (Exception e1)
                        {
                            MessageBox.Show(e1.ToString());
                        }
                    }
                }
            }
        }

        private void konfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // After confirmation, the folder prompt sets server_path. emails and xrechnungen are
            // derived again, and only server_path is written to config.ini before the list is
            // reloaded from the new database.
            DialogResult wirklich = MessageBox.Show("Sie sind im Begriff, einen neuen Pfad zu dem Installationsverzeichnis des rentarix Clients anzugeben. Wollen Sie dies wirklich?", "Neuen Pfad festlegen", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            if (wirklich == DialogResult.OK)
            {
                askForServer_path();
                emails = server_path + "\\emls";
                xrechnungen = server_path + "\\Incoming";
                configBearbeiten(server_path, "server_path");
                einlesen(1); //zeigt eingelesene Email nach Server-Path-Änderung
            }
        }
        private void askForServer_path()
        {
            // Shows an explanation first, then a folder picker starting at C:. SelectedPath is
            // assigned to server_path whatever the dialog result.
            FolderBrowserDialog eingabe = new FolderBrowserDialog();
            eingabe.InitialDirectory = "C:";
            eingabe.ShowNewFolderButton = false;
            eingabe.Description = "Geben Sie den Pfad zu der Installationsverzeichnis des rentarix -Clients and an!";
            eingabe.UseDescriptionForTitle = true;
            MessageBox.Show("Es ist notwendig, dass Sie den Pfad zu dem Installationsverzeichnis der Hauptinstanz des rentarix -Clients angeben. Wahrscheinlich finden Sie diesen unter:\nC:\\lanrera\\misaLin.");

            eingabe.ShowDialog();
            server_path = eingabe.SelectedPath;
        }

        public static string GetUniqueFilename(DirectoryInfo directory, string filename)
        {
            // directory + filename uses the path string the DirectoryInfo was built with; the
            // callers pass one ending in '/', so the two parts join correctly. On a clash, 1, 2, …
            // is inserted before the extension until the name is free, e.g. a.pdf, a1.pdf, a2.pdf.
            if (!File.Exists(directory + filename))
                return filename;

            int i = 0;
            FileInfo fileinfo = new FileInfo(filename);
            while (File.Exists(directory + filename))
            {
                i++;
                try
                {
                    // Replace removes every occurrence of the extension text from the name. For a
                    // name without an extension, Replace throws, the loop stops, and the name that
                    // was already taken is returned unchanged.
                    filename = fileinfo.Name.Replace(fileinfo.Extension, string.Empty) + i + fileinfo.Extension;
                }
                catch
                {
                    i -= 1;//hebt die Erhöhung auf, wenn Fehler aufgetreten ist
                    break;
                }
            }
            return filename;
        }

        //Methode korrigiert den Dateinamen im Link der SUcheAnhaenge() Methode, wird in anhang_herunterladen() aufgerufen und gibt diesen im temp-Ordner aus
        private string korrigiereAnhaenge(string file, string betreff)
        {
            // Copies the .eml into tmp under betreff, after deleting an older copy. It parses the
            // original with MimeKit, rewrites the HTML index parts through the one-argument
            // SucheAnhaenge, and writes the changed message over the copy. It returns the copy's
            // path; the original file is not modified.
            if(!Directory.Exists(Environment.CurrentDirectory + "\\tmp"))
            {
                Directory.CreateDirectory(Environment.CurrentDirectory + "\\tmp");
            }
            string temp = Environment.CurrentDirectory + "\\tmp\\" + betreff;
            if (File.Exists(temp))
            {
                File.Delete(temp);
            }
            // The copy's read-only flag is cleared because File.Create below would fail on a
            // read-only target.
            File.Copy(file, temp, true);
            FileInfo info = new FileInfo(temp);
            info.IsReadOnly = false;
            // The message is loaded from the original, not from the copy. The copy only reserves
            // the name, and File.Create truncates it.
            MimeMessage message = MimeMessage.Load(file);

            //Schaut nach bestehenden Verknüpfungen im Körper:
            SucheAnhaenge(message.Body);

            //Datei im abgeschriebenen Ordner eml wird aktualisiert (MimeMessage message in einen Reader geladen und als letzter Schritt mit dem gesicherten Link im Path des FileStreamers (mit namen 'fs' erstellt) gespeichert):
            using (FileStream fs = File.Create(temp))
            {
                // WriteTo writes out the changed MIME tree, including the replaced HTML content.
                message.WriteTo(fs);
            }

            return temp;
        }

        //ohne Betreff
        private string korrigiereAnhaenge(string file)
        {
            // Uses the text after the last backslash as the name of the copy. A path without a
            // backslash is used whole, because LastIndexOf gives −1 and Substring(0) returns all
            // of it.
            int index = file.LastIndexOf("\\");
            string betreff = file.Substring(index + 1);
            return korrigiereAnhaenge(file, betreff);
        }

        //Methode sucht die Anhänge einer Email anhand von Zeilen aus der Datei
        private void SucheAnhaenge(MimeEntity entity)
        {
            if (entity is Multipart multipart)
            {
                foreach (var subEntity in multipart)
                {
                    SucheAnhaenge(subEntity);
                }
            }
            else if (entity is MimePart mimePart)
            {
                string fileName = mimePart.FileName;

                if (!string.IsNullOrEmpty(fileName) && (fileName.EndsWith(".html", StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(".htm", StringComparison.OrdinalIgnoreCase)))
                {
                    string htmlContent = "";
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        mimePart.Content.DecodeTo(memoryStream);
                        memoryStream.Position = 0;

                        using (StreamReader reader = new StreamReader(memoryStream))
                        {
                            string htmlContentReader = reader.ReadToEnd();
                            
                            
                            string[] lines = htmlContentReader.Split("<br>");
                            foreach (string s in lines)
                            {
                                try
                                {
                                    string[] splitter1 = s.Split("<a");

                                    string file = splitter1[0].Replace(" - ", "").Trim();
                                    string[] splitter2 = splitter1[1].Split("\">");
                                    
                                    string xxx = server_path + "\\messages\\anhang\\" + file;
                                    string x = " - <a\nhref=\"file:///" + xxx.TrimStart('/') + "\">";

                                    //lines[0] ist schon der Dateiname - als zweiter Anteil kommt die .eml hinzu:
                                    htmlContent = htmlContent + file + x + xxx + "</a><br>";
                                }
                                catch
                                {

                                }

                            }

                            
                            // Every backslash becomes a slash, including those in the file names
                            // and in the visible link text.
                            htmlContent = htmlContent.Replace("\\", "/");
                            
                        }
                    }

                    //Ersetzet den Link mit dem lokalen Dateipfad
                    mimePart.Content = new MimeContent(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(htmlContent)));
                    // The part's content is replaced with the new HTML as UTF-8 bytes and marked
                    // quoted-printable, so WriteTo in korrigiereAnhaenge encodes it that way.
                    mimePart.ContentTransferEncoding = ContentEncoding.QuotedPrintable; 
                }
            }
            // As in the two-argument version, visibility and ListFiles follow anhangliste, which
            // this overload only reads and does not change.
            if (anhangliste.Equals(""))
            {
                listBox1.Visible = false;
            }
            else
            {
                listBox1.Visible = true;
            }
            ListFiles(anhangliste);
        }

        
    }
}
//Ende [ Methoden zu Nachrichtenanzeige ]
