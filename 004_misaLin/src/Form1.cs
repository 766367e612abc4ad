/*
 * Main window of a mail viewer: it lists the rows of the eml table in rentarix.sqlite and opens
 * the matching .eml files, which are found in the emails folder under the name stored in the
 * betreff column. The constructor rewrites two folder keys in the config file and then parses that
 * file into static settings; only after that does einlesen fill the list. A single click can check
 * the item and render a preview with its HTML attachments, and a double click opens the file
 * through the shell and marks the row read. Menu toggles write their state back to the config file
 * through configBearbeiten. The handlers share state through the merk, markieren, emails and
 * anhangliste members, and each database change is followed by an einlesen reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;
using MimeKit;

namespace misaLin
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Settings filled by confUeberpruefen from key=value lines of the config file; they are
        /// static so other classes can read them after the form is built.
        /// </summary>
        static public string port;
        static public string database;
        static public string username;
        static public string password;
        /// <summary>
        /// Built once in confUeberpruefen from database, port, username and password, always
        /// against Server=localhost.
        /// </summary>
        static public string connString;
        static public string sqlite_pfad;
        static public string b2xpath;
        static public string ocrmypdfArgs;
        /// <summary>
        /// Starts as "" rather than null so the Equals("") test in confUeberpruefen can run when
        /// the config has no pgppublic line.
        /// </summary>
        static public string pgppublic = "";
        /// <summary>
        /// Same as pgppublic: "" means no private key is configured and skips the file checks.
        /// </summary>
        static public string pgpprivate = "";
        static public string pgppassw;
        static public string smtp;
        static public string euser;
        static public string epassw;
        /// <summary>
        /// Filled from the mailport key, not from a key named eport.
        /// </summary>
        static public string eport;
        static public string confbetreff;
        static public string confinhalt;

        /// <summary>
        /// Designer-created controls, wired up in InitializeComponent.
        /// </summary>
        private ListView listmessage;
        private Button button1;
        private Button button2;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem beendenToolStripMenuItem;
        private ToolStripMenuItem vorschau;
        private Button button3;
        private SQLiteCommand sqLiteCommand1;
        private WebBrowser webBrowser1;
        private SplitContainer splitContainer1;
        private Button button4;
        private ToolStripMenuItem markierenToolStripMenuItem;
        private ToolStripMenuItem alleNachrichtenAuswählenToolStripMenuItem;
        private ToolStripMenuItem geleseneMailsAuswählenToolStripMenuItem;
        private ToolStripMenuItem ungeleseneMailsAuswählenToolStripMenuItem;
        private Button button5;
        private Button button7;
        private ToolStripMenuItem sonstigesToolStripMenuItem;
        private ToolStripMenuItem hilfeToolStripMenuItem;
        private ToolStripMenuItem überUnsToolStripMenuItem;
        private ToolStripMenuItem cacheLeerenToolStripMenuItem;
        private ToolStripMenuItem markierungAufhebenToolStripMenuItem;
        private ToolStripMenuItem beiAuswahlAuchMarkierenToolStripMenuItem;
        private ToolTip toolTip1;
        private ToolStripMenuItem konfigurationToolStripMenuItem;
        private ToolStripMenuItem speicherortEMailsToolStripMenuItem;
        private ToolStripMenuItem speicherortXRechnungenToolStripMenuItem;
        private ToolStripMenuItem eRechnungManuellKonvertierenButton;
        private OpenFileDialog eRechnungWaehlen;
        private ToolStripMenuItem konvertiertePDFsÖffnenToolStripMenuItem;
        private ToolStripMenuItem whitelistEinsehenToolStripMenuItem;
        private ToolStripMenuItem postfächerBearbeitenToolStripMenuItem;
        private Label idLabel;
        private ToolStripMenuItem empfängerlisteToolStripMenuItem;
        private Button button6;
        private ListBox listBox1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem aktualisierenToolStripMenuItem;
        private ToolStripMenuItem externÖffnenToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripMenuItem configToolStripMenuItem;
        private IContainer components = null;

        public Form1()
        {
            // Controls must exist before configBearbeiten and confUeberpruefen, because
            // confUeberpruefen sets menu item Checked states.
            InitializeComponent();
            this.listmessage.Focus();
            // Writes the current emails and xrechnungen values into the config before it is read,
            // so the following parse sees them.
            configBearbeiten(emails, "emails");
            configBearbeiten(xrechnungen, "xrechnungen");
            // Can end the process through Environment.Exit when the config file, the sqlite file
            // or a PGP key path is unusable.
            confUeberpruefen();
            try
            {
                // 0 makes einlesen also create the column headers; any exception while loading is
                // shown in full.
                einlesen(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            email.setup();
            // The attachment list is hidden until a preview finds HTML attachments.
            listBox1.Visible = false;
        }

        /// <summary>
        /// Rebuilds the message list from the eml table in rentarix.sqlite, which is opened
        /// relative to the working directory, newest id first. With update 0 it also adds the seven
        /// column headers. Reloads pass 1 so the columns are not added twice.
        /// </summary>
        private void einlesen(int update)
        {
            listmessage.Items.Clear();
            // This connection does not use sqlite_pfad; the list always comes from
            // rentarix.sqlite.
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=rentarix.sqlite"))
            {
                // Open sits outside the inner try, so a failure here reaches the caller; the
                // constructor catches and shows it.
                connection.Open();
                try
                {
                    SQLiteCommand command = new SQLiteCommand("SELECT * FROM eml order by id desc", connection);
                    SQLiteDataReader reader = command.ExecuteReader();
                    listmessage.View = View.Details;
                    listmessage.CheckBoxes = true;
                    listmessage.FullRowSelect = true;

                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            ListViewItem täv;

                            int id = reader.GetInt32(reader.GetOrdinal("id"));
                            string betreff = reader.GetString(reader.GetOrdinal("betreff"));
                            string von = reader.GetString(reader.GetOrdinal("von"));
                            string an = reader.GetString(reader.GetOrdinal("an"));
                            string datum = reader.GetString(reader.GetOrdinal("datum"));
                            string maildate = reader.GetString(reader.GetOrdinal("maildate"));
                            int gelesen = reader.GetInt32(reader.GetOrdinal("gelesen"));

                            // The item's own text stays empty and belongs to the blank checkbox
                            // column, so SubItems[1] holds the id. mailExternOeffnen relies on
                            // that index.
                            täv = new ListViewItem();

                            täv.SubItems.Add(id.ToString());
                            // Tag also holds the id; the click handlers use it for the database
                            // lookups.
                            täv.Tag = id;
                            täv.Checked = false;
                            täv.SubItems.Add(betreff);
                            täv.SubItems.Add(von);
                            täv.SubItems.Add(an);
                            täv.SubItems.Add(datum);
                            täv.SubItems.Add(maildate);
                            // merk holds the id of the last mail opened externally, so after a
                            // reload that row is selected again.
                            if (id == merk)
                            {
                                täv.Selected = true;
                            }

                            // gelesen 1 means read and gives a regular 8pt font; any other value
                            // gives bold, marking the row unread.
                            if (gelesen == 1)
                            {
                                täv.Font = new System.Drawing.Font(täv.Font.Name, 8, System.Drawing.FontStyle.Regular);
                            }
                            else
                            {
                                täv.Font = new System.Drawing.Font(täv.Font.Name, 8, System.Drawing.FontStyle.Bold);
                            }
                            listmessage.AllowColumnReorder = true;
                            listmessage.Items.AddRange(new[] { täv });
                        }
                    }
                    reader.Close();
                }
                catch
                {
                    MessageBox.Show("Keine sqlite Datei vorhanden!", "Unvollständige Einrichtung", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                connection.Close();
            }
            if (update == 0)
            {
                // Width -2 lets WinForms size each column to its header text; the first, unnamed
                // column holds the checkboxes.
                listmessage.Columns.Add("", -2, HorizontalAlignment.Left);
                listmessage.Columns.Add("ID", -2, HorizontalAlignment.Left);
                listmessage.Columns.Add("Betreff", -2, HorizontalAlignment.Left);
                listmessage.Columns.Add("von", -2, HorizontalAlignment.Left);
                listmessage.Columns.Add("an", -2, HorizontalAlignment.Left);
                listmessage.Columns.Add("Datum", -2, HorizontalAlignment.Left);
                listmessage.Columns.Add("Maildatum", -2, HorizontalAlignment.Left);
            }
        }

        /// <summary>
        /// Handler that passes every file in the Outgoing folder under the working directory to
        /// converting. It then runs each line of mailliste.txt as one SQL statement against the
        /// database at sqlite_pfad and deletes the text file.
        /// </summary>
        void verzeichnischeck(object sender, EventArgs e)
        {
            if (Directory.Exists(System.Environment.CurrentDirectory + "\\Outgoing"))
            {
                DirectoryInfo d = new DirectoryInfo(System.Environment.CurrentDirectory + "\\Outgoing");
                FileInfo[] Files = d.GetFiles();
                // Only the file name is passed to converting, not the full path.
                foreach (FileInfo file in Files)
                {
                    converting(file.Name);
                };
            }
            // The Outgoing loop above is outside this try; only the mailliste.txt part has its
            // exceptions swallowed.
            try
            {
                if (File.Exists("mailliste.txt"))
                {
                    string line = "";
                    using (StreamReader sr = new StreamReader("mailliste.txt"))
                    {
                        while ((line = sr.ReadLine()) != null)
                        {
                            // A new connection is opened for every line. A failing statement
                            // leaves the loop, and the file is then not deleted, so all of its
                            // statements run again on the next call.
                            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + sqlite_pfad))
                            {
                                connection.Open();
                                SQLiteCommand command = new SQLiteCommand(line, connection);
                                SQLiteDataReader reader = command.ExecuteReader();
                                connection.Close();
                            }
                        }
                    }

                    // Deleting after the loop keeps statements from being run twice once all of
                    // them succeeded.
                    File.Delete("mailliste.txt");
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Reads the config file line by line and sets the static settings and menu states. It then
        /// builds connString, checks the sqlite path and the PGP key names, and calls checkini.
        /// Keys are matched by substring in a fixed else-if order, so a line is handled by the
        /// first key it contains anywhere, including inside its value. Boolean keys only switch a
        /// flag on when the line contains "true", or off for the keys tested for "false". Any other
        /// line leaves the flag as it was.
        /// </summary>
        public void confUeberpruefen()
        {
            string line = "";
            if (File.Exists(configPath))
            {
                using (StreamReader sr = new StreamReader(configPath))
                {
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.Contains("vorschau"))
                        {
                            if (line.Contains("false"))
                            {
                                vorschau.Checked = false;
                            }
                        }
                        else if (line.Contains("markieren"))
                        {
                            if (line.Contains("false"))
                            {
                                Form1.markieren = false;
                                beiAuswahlAuchMarkierenToolStripMenuItem.Checked = false;
                            }
                            else
                            {
                                Form1.markieren = true;
                            }
                        }
                        else if (line.Contains("emails"))
                        {
                            // Split('=') without a limit keeps only the text between the first and
                            // second '='. For example "emails=C:\a=b" gives "C:\a". A matched line
                            // with no '=' throws IndexOutOfRangeException, which nothing here
                            // catches.
                            string[] array = line.Split('=');
                            if (Directory.Exists(array[1]))
                            {
                                emails = array[1];
                            }
                            else
                            {
                                // A configured folder that does not exist is replaced by the
                                // working directory, both in the file and in memory.
                                configBearbeiten(Environment.CurrentDirectory, "emails");
                                emails = Environment.CurrentDirectory;
                            }
                        }
                        else if (line.Contains("xrechnungen"))
                        {
                            string[] array = line.Split('=');
                            if (Directory.Exists(array[1]))
                            {
                                xrechnungen = array[1];
                            }
                            else
                            {
                                // A missing invoice folder falls back to the Incoming subfolder of
                                // the working directory.
                                configBearbeiten(Environment.CurrentDirectory + "\\Incoming", "xrechnungen");
                                xrechnungen = Environment.CurrentDirectory + "\\Incoming";
                            }
                        }
                        else if (line.Contains("pdf_öffnen"))
                        {
                            if (line.Contains("false"))
                            {
                                pdf_öffnen = false;
                                konvertiertePDFsÖffnenToolStripMenuItem.Checked = false;
                            }
                        }
                        else if (line.Contains("sqlite_pfad"))
                        {
                            string[] array = line.Split('=');
                            sqlite_pfad = array[1];
                        }
                        else if (line.Contains("dbport"))
                        {
                            string[] array = line.Split('=');
                            port = array[1];
                        }
                        else if (line.Contains("database"))
                        {
                            string[] array = line.Split('=');
                            database = array[1];
                        }
                        else if (line.Contains("username"))
                        {
                            string[] array = line.Split('=');
                            username = array[1];
                        }
                        else if (line.Contains("password"))
                        {
                            // The limit of 2 keeps any '=' inside the value. For example
                            // "password=ab=c" yields "ab=c", while the plain Split used for
                            // username would yield "ab".
                            string[] array = line.Split(new[] { '=' }, 2);
                            password = array[1];
                        }
                        else if (line.Contains("b2xpath"))
                        {
                            string[] array = line.Split('=');
                            b2xpath = array[1];
                        }
                        else if (line.Contains("links"))
                        {
                            if (line.Contains("true"))
                            {
                                links = true;
                            }
                        }
                        else if (line.Contains("convert"))
                        {
                            if (line.Contains("true"))
                            {
                                convert = true;
                            }
                        }
                        else if (line.Contains("b2x"))
                        {
                            if (line.Contains("true"))
                            {
                                b2x = true;
                            }
                        }
                        else if (line.Contains("libreoffice"))
                        {
                            if (line.Contains("true"))
                            {
                                libreoffice = true;
                            }
                        }
                        else if (line.Contains("pdfa"))
                        {
                            if (line.Contains("true"))
                            {
                                pdfa = true;
                            }
                        }
                        else if (line.Contains("pdfOCR"))
                        {
                            if (line.Contains("true"))
                            {
                                pdfOCR = true;
                            }
                        }
                        else if (line.Contains("ocrmypdfArgs"))
                        {
                            string[] array = line.Split('=');
                            ocrmypdfArgs = array[1];
                        }
                        else if (line.Contains("pgppublic"))
                        {
                            string[] array = line.Split('=');
                            pgppublic = array[1];
                        }
                        else if (line.Contains("pgpprivate"))
                        {
                            string[] array = line.Split('=');
                            pgpprivate = array[1];
                        }
                        else if (line.Contains("pgppassw"))
                        {
                            string[] array = line.Split(new[] { '=' }, 2);
                            pgppassw = array[1];
                        }
                        else if (line.Contains("mailport"))
                        {
                            string[] array = line.Split('=');
                            eport = array[1];
                        }
                        else if (line.Contains("smtp"))
                        {
                            string[] array = line.Split('=');
                            smtp = array[1];
                        }
                        else if (line.Contains("euser"))
                        {
                            string[] array = line.Split('=');
                            euser = array[1];
                        }
                        else if (line.Contains("epassw"))
                        {
                            string[] array = line.Split(new[] { '=' }, 2);
                            epassw = array[1];
                        }
                        else if (line.Contains("ssl"))
                        {
                            if (line.Contains("true"))
                            {
                                ssl = true;
                            }
                        }
                        else if (line.Contains("cc"))
                        {
                            if (line.Contains("true"))
                            {
                                cc = true;
                            }
                        }
                        else if (line.Contains("mailbetreff"))
                        {
                            string[] array = line.Split(new[] { '=' }, 2);
                            confbetreff = array[1];
                        }
                        else if (line.Contains("mailinhalt"))
                        {
                            string[] array = line.Split(new[] { '=' }, 2);
                            confinhalt = array[1];
                        }
                        else if (line.Contains("mdn"))
                        {
                            if(line.Contains("true"))
                            {
                                mdn = true;
                            }
                        }
                        else if (line.Contains("venabled"))
                        {
                            if (line.Contains("true"))
                            {
                                venabled = true;
                            }
                        }
                    }
                }
            }
            else
            {
                // Without a config file the program ends at once; nothing else in this method
                // runs.
                MessageBox.Show("Die config-Datei fehlt. Bitte stellen Sie diese wiederher, oder konfigurieren Sie eine neue, bevor Sie das Programm starten. \r\n Die Datei fehlt in diesem Verzeichnis: \t" + configPath, "Warnung: ini-Datei fehlt", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(0);
            }

            // For example database=db, port=5432, username=u and password=p give
            // "Server=localhost;Database=db;port=5432;User Id=u;password=p".
            connString = "Server=localhost;Database=" + database + ";port=" + port + ";User Id=" + username + ";password=" + password;

            // File.Exists returns false for a null or empty path, so an unset sqlite_pfad takes
            // the zb.sqlite default in the working directory. A path that is set but missing ends
            // the program instead.
            if (!File.Exists(sqlite_pfad))
            {
                if (string.IsNullOrEmpty(sqlite_pfad))
                {
                    sqlite_pfad = (Environment.CurrentDirectory) + "\\zb.sqlite";
                }
                else
                {
                    MessageBox.Show("Bitte CLient Version starten");
                    MessageBox.Show("Das Programm wird beendet");
                    Environment.Exit(0);
                }

            }
            // Runs after every setting has been parsed and the sqlite path resolved.
            checkini();
            if (!pgpprivate.Equals(""))
            {
                // A key setting containing a backslash ends the program. Keys must be plain file
                // names resolved against the working directory.
                if (pgpprivate.Contains("\\"))
                {
                    MessageBox.Show("Speichern Sie das private PGP Zertifikat im Hauptordner der rentarixBASICS Installation ab und hinterlegen Sie es in der config.ini ohne Pfadangaben");
                    MessageBox.Show("Das Programm wird beendet");
                    Environment.Exit(0);
                }
                // A missing key file only produces a warning; start-up continues.
                if (!File.Exists(pgpprivate))
                {
                    MessageBox.Show("Das eigene private PGP Zertifikat konnte unter " + pgpprivate + " nicht gefunden wurden", "Achtung Konfigurationsfehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            if (!pgppublic.Equals(""))
            {
                if (pgppublic.Contains("\\"))
                {
                    MessageBox.Show("Speichern Sie das öffentliche PGP Zertifikat im Hauptordner der rentarixBASICS Installation ab und hinterlegen Sie es in der config.ini ohne Pfadangaben");
                    MessageBox.Show("Das Programm wird beendet");
                    Environment.Exit(0);
                }
                if (!File.Exists(pgppublic))
                {
                    MessageBox.Show("Das eigene öffentliche PGP Zertifikat konnte unter " + pgppublic + " nicht gefunden wurden", "Achtung Konfigurationsfehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Rewrites the whole config file. On every line containing pLine, the text after the first
        /// '=' is replaced by wert. Lines are buffered in a fixed 60-slot array and written only
        /// after reading finishes. A file with more than 60 lines throws, the empty catch swallows
        /// the exception, and the file is left unchanged.
        /// </summary>
        public static void configBearbeiten(string wert, string pLine)
        {
            try
            {
                int l = 0;
                string[] änderung = new string[60];
                string line;
                using (StreamReader sr = new StreamReader(configPath))
                {
                    while ((line = sr.ReadLine()) != null)
                    {

                        // Substring match, so every line whose key or value contains pLine is
                        // rewritten. A value holding extra '=' segments loses them, because only
                        // array[0] and the new value are kept.
                        if (line.Contains(pLine))
                        {
                            string[] array = line.Split('=');
                            array[1] = wert;
                            änderung[l] = array[0] + "=" + array[1];
                            line = array[0] + "=" + array[1];
                        }
                        // Both branches copy the line and advance l, so each input line takes
                        // exactly one slot.
                        if (line.Contains("dateipfad") || line.Contains("password") || line.Contains("epassw"))
                        {
                            änderung[l] = line;
                            l = l + 1;
                        }
                        else
                        {
                            änderung[l] = line;
                            l = l + 1;
                        }
                    }

                    sr.Close();
                    sr.Dispose();        // clean up the object
                    sr.DiscardBufferedData();
                }


                // false truncates the file. Unused slots are null and are written as empty lines,
                // so the rewritten file always has 60 lines.
                StreamWriter sw = new StreamWriter(configPath, false);
                foreach (string zeile in änderung)
                {
                    sw.WriteLine(zeile);
                }
                sw.Close();
                sw.Dispose();

            }
            catch
            {
            }
        }

        /// <summary>
        /// Checks the clicked row and, when vorschau is checked, shows the message in the preview.
        /// The .eml path is emails plus the stored betreff plus ".eml". The HTML body goes to a
        /// temp file for the WebBrowser, and MimeKit then lists the HTML attachments. Any failure
        /// collapses the preview again.
        /// </summary>
        private void listmessage_MouseClick(object sender, MouseEventArgs e)
        {
            // With markieren off, selecting a row clears every other check, so at most one row
            // stays checked.
            if (markieren == false)
            {
                foreach (ListViewItem item in listmessage.Items)
                {
                    item.Checked = false;
                }
            }
            try {
                // Throws when the click selected nothing; the exception is ignored.
                listmessage.SelectedItems[0].Checked = true;
            }
            catch{ }
            if (vorschau.Checked)

            {
                try
                {
                    webBrowser1.Visible = true;
                    button3.Visible = true;
                    splitContainer1.Panel2Collapsed = false;
                    listBox1.Visible = true;
                    string attfile = "";
                    using (SQLiteConnection connection = new SQLiteConnection("Data Source=rentarix.sqlite"))
                    {
                        connection.Open();
                        // The id comes from the selected row's Tag, not from its checkbox.
                        object childValue = listmessage.SelectedItems[0].Tag;
                        SQLiteCommand command = new SQLiteCommand("SELECT * from eml WHERE id = @id", connection);
                        command.Parameters.AddWithValue("@id", childValue);
                        SQLiteDataReader reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // If several rows matched, the last one read would win; with a
                                // WHERE on id there is at most one.
                                attfile = emails + "\\" + reader.GetString(reader.GetOrdinal("betreff")) + ".eml";
                            }
                        }
                        reader.Close();
                        connection.Close();
                    }
                    try
                    {
                        string attachmentString = "";
                        attachmentString = File.ReadAllText(attfile);
                        // Reset before the attachment walk, because SucheAnhaenge appends to it.
                        anhangliste = "";
                        string newString = ExtractHtmlBody(attachmentString);
                        string eintrag = Path.Combine(Path.GetTempPath(), "tempEmail.html");

                        // The returned value "a" switches to a fallback that takes the body
                        // straight from the raw file text.
                        if (newString == "a")
                        {
                            string trenner = "Content-Transfer-Encoding: quoted-printable";
                            string[] teile;
                            string inhalt = "";
                            if (attachmentString.Contains(trenner))
                            {
                                // teile[1] is the text between the first and second
                                // quoted-printable header and is written without decoding. Without
                                // that header the base64 branch runs; if that header is also
                                // missing, teile[1] throws IndexOutOfRangeException and the
                                // preview closes without a message.
                                teile = attachmentString.Split(new string[] { trenner }, StringSplitOptions.None);
                                inhalt = teile[1];
                            }
                            else
                            {
                                trenner = "Content-Transfer-Encoding: base64";
                                teile = attachmentString.Split(new string[] { trenner }, StringSplitOptions.None);
                                // Decodes the text after the base64 header up to the first "--",
                                // the start of the next MIME boundary, as UTF-8.
                                inhalt = Encoding.UTF8.GetString(System.Convert.FromBase64String(teile[1].Split("--", StringSplitOptions.None)[0]));
                            }
                            // The same temp file is overwritten on every click.
                            File.WriteAllText(eintrag, MitInternetZone(inhalt), Encoding.UTF8);
                        }
                        else
                        {
                            File.WriteAllText(eintrag, MitInternetZone(newString), Encoding.UTF8);
                        }

                        webBrowser1.Navigate(eintrag);
                        // The file is parsed a second time with MimeKit just to walk the
                        // attachment tree; a parse failure lands in the general catch below.
                        MimeMessage message = MimeMessage.Load(attfile);
                        ListAnhaenge(message.Body);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        webBrowser1.Visible = false;
                        button3.Visible = false;
                        splitContainer1.Panel2Collapsed = true;
                        listBox1.Visible = false;
                    }
                    catch (Exception)
                    {
                        webBrowser1.Visible = false;
                        button3.Visible = false;
                        splitContainer1.Panel2Collapsed = true;
                        listBox1.Visible = false;
                        MessageBox.Show("EMail konnte nicht gefunden werden");
                    }
                }
                catch
                {
                    webBrowser1.Visible = false;
                    button3.Visible = false;
                    splitContainer1.Panel2Collapsed = true;
                    listBox1.Visible = false;
                }

            }
        }
        /// <summary>
        /// Opens the mail of the first checked row in its shell-associated program; if no row is
        /// checked, the selected row is used. The row is then marked read through
        /// mailExternOeffnen.
        /// </summary>
        private void listmessage_MouseDoubleClick(object sender, EventArgs e)
        {
            webBrowser1.Visible = false;
            button3.Visible = false;
            splitContainer1.Panel2Collapsed = true;
            listBox1.Visible = false;
            string file = "";
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=rentarix.sqlite"))
                {
                    connection.Open();
                    object childValue = null;
                    // Checked rows take priority over the selection, the same rule
                    // mailExternOeffnen uses for merk and the id.
                    if (listmessage.CheckedItems.Count != 0)
                    {
                        childValue = listmessage.CheckedItems[0].Tag;
                    }
                    else
                    {
                        childValue = listmessage.SelectedItems[0].Tag;
                    }
                    SQLiteCommand command = new SQLiteCommand("SELECT * from eml WHERE id = @id Order By id DESC", connection);
                    command.Parameters.AddWithValue("@id", childValue);
                    SQLiteDataReader reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            file = emails + "\\" + reader.GetString(reader.GetOrdinal("betreff")) + ".eml";
                        }
                    }
                    reader.Close();
                    connection.Close();
                }
            }
            catch (Exception)
            {
                // After this message, file is still empty and mailExternOeffnen is still called;
                // Process.Start then fails and shows its own message.
                MessageBox.Show("E-Mail nicht mehr vorhanden");
            }
            mailExternOeffnen(file);
        }
        /// <summary>
        /// Prepends the "mark of the web" comment, so the WebBrowser control treats the local temp
        /// file as Internet-zone content and applies that zone's restrictions.
        /// </summary>
        private static string MitInternetZone(string html)
        {
            return "<!-- saved from url=(0014)about:internet -->\r\n" + html;
        }
        /// <summary>
        /// Remembers the row in merk, opens file through the shell and, only if that start
        /// succeeds, sets gelesen to 1 for the row's id. It then reloads the list, and the row
        /// comes back selected and in regular font.
        /// </summary>
        private void mailExternOeffnen(string file)
        {
            object childValue = null;
            // This lookup sits outside any try, so with no checked and no selected row the
            // ArgumentOutOfRangeException reaches the caller.
            if (listmessage.CheckedItems.Count != 0)
            {
                childValue = listmessage.CheckedItems[0].Tag;
            }
            else
            {
                childValue = listmessage.SelectedItems[0].Tag;
            }
            try
            {
                // merk is read by einlesen to select this row again after the reload.
                merk = System.Convert.ToInt32(childValue);
            }
            catch
            {
                merk = System.Convert.ToInt32(childValue);
            }

            try
            {
                string fileToOpen = @"" + file;
                try
                {
                    ProcessStartInfo psi = new ProcessStartInfo
                    {
                        FileName = fileToOpen.Trim(),
                        UseShellExecute = true
                    };
                    Process.Start(psi);
                }
                catch (Exception)
                {
                    MessageBox.Show("EMail konnte nicht gefunden werden ");
                    // Returning here skips the read update and the reload.
                    return;
                }
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=rentarix.sqlite"))
                {
                    connection.Open();

                    string id = "";
                    if (listmessage.CheckedItems.Count != 0)
                    {
                        // SubItems[1] is the id column added first in einlesen.
                        id = listmessage.CheckedItems[0].SubItems[1].Text;
                    }
                    else
                    {
                        id = listmessage.SelectedItems[0].SubItems[1].Text;
                    }
                    SQLiteCommand command = new SQLiteCommand("UPDATE eml set gelesen = 1 WHERE id = @id", connection);
                    command.Parameters.AddWithValue("@id", id);
                    SQLiteDataReader oDR = command.ExecuteReader();
                    connection.Close();
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.ToString()); }

            // Reload with update 1, so items are rebuilt without adding the column headers again.
            einlesen(1);

        }

        private void button5_Click(object sender, EventArgs e)
        {
            extern_oeffnen();
        }
        private void button1_Click(object sender, EventArgs e)
        {
            eintrag_loeschen();
        }
        private void button2_Click(object sender, EventArgs e)
        {
            // Manual refresh; keeps the existing columns.
            einlesen(1);
        }

        private void beenden_Click(object sender, EventArgs e)
        {

            // Asks for confirmation before ending the whole application.
            DialogResult dr = MessageBox.Show("Soll die Anwendung wirklich beendet werden?", "rentaRix", MessageBoxButtons.YesNo);
            if (dr == DialogResult.Yes)
            {
                System.Windows.Forms.Application.Exit();
            }
        }
        /// <summary>
        /// Closes the preview and clears the selection, so the next click starts from an empty
        /// selection.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            webBrowser1.Visible = false;
            button3.Visible = false;
            splitContainer1.Panel2Collapsed = true;
            listBox1.Visible = false;
            listmessage.SelectedItems.Clear();
        }
        /// <summary>
        /// Stores the menu item's Checked state after the click as vorschau=true or false. Turning
        /// it off also hides any open preview.
        /// </summary>
        private void vorschau_Click(object sender, EventArgs e)
        {
            if (vorschau.Checked == false)
            {
                configBearbeiten("false", "vorschau");
                webBrowser1.Visible = false;
                button3.Visible = false;
                splitContainer1.Panel2Collapsed = true;
                listBox1.Visible = false;

            }
            else
            {
                configBearbeiten("true", "vorschau");
            }
        }
        private void speicherortEMailsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Folder picker from the Windows API Code Pack; the ShowDialog result is ignored and
            // only FileName is checked.
            using (var dialog = new CommonOpenFileDialog())
            {
                try
                {

                    dialog.IsFolderPicker = true;
                    dialog.Multiselect = false;
                    dialog.ShowDialog();
                    string selectedfoldername = dialog.FileName;

                    // A null or empty name keeps the old folder, both in memory and in the config.
                    if (selectedfoldername != "" && selectedfoldername != null)
                    {
                        emails = selectedfoldername;
                        // The folder is used at once for the .eml path built in the click handlers
                        // and is stored for the next start.
                        configBearbeiten(selectedfoldername, "emails");

                    }
                }
                catch { }
            }
        }
        private void speicherortXRechnungenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var dialog = new CommonOpenFileDialog())
            {
                try
                {

                    dialog.IsFolderPicker = true;
                    dialog.Multiselect = false;
                    dialog.ShowDialog();
                    string selectedfoldername = dialog.FileName;

                    if (selectedfoldername != "" && selectedfoldername != null)
                    {
                        xrechnungen = selectedfoldername;
                        configBearbeiten(selectedfoldername, "xrechnungen");
                    }
                }
                catch { MessageBox.Show("Fehler beim Speichern der Einstellungen."); }
            }
        }

        /// <summary>
        /// Keeps the static markieren flag and the config key in line with the menu item's Checked
        /// state.
        /// </summary>
        private void beiAuswahlAuchMarkierenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (beiAuswahlAuchMarkierenToolStripMenuItem.Checked == true)
            {
                markieren = true;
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
            anhang_herunterladen();
        }

        /// <summary>
        /// Walks a MimeKit entity tree depth first. Leaf parts with an .html or .htm file name have
        /// their decoded text appended to anhangliste. When open is true, HTML links are also
        /// extracted and .xml or .pdf names are passed on for checking. Only the file name is
        /// passed on, not the content.
        /// </summary>
        private void SucheAnhaenge(MimeEntity entity, bool open)
        {
            // Multipart nodes carry no content themselves; recursing covers nested alternatives
            // and mixed parts.
            if (entity is Multipart multipart)
            {
                foreach (var subEntity in multipart)
                {
                    SucheAnhaenge(subEntity, open);
                }
            }
            else
            {
                if (entity is MimePart part)
                {
                    string fileName = part.FileName;
                    if (!string.IsNullOrEmpty(fileName) &&
                        (fileName.EndsWith(".html", StringComparison.OrdinalIgnoreCase) ||
                         fileName.EndsWith(".htm", StringComparison.OrdinalIgnoreCase)))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            // DecodeTo undoes the transfer encoding, such as base64, before the
                            // text is read.
                            part.Content.DecodeTo(memoryStream);
                            // Rewind so the reader starts at the decoded text, not at the end of
                            // the stream.
                            memoryStream.Position = 0;

                            using (var reader = new StreamReader(memoryStream))
                            {
                                string htmlContent = reader.ReadToEnd();
                                anhangliste += htmlContent;
                                if (open)
                                    ExtractAndOpenLinks(htmlContent);
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(fileName) && fileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        if (open)
                            ueberpruefeAufXRechnung(fileName);
                    }
                    else if (!string.IsNullOrEmpty(fileName) && fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        if (open)
                            ueberpruefeAufZugferd(fileName);
                    }
                }
            }
            // This runs after every recursion level as well, so the list box stays hidden while no
            // HTML attachment has been found yet.
            if (anhangliste.Equals(""))
                {
                    listBox1.Visible = false;
                }
                else
                {
                    listBox1.Visible = true;
                }
            // With open false, ListFiles is called at every visited entity. For a message with two
            // leaf parts under one multipart that is three calls, each given the current
            // anhangliste.
            if (!open)
            {
                ListFiles(anhangliste);
            }
        }
        /// <summary>
        /// Starts the attachment walk for a preview with open false, so nothing is opened. A body
        /// that is not a Multipart is not examined, and the list box keeps the visibility set by
        /// the click handler.
        /// </summary>
        private void ListAnhaenge(MimeEntity entity)
        {
            if (entity is Multipart multipart)
            {
                foreach (var part in multipart)
                {
                    SucheAnhaenge(part, false);
                }
            }
        }
    }
}
