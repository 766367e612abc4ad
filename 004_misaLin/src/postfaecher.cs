/*
 * Shows and edits one mailbox configuration in a Windows form, reading it from the email table of
 * either a SQLite file or a MariaDB database, chosen by Form1.sqlite_pfad. The constructor builds
 * the controls and then load fills them. The fields stay read-only until btn_change switches the
 * form into edit mode, and a second click writes the values back through änderungenSpeichern.
 * Saving also passes the credentials and SMTP settings to Form1.configBearbeiten and can restart
 * the application. Other handlers send a test message, open a help page and edit an HTML signature
 * file through the InputBigBox dialog.
 */
using System.Data.SQLite;
using HtmlAgilityPack;
using MailKit;

namespace misaLin
{
    public class postfaecher : Form
    {
        private Button exit;
        private Label idLabel;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;
        private Label label9;
        private Label label10;
        private TextBox idTxt;
        private TextBox autoresponseTxt;
        private TextBox portTxt;
        private TextBox benutzerTxt;
        private TextBox passwortTxt;
        private TextBox webserverTxt;
        private TextBox imapTxt;
        private TextBox emailTxt;
        private TextBox partneridTxt;
        private TextBox activeTxt;
        private Button btnmailtest;
        private TextBox txtSmtp;
        private Label label1;
        private TextBox txtSMTPPort;
        private Label label11;
        private Button btn_change;
        private Label label12;
        private Button button1;
        /// <summary>
        /// Designer container for non-control components; Dispose releases it when it has been
        /// created.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public postfaecher()
        {
            // Must run before load, because load writes into the text boxes that
            // InitializeComponent creates.
            InitializeComponent();
            load();
        }

        /// <summary>
        /// Fills the form from every row of the email table, so with several rows the last row read
        /// is the one left on screen; with no rows the mailbox fields stay empty.
        /// </summary>
        private void load()
        {

            // The string "null" in Form1.sqlite_pfad selects the MariaDB branch; any other value
            // is used as the SQLite data source.
            if (Form1.sqlite_pfad != "null")
            {   //sqlite connection 
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                {
                    conn.Open();
                    SQLiteCommand cmd_sqlite = new SQLiteCommand("SELECT * FROM email", conn);
                    SQLiteDataReader reader_sqlite = cmd_sqlite.ExecuteReader();
                    if (reader_sqlite.HasRows)
                    {
                        while (reader_sqlite.Read())
                        {
                            try
                            {
                                // A row that fails here, for example on a column value the typed
                                // getter cannot convert, only shows the exception text; the loop
                                // then continues with the next row and keeps the fields set so
                                // far.
                                int id = reader_sqlite.GetInt32(reader_sqlite.GetOrdinal("id"));
                                int active = reader_sqlite.GetInt32(reader_sqlite.GetOrdinal("active"));
                                int partner_id = reader_sqlite.GetInt32(reader_sqlite.GetOrdinal("partner_id"));
                                string mail = reader_sqlite.GetString(reader_sqlite.GetOrdinal("email"));
                                string imap = reader_sqlite.GetString(reader_sqlite.GetOrdinal("imap"));
                                int port = reader_sqlite.GetInt32(reader_sqlite.GetOrdinal("port"));
                                string user = reader_sqlite.GetString(reader_sqlite.GetOrdinal("user"));
                                string passw = reader_sqlite.GetString(reader_sqlite.GetOrdinal("passw"));
                                string webserver = reader_sqlite.GetString(reader_sqlite.GetOrdinal("webserver"));
                                int autoresponse = reader_sqlite.GetInt32(reader_sqlite.GetOrdinal("autoResponse"));

                                idTxt.Text = id.ToString();
                                partneridTxt.Text = partner_id.ToString();
                                emailTxt.Text = mail;
                                imapTxt.Text = imap;
                                portTxt.Text = port.ToString();
                                benutzerTxt.Text = user;
                                passwortTxt.Text = passw;
                                webserverTxt.Text = webserver;
                                autoresponseTxt.Text = autoresponse.ToString();
                                activeTxt.Text = active.ToString();
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.ToString());
                            }
                        }
                    }
                } //sqlite connection ends
            }
            else
            { //mariadb connection
                // The host is fixed to localhost; the port, database and login come from Form1's
                // static settings, and int.Parse throws if Form1.port is not numeric.
                MariaDB conn = new MariaDB("localhost", int.Parse(Form1.port), Form1.database, Form1.username, Form1.password);
                conn.openConnection();
                MySqlConnector.MySqlDataReader reader = conn.findRows("SELECT * FROM email");

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        try
                        {
                            int id = reader.GetInt32(reader.GetOrdinal("id"));
                            int active = reader.GetInt32(reader.GetOrdinal("active"));
                            int partner_id = reader.GetInt32(reader.GetOrdinal("partner_id"));
                            string mail = reader.GetString(reader.GetOrdinal("email"));
                            string imap = reader.GetString(reader.GetOrdinal("imap"));
                            int port = reader.GetInt32(reader.GetOrdinal("port"));
                            string user = reader.GetString(reader.GetOrdinal("user"));
                            string passw = reader.GetString(reader.GetOrdinal("passw"));
                            string webserver = reader.GetString(reader.GetOrdinal("webserver"));
                            int autoresponse = reader.GetInt32(reader.GetOrdinal("autoResponse"));

                            idTxt.Text = id.ToString(); ;
                            activeTxt.Text = active.ToString(); ;
                            partneridTxt.Text = partner_id.ToString();
                            emailTxt.Text = mail;
                            imapTxt.Text = imap;
                            portTxt.Text = port.ToString();
                            benutzerTxt.Text = user;
                            passwortTxt.Text = passw;
                            webserverTxt.Text = webserver;
                            autoresponseTxt.Text = autoresponse.ToString();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                        }
                    }
                }
            }
            // The SMTP server and port are not columns of the email table; they come from Form1's
            // static settings for both backends.
            txtSMTPPort.Text = Form1.eport;
            txtSmtp.Text = Form1.smtp;
        }

        /// <summary>
        /// Escapes text for a single-quoted MariaDB string literal by doubling backslashes first
        /// and then single quotes, so the added backslashes are not doubled again; for example
        /// O'Brien\x becomes O''Brien\\x.
        /// </summary>
        private static string escapeMariaDB(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Writes the form's values to Form1's configuration and to the email table, then offers a
        /// restart. Any exception, such as a non-numeric active, port or auto-response value, is
        /// caught at the end and shown, and the steps after the throwing line are skipped.
        /// </summary>
        private void änderungenSpeichern(string button)
        {
            string sqlite_email = "";

            //neuen Eintrag anlegen
            try
            {
                // This runs only when SQLite is selected. It makes sure the SQLite email table
                // has a row, because the UPDATE below changes existing rows and never inserts one.
                if (Form1.sqlite_pfad != "null")
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                {
                    conn.Open();
                    SQLiteCommand cmd_sqlite = new SQLiteCommand("SELECT * FROM email", conn);

                    SQLiteDataReader reader_sqlite = cmd_sqlite.ExecuteReader();
                    // A row already exists, so the reader is just read to the end and nothing is
                    // inserted.
                    if (reader_sqlite.HasRows)
                    {
                        while (reader_sqlite.Read()) { }
                    }
                    else
                    {
                        // Creates a row with only id 1 set; the other columns keep their table
                        // defaults until the UPDATE below fills them.
                        sqlite_email = "INSERT INTO email (id) VALUES(1)";
                        SQLiteCommand newSQLiteCommand = new SQLiteCommand(sqlite_email, conn);
                        newSQLiteCommand.ExecuteNonQuery();
                    }
                    // The reader is closed before the using block disposes the connection.
                    reader_sqlite.Close();
                }


                string test = idTxt.Text;
                // An empty ID means no row was loaded, so the same defaults as the inserted row
                // are used: id 1, active 1, partner 0 and auto-response 1.
                if (idTxt.Text.Equals(""))
                {
                    test = "1";
                    activeTxt.Text = "1";
                    partneridTxt.Text = "0";
                    autoresponseTxt.Text = "1";
                }
                if (portTxt.Text.Equals(""))
                {
                    MessageBox.Show("Bitte hinterlegen Sie einen IMAP Port");
                    // After the message the save continues with port 0 instead of stopping.
                    portTxt.Text = "0";

                }

                // All parsing happens before anything is written, so a FormatException here leaves
                // both the configuration and the database untouched.
                int id = int.Parse(test);
                int active = int.Parse(activeTxt.Text);
                int port = int.Parse(portTxt.Text);
                int autoResponse = int.Parse(autoresponseTxt.Text);

                // The statement has no WHERE clause, so it sets these values on every row of the
                // table.
                sqlite_email = "UPDATE email SET id = @id, active = @active, partner_id = @partner_id, email= @email, imap = @imap"
                + ", port = @port, user = @user, passw = @passw" +
                ", webserver = @webserver, autoResponse = @autoResponse";

                // The configuration is written before the database; if the database update then
                // throws, these four settings are already changed.
                Form1.configBearbeiten(benutzerTxt.Text, "euser");
                Form1.configBearbeiten(passwortTxt.Text, "epassw");
                Form1.configBearbeiten(txtSmtp.Text, "smtp");
                Form1.configBearbeiten(txtSMTPPort.Text, "mailport");

                if (Form1.sqlite_pfad != "null")
                {
                    using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                    {
                        conn.Open();
                        SQLiteCommand newSQLiteCommand = new SQLiteCommand(sqlite_email, conn);//Postfach anlegen
                        newSQLiteCommand.Parameters.AddWithValue("@id", id);
                        newSQLiteCommand.Parameters.AddWithValue("@active", active);
                        // partner_id is bound as the raw text, while id, active, port and
                        // autoResponse are bound as the parsed integers.
                        newSQLiteCommand.Parameters.AddWithValue("@partner_id", partneridTxt.Text);
                        newSQLiteCommand.Parameters.AddWithValue("@email", emailTxt.Text);
                        newSQLiteCommand.Parameters.AddWithValue("@imap", imapTxt.Text);
                        newSQLiteCommand.Parameters.AddWithValue("@port", port);
                        newSQLiteCommand.Parameters.AddWithValue("@user", benutzerTxt.Text);
                        newSQLiteCommand.Parameters.AddWithValue("@passw", passwortTxt.Text);
                        newSQLiteCommand.Parameters.AddWithValue("@webserver", webserverTxt.Text);
                        newSQLiteCommand.Parameters.AddWithValue("@autoResponse", autoResponse);
                        newSQLiteCommand.ExecuteNonQuery();
                    }
                }
                else
                {
                    // Builds the statement as literal SQL: the integers are inserted unquoted, and
                    // every text field is quoted and passed through escapeMariaDB; for example an
                    // email of a'b becomes email= 'a''b'.
                    string mariadb_email = "UPDATE email SET id = " + id + ", active = " + active +
                        ", partner_id = '" + escapeMariaDB(partneridTxt.Text) + "', email= '" + escapeMariaDB(emailTxt.Text) + "', imap = '" + escapeMariaDB(imapTxt.Text) + "'"
                    + ", port = " + port + ", user = '" + escapeMariaDB(benutzerTxt.Text) + "', passw = '" + escapeMariaDB(passwortTxt.Text) + "'" +
                    ", webserver = '" + escapeMariaDB(webserverTxt.Text) + "', autoResponse = " + autoResponse;

                    MariaDB conn = new MariaDB("localhost", int.Parse(Form1.port), Form1.database, Form1.username, Form1.password);
                    conn.openConnection();
                    conn.execute(mariadb_email);
                }

                // Only Yes restarts; No and Cancel both leave the program running with the new
                // values saved.
                DialogResult dialogResult = MessageBox.Show("Nach Änderungen der EMail-Einstellungen muss der dordevex-eMail-Client neu gestartet werden!\r\n\r\nSoll das Programm jetzt neu gestartet werden?", "Neustart", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (dialogResult == DialogResult.Yes)
                {
                    //neu starten
                    System.Diagnostics.ProcessStartInfo Info = new
                    System.Diagnostics.ProcessStartInfo();

                    Info.FileName = Application.ExecutablePath;
                    // The new instance is started first, then the lock file in the current
                    // directory is removed, then this process ends with exit code 0.
                    System.Diagnostics.Process.Start(Info);
                    System.IO.File.Delete("basics.lck");
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        private void exit_Click(object sender, EventArgs e)
        {
            // The text "Abbrechen" marks edit mode, set by btn_change_Click. Yes saves, while No
            // and Cancel both fall through to Close without saving.
            if (exit.Text.Equals("Abbrechen"))
            {
                DialogResult dialogResult = MessageBox.Show("Sollen die Änderungen gespeichert werden?", "Speichern", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (dialogResult == DialogResult.Yes)
                {
                    änderungenSpeichern("bearbeitenBtn12");
                }
            }
            this.Close();
        }

        private void btnmailtest_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Verbindungstest wird gestartet");
            // Uses the address currently in the text box, including unsaved edits, and passes it
            // twice along with a Testmail.eml path in the current directory.
            email.CreateMDNMessage("Verbindungstest", "4711", emailTxt.Text, emailTxt.Text, Environment.CurrentDirectory + "\\Testmail.eml", false, false);
        }

        private void btn_change_Click(object sender, EventArgs e)
        {
            // The button's own text holds the mode: "Bearbeiten" enters edit mode and "Speichern"
            // saves. The ID, partner ID and webserver boxes are never made editable.
            if (btn_change.Text == "Bearbeiten")
            {
                // Controls editable machen
                activeTxt.ReadOnly = false;
                emailTxt.ReadOnly = false;
                imapTxt.ReadOnly = false;
                portTxt.ReadOnly = false;
                benutzerTxt.ReadOnly = false;
                passwortTxt.ReadOnly = false;
                autoresponseTxt.ReadOnly = false;
                txtSmtp.ReadOnly = false;
                txtSMTPPort.ReadOnly = false;
                // Fills empty flag fields with 1 so that int.Parse in änderungenSpeichern has a
                // value to read.
                if (autoresponseTxt.Text.Equals(""))
                {
                    autoresponseTxt.Text = "1";
                }
                if (activeTxt.Text.Equals(""))
                {
                    activeTxt.Text = "1";
                }

                // Buttons changen
                btn_change.Text = "Speichern";
                exit.Text = "Abbrechen";
            }

            else if (btn_change.Text == "Speichern")
            {
                // Controls readonly machen
                activeTxt.ReadOnly = true;
                emailTxt.ReadOnly = true;
                imapTxt.ReadOnly = true;
                portTxt.ReadOnly = true;
                benutzerTxt.ReadOnly = true;
                passwortTxt.ReadOnly = true;
                autoresponseTxt.ReadOnly = true;
                txtSmtp.ReadOnly = true;
                txtSMTPPort.ReadOnly = true;

                //Methode aufrufen fuer eMail aendern
                änderungenSpeichern("bearbeitenBtn12");

                // Buttons changen
                btn_change.Text = "Bearbeiten";
                exit.Text = "OK";
            }
        }

        private void label12_Click(object sender, EventArgs e)
        {
            // UseShellExecute is needed so the URL opens in the default browser instead of being
            // started as a program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://wiki.example/index.php?title=Postfach_anlegen") { UseShellExecute = true });
        }

        /// <summary>
        /// Shows the current signatur.html from the current directory, or an empty text if it does
        /// not exist, and on OK overwrites the file with the edited text plus a trailing line break
        /// from WriteLine; Cancel leaves the file unchanged.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            string signatur = "";
            if (File.Exists(Environment.CurrentDirectory + "\\signatur.html"))
            {
                using (StreamReader sr = new StreamReader(Environment.CurrentDirectory + "\\signatur.html"))
                {
                    signatur = sr.ReadToEnd();
                }
            }


            if (InputBigBox("Signatur ändern", "Geben Sie die Signatur an (mit HTML-Formatierung)", ref signatur) == DialogResult.OK)
            {
                signatur = signatur.ToString();
                    using (StreamWriter sw = new System.IO.StreamWriter(Environment.CurrentDirectory + "\\signatur.html"))
                    {
                        sw.WriteLine(signatur);
                    }
            }
        }

        /// <summary>
        /// Builds a modal dialog with a multiline text box prefilled with value, and returns OK or
        /// Cancel from the two buttons' DialogResult settings.
        /// </summary>
        public static DialogResult InputBigBox(string title, string promptText, ref string value)
        {
            Form form = new Form();
            Label label = new Label();
            TextBox textBox = new TextBox();
            Button buttonOk = new Button();
            Button buttonCancel = new Button();

            form.Text = title;
            label.Text = promptText;
            textBox.Text = value;

            buttonOk.Text = "OK";
            buttonCancel.Text = "Cancel";
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;

            label.SetBounds(9, 20, 372, 13);
            // The text box spans y 36 to 406, leaving room for the buttons at y 422 inside the 477
            // pixel high client area.
            textBox.SetBounds(12, 36, 450, 370);
            textBox.Multiline = true;
            textBox.ScrollBars = ScrollBars.Vertical;
            buttonOk.SetBounds(308, 422, 75, 23);
            buttonCancel.SetBounds(389, 422, 75, 23);

            label.AutoSize = true;
            textBox.Anchor = textBox.Anchor | AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            form.ClientSize = new Size(496, 477);
            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;
            textBox.Focus();

            DialogResult dialogResult = form.ShowDialog();
            // value is replaced with the text even on Cancel, so callers must check the returned
            // result before using it.
            value = textBox.Text;
            return dialogResult;
        }

        /// <summary>
        /// Standard designer dispose: components is released only when called from Dispose, not
        /// from the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout: it creates every control, makes all mailbox fields read-only
        /// at first, starts exit as "OK" and btn_change as "Bearbeiten", and wires the Click
        /// handlers the mode switching relies on.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(postfaecher));
            this.exit = new Button();
            this.idLabel = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.label7 = new Label();
            this.label8 = new Label();
            this.label9 = new Label();
            this.label10 = new Label();
            this.idTxt = new TextBox();
            this.autoresponseTxt = new TextBox();
            this.portTxt = new TextBox();
            this.benutzerTxt = new TextBox();
            this.passwortTxt = new TextBox();
            this.webserverTxt = new TextBox();
            this.imapTxt = new TextBox();
            this.emailTxt = new TextBox();
            this.partneridTxt = new TextBox();
            this.activeTxt = new TextBox();
            this.btnmailtest = new Button();
            this.txtSmtp = new TextBox();
            this.label1 = new Label();
            this.txtSMTPPort = new TextBox();
            this.label11 = new Label();
            this.btn_change = new Button();
            this.label12 = new Label();
            this.button1 = new Button();
            this.SuspendLayout();
            // 
            // exit
            // 
            this.exit.ForeColor = SystemColors.ControlText;
            this.exit.Location = new Point(319, 375);
            this.exit.Margin = new Padding(4, 3, 4, 3);
            this.exit.Name = "exit";
            this.exit.Size = new Size(77, 27);
            this.exit.TabIndex = 15;
            this.exit.Text = "OK";
            this.exit.UseVisualStyleBackColor = true;
            this.exit.Click += new EventHandler(this.exit_Click);
            // 
            // idLabel
            // 
            this.idLabel.AutoSize = true;
            this.idLabel.Location = new Point(15, 15);
            this.idLabel.Margin = new Padding(4, 0, 4, 0);
            this.idLabel.Name = "idLabel";
            this.idLabel.Size = new Size(18, 15);
            this.idLabel.TabIndex = 4;
            this.idLabel.Text = "ID";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(15, 45);
            this.label2.Margin = new Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(40, 15);
            this.label2.TabIndex = 5;
            this.label2.Text = "Active";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(15, 75);
            this.label3.Margin = new Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new Size(61, 15);
            this.label3.TabIndex = 6;
            this.label3.Text = "Partner-ID";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(15, 106);
            this.label4.Margin = new Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new Size(36, 15);
            this.label4.TabIndex = 7;
            this.label4.Text = "EMail";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(15, 137);
            this.label5.Margin = new Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new Size(36, 15);
            this.label5.TabIndex = 8;
            this.label5.Text = "IMAP";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(15, 167);
            this.label6.Margin = new Padding(4, 0, 4, 0);
            this.label6.Name = "label6";
            this.label6.Size = new Size(61, 15);
            this.label6.TabIndex = 9;
            this.label6.Text = "IMAP Port";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new Point(15, 198);
            this.label7.Margin = new Padding(4, 0, 4, 0);
            this.label7.Name = "label7";
            this.label7.Size = new Size(53, 15);
            this.label7.TabIndex = 10;
            this.label7.Text = "Benutzer";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new Point(15, 228);
            this.label8.Margin = new Padding(4, 0, 4, 0);
            this.label8.Name = "label8";
            this.label8.Size = new Size(54, 15);
            this.label8.TabIndex = 11;
            this.label8.Text = "Passwort";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new Point(15, 260);
            this.label9.Margin = new Padding(4, 0, 4, 0);
            this.label9.Name = "label9";
            this.label9.Size = new Size(62, 15);
            this.label9.TabIndex = 12;
            this.label9.Text = "Webserver";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new Point(15, 288);
            this.label10.Margin = new Padding(4, 0, 4, 0);
            this.label10.Name = "label10";
            this.label10.Size = new Size(88, 15);
            this.label10.TabIndex = 13;
            this.label10.Text = "Auto-Response";
            // 
            // idTxt
            // 
            this.idTxt.Location = new Point(155, 12);
            this.idTxt.Margin = new Padding(4, 3, 4, 3);
            this.idTxt.Name = "idTxt";
            this.idTxt.ReadOnly = true;
            this.idTxt.Size = new Size(241, 23);
            this.idTxt.TabIndex = 1;
            // 
            // autoresponseTxt
            // 
            this.autoresponseTxt.Location = new Point(155, 285);
            this.autoresponseTxt.Margin = new Padding(4, 3, 4, 3);
            this.autoresponseTxt.Name = "autoresponseTxt";
            this.autoresponseTxt.ReadOnly = true;
            this.autoresponseTxt.Size = new Size(241, 23);
            this.autoresponseTxt.TabIndex = 10;
            // 
            // portTxt
            // 
            this.portTxt.Location = new Point(155, 164);
            this.portTxt.Margin = new Padding(4, 3, 4, 3);
            this.portTxt.Name = "portTxt";
            this.portTxt.ReadOnly = true;
            this.portTxt.Size = new Size(241, 23);
            this.portTxt.TabIndex = 6;
            // 
            // benutzerTxt
            // 
            this.benutzerTxt.Location = new Point(155, 195);
            this.benutzerTxt.Margin = new Padding(4, 3, 4, 3);
            this.benutzerTxt.Name = "benutzerTxt";
            this.benutzerTxt.ReadOnly = true;
            this.benutzerTxt.Size = new Size(241, 23);
            this.benutzerTxt.TabIndex = 7;
            // 
            // passwortTxt
            // 
            this.passwortTxt.Location = new Point(155, 225);
            this.passwortTxt.Margin = new Padding(4, 3, 4, 3);
            this.passwortTxt.Name = "passwortTxt";
            this.passwortTxt.ReadOnly = true;
            this.passwortTxt.Size = new Size(241, 23);
            this.passwortTxt.TabIndex = 8;
            // 
            // webserverTxt
            // 
            this.webserverTxt.Location = new Point(155, 256);
            this.webserverTxt.Margin = new Padding(4, 3, 4, 3);
            this.webserverTxt.Name = "webserverTxt";
            this.webserverTxt.ReadOnly = true;
            this.webserverTxt.Size = new Size(241, 23);
            this.webserverTxt.TabIndex = 9;
            // 
            // imapTxt
            // 
            this.imapTxt.Location = new Point(155, 134);
            this.imapTxt.Margin = new Padding(4, 3, 4, 3);
            this.imapTxt.Name = "imapTxt";
            this.imapTxt.ReadOnly = true;
            this.imapTxt.Size = new Size(241, 23);
            this.imapTxt.TabIndex = 5;
            // 
            // emailTxt
            // 
            this.emailTxt.Location = new Point(155, 103);
            this.emailTxt.Margin = new Padding(4, 3, 4, 3);
            this.emailTxt.Name = "emailTxt";
            this.emailTxt.ReadOnly = true;
            this.emailTxt.Size = new Size(241, 23);
            this.emailTxt.TabIndex = 4;
            // 
            // partneridTxt
            // 
            this.partneridTxt.Location = new Point(155, 72);
            this.partneridTxt.Margin = new Padding(4, 3, 4, 3);
            this.partneridTxt.Name = "partneridTxt";
            this.partneridTxt.ReadOnly = true;
            this.partneridTxt.Size = new Size(241, 23);
            this.partneridTxt.TabIndex = 3;
            // 
            // activeTxt
            // 
            this.activeTxt.Location = new Point(155, 42);
            this.activeTxt.Margin = new Padding(4, 3, 4, 3);
            this.activeTxt.Name = "activeTxt";
            this.activeTxt.ReadOnly = true;
            this.activeTxt.Size = new Size(241, 23);
            this.activeTxt.TabIndex = 2;
            // 
            // btnmailtest
            // 
            this.btnmailtest.Location = new Point(15, 375);
            this.btnmailtest.Name = "btnmailtest";
            this.btnmailtest.Size = new Size(112, 27);
            this.btnmailtest.TabIndex = 13;
            this.btnmailtest.Text = "Verbindungstest";
            this.btnmailtest.UseVisualStyleBackColor = true;
            this.btnmailtest.Click += new EventHandler(this.btnmailtest_Click);
            // 
            // txtSmtp
            // 
            this.txtSmtp.Location = new Point(155, 314);
            this.txtSmtp.Margin = new Padding(4, 3, 4, 3);
            this.txtSmtp.Name = "txtSmtp";
            this.txtSmtp.ReadOnly = true;
            this.txtSmtp.Size = new Size(241, 23);
            this.txtSmtp.TabIndex = 11;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(15, 317);
            this.label1.Margin = new Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(74, 15);
            this.label1.TabIndex = 26;
            this.label1.Text = "SMTP-Server";
            // 
            // txtSMTPPort
            // 
            this.txtSMTPPort.Location = new Point(155, 343);
            this.txtSMTPPort.Margin = new Padding(4, 3, 4, 3);
            this.txtSMTPPort.Name = "txtSMTPPort";
            this.txtSMTPPort.ReadOnly = true;
            this.txtSMTPPort.Size = new Size(241, 23);
            this.txtSMTPPort.TabIndex = 12;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new Point(15, 346);
            this.label11.Margin = new Padding(4, 0, 4, 0);
            this.label11.Name = "label11";
            this.label11.Size = new Size(62, 15);
            this.label11.TabIndex = 29;
            this.label11.Text = "SMTP Port";
            // 
            // btn_change
            // 
            this.btn_change.Location = new Point(235, 375);
            this.btn_change.Margin = new Padding(4, 3, 4, 3);
            this.btn_change.Name = "btn_change";
            this.btn_change.Size = new Size(83, 27);
            this.btn_change.TabIndex = 14;
            this.btn_change.Text = "Bearbeiten";
            this.btn_change.UseVisualStyleBackColor = true;
            this.btn_change.Click += new EventHandler(this.btn_change_Click);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label12.Image = ((Image)(resources.GetObject("label12.Image")));
            this.label12.Location = new Point(404, 10);
            this.label12.Margin = new Padding(4, 0, 4, 0);
            this.label12.Name = "label12";
            this.label12.Size = new Size(34, 21);
            this.label12.TabIndex = 32;
            this.label12.Text = "      ";
            this.label12.TextAlign = ContentAlignment.BottomRight;
            this.label12.Click += new EventHandler(this.label12_Click);
            // 
            // button1
            // 
            this.button1.Location = new Point(127, 375);
            this.button1.Margin = new Padding(4, 3, 4, 3);
            this.button1.Name = "button1";
            this.button1.Size = new Size(107, 27);
            this.button1.TabIndex = 33;
            this.button1.Text = "Signatur anlegen";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // postfaecher
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(440, 418);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.btn_change);
            this.Controls.Add(this.txtSMTPPort);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.txtSmtp);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnmailtest);
            this.Controls.Add(this.activeTxt);
            this.Controls.Add(this.partneridTxt);
            this.Controls.Add(this.emailTxt);
            this.Controls.Add(this.imapTxt);
            this.Controls.Add(this.webserverTxt);
            this.Controls.Add(this.passwortTxt);
            this.Controls.Add(this.benutzerTxt);
            this.Controls.Add(this.portTxt);
            this.Controls.Add(this.autoresponseTxt);
            this.Controls.Add(this.idTxt);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.idLabel);
            this.Controls.Add(this.exit);
            this.Margin = new Padding(4, 3, 4, 3);
            this.Name = "postfaecher";
            this.Text = "Postfächer bearbeiten";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
