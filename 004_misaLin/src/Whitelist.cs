/*
 * Shows the rows of a whitelist table in a ListView and lets the user flip their flags, edit the
 * certificate and ZIP password, delete rows and change the database settings. The backend comes
 * from the shared Form1 statics: when Form1.sqlite_pfad holds a path, the code opens that SQLite
 * file, and when it holds the text "null" it connects to MariaDB on localhost with Form1's port,
 * database, user and password. load rebuilds the list and stores each row id in the item Tag. The
 * edit methods find values by fixed subitem positions, so the column order set in load must stay
 * in step with the indices they use. After each database write the edit methods also write the new
 * value into the cell, so the list stays current without a reload, except where they call load
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace misaLin
{
    /// <summary>
    /// In der Freigabeliste werden die als Absender freigegebenen Kontakte dargestellt und können verwaltet werden.
    /// </summary>
    public partial class Whitelist : Form
    {
        /// <summary>
        /// Copies the stored connection values into the settings fields, then fills the list. If
        /// load throws, for example because the database cannot be opened, the constructor catches
        /// it and shows a message, and the form still opens.
        /// </summary>
        public Whitelist()
        {
            InitializeComponent();
            // The host field is always "localhost", because every MariaDB connection in this class
            // is built with that host. The designer also makes this field read-only.
            txtHost.Text = "localhost";
            txtDB.Text = Form1.database;
            txtPort.Text = Form1.port;
            txtUser.Text = Form1.username;
            txtPW.Text = Form1.password;
            // Rows that fail inside load are caught there one by one. Only errors outside the row
            // loop, such as opening the connection or running the query, reach this catch.
            try
            {
                // anzeige 0 asks for the filtered view, so rows marked as hidden or with NDR set
                // do not appear when the form opens.
                load(0);
            }
            catch
            {
                MessageBox.Show("Es konnte keine Verbindung zur Datenbank aufgebaut werden. Bitte überprüfen Sie ihre Verbindungsdaten.");
            }
        }
        /// <summary>
        /// Lädt die Freigabeliste
        /// </summary>
        private void load(int anzeige)
        {
            // Clear removes both the items and the column headers, so load can add the twelve
            // columns again on every call without getting duplicates.
            whitelistdata.Clear();
            whitelistdata.View = View.Details;
            // The order of these headers sets the subitem indices used elsewhere: 0 ID, 1 von, 2
            // returnpath, 3 Datum, 4 Active, 5 Ausblenden, 6 MDN, 7 NDR, 8 Zertifikat, 9
            // ZIP-Passwort, 10 Code, 11 received. The width -2 sizes each column to its header
            // text.
            whitelistdata.Columns.Add("ID", -2, HorizontalAlignment.Left);
            whitelistdata.Columns.Add("von", -2, HorizontalAlignment.Left);
            whitelistdata.Columns.Add("returnpath", -2, HorizontalAlignment.Left);
            whitelistdata.Columns.Add("Datum", -2, HorizontalAlignment.Left);
            whitelistdata.Columns.Add("Active", -2, HorizontalAlignment.Left);
            whitelistdata.Columns.Add("Ausblenden", -2, HorizontalAlignment.Left);
            whitelistdata.Columns.Add("MDN", -2, HorizontalAlignment.Left);
            whitelistdata.Columns.Add("NDR", -2, HorizontalAlignment.Left);
            whitelistdata.Columns.Add("Zertifikat", -2, HorizontalAlignment.Left);
            whitelistdata.Columns.Add("ZIP-Passwort", -2, HorizontalAlignment.Left);
            whitelistdata.Columns.Add("Code", -2, HorizontalAlignment.Left);
            whitelistdata.Columns.Add("received", -2, HorizontalAlignment.Left);
            whitelistdata.FullRowSelect = true;
            whitelistdata.AllowColumnReorder = true;
            // The text "null" is the marker for "no SQLite file", and that selects the MariaDB
            // branch below.
            if (Form1.sqlite_pfad != "null")
            {
                #region BasisArbeitsverzeichnis bereinigen

                string sqlitedatei = Form1.sqlite_pfad;
                // Only the exact spelling of the working directory and its fully lower-cased
                // spelling are found. Other casings leave the path absolute.
                if (sqlitedatei.Contains(Environment.CurrentDirectory) || sqlitedatei.Contains(Environment.CurrentDirectory.ToLower()))
                {
                    // Example: with working directory C:\App and path C:\App\data\wl.sqlite, the
                    // replace gives \data\wl.sqlite, and the trim turns it into data\wl.sqlite.
                    sqlitedatei = sqlitedatei.Replace(Environment.CurrentDirectory, "");
                    sqlitedatei = sqlitedatei.Replace(Environment.CurrentDirectory.ToLower(), "");
                    sqlitedatei = sqlitedatei.Trim('\\');
                    // The shortened path is written back only to the in-memory setting. The
                    // configuration file is not changed here.
                    Form1.sqlite_pfad = sqlitedatei;
                }

                #endregion

                using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + sqlitedatei))
                {
                    connection.Open();
                    // The default query hides rows whose NDR or view value is not 0. Passing 1, as
                    // btn_anzeigen_Click does, drops the filter for the SQLite file.
                    string query = "SELECT * FROM whitelist where NDR = 0 AND view = 0";
                    if (anzeige == 1)
                        query = "SELECT * FROM whitelist";
                    var command = new System.Data.SQLite.SQLiteCommand(query, connection);
                    System.Data.SQLite.SQLiteDataReader reader = command.ExecuteReader();
                    // HasRows guards the loop, so an empty table leaves the list with headers
                    // only.
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Each row is converted inside its own try. A NULL or a column of an
                            // unexpected type makes GetString or GetInt32 throw, and that row is
                            // then reported in a message box and skipped. The rows after it still
                            // load.
                            try
                            {
                                ListViewItem item;
                                int whitelistId = reader.GetInt32(reader.GetOrdinal("id"));
                                string returnpath = reader.GetString(reader.GetOrdinal("returnpath"));
                                string received = reader.GetString(reader.GetOrdinal("received"));
                                string mfrom = reader.GetString(reader.GetOrdinal("mfrom"));
                                int code = reader.GetInt32(reader.GetOrdinal("code"));
                                int active = reader.GetInt32(reader.GetOrdinal("active"));
                                string zertifikat = reader.GetString(reader.GetOrdinal("zertifikat"));
                                int mdn = reader.GetInt32(reader.GetOrdinal("mdn"));
                                int ndr = reader.GetInt32(reader.GetOrdinal("ndr"));
                                string zipPasswort = reader.GetString(reader.GetOrdinal("zippassw"));
                                int view = reader.GetInt32(reader.GetOrdinal("view"));
                                // In the SQLite branch datum must already be stored as text,
                                // because GetString does not convert other types.
                                string datum = reader.GetString(reader.GetOrdinal("datum"));

                                item = new ListViewItem();
                                // The item text is the id as a string and becomes column 0. The id
                                // is also kept as an int in Tag, and the edit methods use Tag to
                                // build their SQL.
                                item = new ListViewItem(whitelistId.ToString(), 0);
                                item.Tag = whitelistId;
                                item.Checked = false;
                                item.SubItems.Add(mfrom);
                                item.SubItems.Add(returnpath);
                                item.SubItems.Add(datum);
                                item.SubItems.Add(active.ToString());
                                item.SubItems.Add(view.ToString());
                                item.SubItems.Add(mdn.ToString());
                                item.SubItems.Add(ndr.ToString());
                                item.SubItems.Add(zertifikat);
                                item.SubItems.Add(zipPasswort);
                                item.SubItems.Add(code.ToString());
                                item.SubItems.Add(received);
                                // Each item is added on its own as soon as its row has been read.
                                whitelistdata.Items.AddRange(new ListViewItem[] { item });
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.ToString());
                            }
                        }
                    }
                    // The reader is closed before the using block disposes the connection.
                    reader.Close();
                }
            }
            else
            {
                // The MariaDB branch has no filter and loads every row, whatever anzeige holds. It
                // fills the subitems in the same order as the SQLite branch.
                MariaDB db = new MariaDB("localhost", int.Parse(Form1.port), Form1.database, Form1.username, Form1.password);
                // One MariaDB connection serves the whole read. findRows returns a reader that is
                // walked just like the SQLite one.
                db.openConnection();
                var reader = db.findRows("SELECT * FROM whitelist");
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        try
                        {
                            ListViewItem item;
                            int whitelistId = reader.GetInt32(reader.GetOrdinal("id"));
                            string returnpath = reader.GetString(reader.GetOrdinal("returnpath"));
                            string received = reader.GetString(reader.GetOrdinal("received"));
                            string mfrom = reader.GetString(reader.GetOrdinal("mfrom"));
                            int code = reader.GetInt32(reader.GetOrdinal("code"));
                            int active = reader.GetInt32(reader.GetOrdinal("active"));
                            string zertifikat = reader.GetString(reader.GetOrdinal("zertifikat"));
                            int mdn = reader.GetInt32(reader.GetOrdinal("mdn"));
                            int ndr = reader.GetInt32(reader.GetOrdinal("ndr"));
                            string zipPasswort = reader.GetString(reader.GetOrdinal("zippassw"));
                            int view = reader.GetInt32(reader.GetOrdinal("view"));
                            // Here datum is read with GetValue and ToString, so a date or datetime
                            // column also works. It then shows as the default string form of the
                            // returned value.
                            string datum = reader.GetValue(reader.GetOrdinal("datum")).ToString();

                            item = new ListViewItem();
                            item = new ListViewItem(whitelistId.ToString(), 0);
                            item.Tag = whitelistId;
                            item.Checked = false;
                            item.SubItems.Add(mfrom);
                            item.SubItems.Add(returnpath);
                            item.SubItems.Add(datum);
                            item.SubItems.Add(active.ToString());
                            item.SubItems.Add(view.ToString());
                            item.SubItems.Add(mdn.ToString());
                            item.SubItems.Add(ndr.ToString());
                            item.SubItems.Add(zertifikat);
                            item.SubItems.Add(zipPasswort);
                            item.SubItems.Add(code.ToString());
                            item.SubItems.Add(received);

                            whitelistdata.Items.AddRange(new ListViewItem[] { item });
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.ToString());
                        }
                    }
                }
                reader.Close();
            }
            // The columns are resized once, after all rows are in place. Each column then fits its
            // longest cell rather than its header.
            whitelistdata.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
        }
        /// <summary>
        /// Schließt die Freigabeliste
        /// </summary>
        private void exit_Click(object sender, EventArgs e)
        {
            // Only this window closes. Changes are already saved, because every action writes
            // straight to the database.
            Close();
        }

        /// <summary>
        /// Saves the MariaDB settings. A value is written only when its text differs from the value
        /// held in Form1. The keys are database, dbport, username and password. The host is never
        /// written, because it is fixed to localhost.
        /// </summary>
        private void datenbankZugriffAnpassen_Click(object sender, EventArgs e)
        {

            #region Datenbankzugriff überprüfen

            if (txtDB.Text != Form1.database)
            {
                Form1.configBearbeiten(txtDB.Text, "database");
            }
            if (txtPort.Text != Form1.port)
            {
                Form1.configBearbeiten(txtPort.Text, "dbport");
            }
            if (txtUser.Text != Form1.username)
            {
                Form1.configBearbeiten(txtUser.Text, "username");
            }
            if (txtPW.Text != Form1.password)
            {
                Form1.configBearbeiten(txtPW.Text, "password");
            }
            // The application restarts even when no value has changed, so the edited values apply
            // only after the restart.
            Application.Restart();
            #endregion
        }

        /// <summary>
        /// Shows or hides the settings group. It then sets the radio buttons, which runs
        /// sqlite_CheckedChanged so that the group shows the fields for the backend now in use. The
        /// designer creates this button disabled.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (datenbankzugriff.Visible)
            {
                datenbankzugriff.Visible = false;
            }
            else
            {
                datenbankzugriff.Visible = true;
            }

            if (Form1.sqlite_pfad != "null")
            {
                // If sqlite is already checked, setting Checked again raises no CheckedChanged,
                // and the layout stays as it is.
                sqlite.Checked = true;
            }
            else
            {
                // With MariaDB in use, sqlite is checked first and mariadb second. Checking
                // mariadb unchecks sqlite, because both sit in the same group box.
                // sqlite_CheckedChanged then runs its unchecked branch and shows the MariaDB
                // fields without asking, since the path is "null". This works although mariadb is
                // disabled, because the code sets Checked directly.
                sqlite.Checked = true;
                mariadb.Checked = true;
            }
        }

        private void freigeben_Click(object sender, EventArgs e)
        {
            // The same action is also reached from the context menu.
            freigabe_aendern();
        }

        private void dateipfadSQLite_Click(object sender, EventArgs e)
        {
            // A new dialog is created here, so openFileDialog1 from the designer is not used for
            // this.
            using (OpenFileDialog file = new OpenFileDialog())
            {
                try
                {
                    file.Filter = "sqlite Dateien | *.sqlite";
                    file.Multiselect = false;
                    // The dialog result is ignored. If the user cancels, FileName stays empty, and
                    // the check below skips the save.
                    file.ShowDialog();
                    string filePath = file.FileName;
                    if (filePath != "" && filePath != null)
                    {
                        // The path is stored in memory, in the configuration and in the read-only
                        // text box. The list is not reloaded, so the new file is first used by the
                        // next action that opens the database.
                        Form1.sqlite_pfad = filePath;
                        Form1.configBearbeiten(filePath, "sqlite_pfad");
                        sqlitePfad.Text = filePath;
                    }
                }
                catch
                {
                    MessageBox.Show("Fehler bei der Speicherung der Einstellungen.");
                }
            }
        }

        /// <summary>
        /// This runs when sqlite is checked and also when it is unchecked. When checked, it shows
        /// the SQLite path controls. When unchecked, it offers to switch to MariaDB and drops the
        /// stored file path.
        /// </summary>
        private void sqlite_CheckedChanged(object sender, EventArgs e)
        {
            if (sqlite.Checked)
            {
                #region MariaDB-Einstellungen ausblenden

                label1.Visible = false;
                txtHost.Visible = false;
                label2.Visible = false;
                txtPort.Visible = false;
                label3.Visible = false;
                txtDB.Visible = false;
                label4.Visible = false;
                txtUser.Visible = false;
                label5.Visible = false;
                txtPW.Visible = false;
                // The save button is hidden in SQLite mode, because the SQLite path is saved
                // directly by dateipfadSQLite_Click.
                datenbankZugriffAnpassen.Visible = false;

                #endregion

                #region SQLite-Einstellungen einblenden

                label8.Visible = true;
                dateipfadSQLite.Visible = true;
                sqlitePfad.Visible = true;
                sqlitePfad.Text = Form1.sqlite_pfad;

                #endregion
                // The height 125 cuts off the group's lower part, where the hidden MariaDB fields
                // are.
                datenbankzugriff.Height = 125;
            }
            else
            {
                // The default is OK, so when no SQLite path is stored the switch happens without
                // asking.
                DialogResult result = DialogResult.OK;
                if (Form1.sqlite_pfad != "null")
                {
                    result = MessageBox.Show("Hierdurch wird der Speicherort der sqlite-Datei verworfen! \r\n Fortfahren?", "SQLite verwerfen?", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);
                }

                if (result == DialogResult.OK)
                {

                    #region SQLite-Einstellungen ausblenden

                    label8.Visible = false;
                    dateipfadSQLite.Visible = false;
                    sqlitePfad.Visible = false;
                    sqlitePfad.Text = "";
                    #endregion

                    #region MariaDB-Einstellungen einblenden

                    label1.Visible = true;
                    txtHost.Visible = true;
                    label2.Visible = true;
                    txtPort.Visible = true;
                    label3.Visible = true;
                    txtDB.Visible = true;
                    label4.Visible = true;
                    txtUser.Visible = true;
                    label5.Visible = true;
                    txtPW.Visible = true;
                    datenbankZugriffAnpassen.Visible = true;

                    // The group grows back to 235 and the save button moves to 73,201, below the
                    // password field.
                    datenbankzugriff.Height = 235;
                    datenbankZugriffAnpassen.Location = new Point(73, 201);

                    #endregion

                    // From here on, every check against "null" picks MariaDB, in memory and,
                    // through the configuration, on the next start.
                    Form1.sqlite_pfad = "null";
                    Form1.configBearbeiten("null", "sqlite_pfad");
                }
                else
                {
                    // Checking sqlite again runs this handler once more with Checked true, which
                    // restores the SQLite layout and the path text box.
                    sqlite.Checked = true;
                }
            }
        }

        /// <summary>
        /// Reopens the list as a new form whose constructor reads the current Form1 settings. This
        /// picks up a changed SQLite path or connection without restarting the application.
        /// </summary>
        private void aktualisieren_Click(object sender, EventArgs e)
        {
            // Close does not end this method, so the new window is still created and shown after
            // the old one closes.
            Close();
            Whitelist w = new Whitelist();
            w.Show();
        }

        private void label12_Click(object sender, EventArgs e)
        {
            ProcessStartInfo info = new ProcessStartInfo("https://wiki.example/index.php?title=Absenderliste");
            // UseShellExecute must be true so that the shell hands the web address to the default
            // browser.
            info.UseShellExecute = true;
            Process.Start(info);
        }

        private void btn_mdn_Click(object sender, EventArgs e)
        {
            mdn_aendern();
        }

        private void btn_ndr_Click(object sender, EventArgs e)
        {
            ndr_aendern();
        }
        /// <summary>
        /// Opens the context menu only when the right click lands on a list item. The menu actions
        /// then work on whatever is in SelectedItems.
        /// </summary>
        private void Whitelistdata_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (whitelistdata.GetItemAt(e.X, e.Y) != null)
                {
                    contextMenuStrip1.Show(Cursor.Position);
                }
            }
        }

        private void whitelistdata_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void button2_Click(object sender, EventArgs e)
        {
            // The same delete is also reached from the context menu.
            eintrag_loeschen();
        }

        private void mDNÄndernToolStripMenuItem_Click(object sender, EventArgs e)
        {
            mdn_aendern();
        }

        /// <summary>
        /// Flips the NDR value of each selected row, using column 7. The new value is written to
        /// the database and then into the cell.
        /// </summary>
        private void ndr_aendern()
        {
            // count is taken once before the loop, and the loop indexes SelectedItems by position.
            // The selection therefore has to stay unchanged while the loop runs.
            int count = whitelistdata.SelectedItems.Count;
            if (count == 0)
            {
                MessageBox.Show("Keine Nachrichten ausgewählt");
            }
            else
            {
                if (Form1.sqlite_pfad != "null")
                {
                    string updateStatus;
                    string nachrichtenId;

                    for (int i = 0; i < count; i++)
                    {
                        nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                        // A cell holding "0" becomes 1, and any other text, including "1",
                        // becomes 0.
                        string ndrWert = whitelistdata.SelectedItems[i].SubItems[7].Text;
                        if (ndrWert == "0")
                        {
                            updateStatus = "1";
                        }
                        else
                        {
                            updateStatus = "0";
                        }
                        string updateQuery = "UPDATE whitelist SET ndr = " + updateStatus + " WHERE id = " + nachrichtenId;
                        // In SQLite mode each row opens and closes its own connection for its
                        // UPDATE.
                        using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                        {
                            connection.Open();
                            var command = new System.Data.SQLite.SQLiteCommand(updateQuery, connection);
                            command.ExecuteNonQuery();
                        }
                        // The cell takes the new value, so a second toggle reads it from the list
                        // without a reload. A row whose NDR becomes 1 stays in view until the next
                        // load(0).
                        whitelistdata.SelectedItems[i].SubItems[7].Text = updateStatus;
                    }
                }
                else
                {
                    // In MariaDB mode one connection serves all selected rows.
                    MariaDB db = new MariaDB("localhost", int.Parse(Form1.port), Form1.database, Form1.username, Form1.password);
                    db.openConnection();
                    string updateStatus;
                    string nachrichtenId;
                    for (int i = 0; i < count; i++)
                    {
                        nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                        string ndrWert = whitelistdata.SelectedItems[i].SubItems[7].Text;
                        if (ndrWert == "0")
                        {
                            updateStatus = "1";
                        }
                        else
                        {
                            updateStatus = "0";
                        }
                        string updateQuery = "UPDATE whitelist SET ndr = " + updateStatus + " WHERE id = " + nachrichtenId;
                        db.execute(updateQuery);

                        whitelistdata.SelectedItems[i].SubItems[7].Text = updateStatus;
                    }
                }
            }
        }

        /// <summary>
        /// Flips the MDN value of each selected row, using column 6. The pattern is the same as
        /// ndr_aendern: a cell holding "0" becomes 1, and any other text becomes 0.
        /// </summary>
        private void mdn_aendern()
        {
            int count = whitelistdata.SelectedItems.Count;
            if (count == 0)
            {
                MessageBox.Show("Keine Nachrichten ausgewählt");
            }
            else
            {
                if (Form1.sqlite_pfad != "null")
                {
                    string updateStatus;
                    string nachrichtenId;

                    for (int i = 0; i < count; i++)
                    {
                        nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                        string mdnWert = whitelistdata.SelectedItems[i].SubItems[6].Text;
                        if (mdnWert == "0")
                        {
                            updateStatus = "1";
                        }
                        else
                        {
                            updateStatus = "0";
                        }
                        string updateQuery = "UPDATE whitelist SET mdn = " + updateStatus + " WHERE id = " + nachrichtenId;
                        using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                        {
                            connection.Open();
                            var command = new System.Data.SQLite.SQLiteCommand(updateQuery, connection);
                            command.ExecuteNonQuery();
                        }

                        // The cell is updated only after ExecuteNonQuery returns. An exception
                        // there leaves both this cell and the later rows unchanged.
                        whitelistdata.SelectedItems[i].SubItems[6].Text = updateStatus;
                    }
                }
                else
                {
                    MariaDB db = new MariaDB("localhost", int.Parse(Form1.port), Form1.database, Form1.username, Form1.password);
                    db.openConnection();
                    string updateStatus;
                    string nachrichtenId;

                    for (int i = 0; i < count; i++)
                    {
                        nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                        string mdnWert = whitelistdata.SelectedItems[i].SubItems[6].Text;
                        if (mdnWert == "0")
                        {
                            updateStatus = "1";
                        }
                        else
                        {
                            updateStatus = "0";
                        }
                        string updateQuery = "UPDATE whitelist SET mdn = " + updateStatus + " WHERE id = " + nachrichtenId;
                        db.execute(updateQuery);

                        whitelistdata.SelectedItems[i].SubItems[6].Text = updateStatus;
                    }
                }
            }
        }
        private void nDRÄndernToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ndr_aendern();
        }
        private void freigabeÄndernToolStripMenuItem_Click(object sender, EventArgs e)
        {
            freigabe_aendern();
        }

        private void löschenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            eintrag_loeschen();
        }

        /// <summary>
        /// Deletes the first selected row and the rows in mailliste that point to it, after a
        /// yes/no prompt. Only these database rows are removed here, and no file is touched.
        /// </summary>
        private void eintrag_loeschen()
        {
            // MariaDB branch. When no item is selected, SelectedItems[0] throws
            // ArgumentOutOfRangeException, and the user is then asked to select an entry.
            if (Form1.sqlite_pfad == "null")
            {
                DialogResult antwort = MessageBox.Show("Soll der Eintrag gelöscht werden?", "rentaRix", MessageBoxButtons.YesNo);
                if (antwort == DialogResult.Yes)
                {
                    try
                    {
                        // The id comes from the item text in column 0, not from Tag.
                        // Convert.ToInt32 makes sure it is a number before it goes into the SQL.
                        string whitelist_id = whitelistdata.SelectedItems[0].Text;
                        MariaDB db = new MariaDB("localhost", int.Parse(Form1.port), Form1.database, Form1.username, Form1.password);
                        db.openConnection();
                        // The whitelist row is deleted first and its mailliste rows second. If the
                        // second statement fails, the whitelist row stays deleted.
                        db.execute("DELETE FROM whitelist WHERE id = " + Convert.ToInt32(whitelist_id).ToString());
                        db.execute("DELETE FROM mailliste WHERE whitelist_id = " + Convert.ToInt32(whitelist_id).ToString());
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        MessageBox.Show("Bitte zunächst einen Eintrag in der Liste markieren");
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Fehler beim löschen den Eintrags");
                    }
                }
                // The list is reloaded whatever the answer was, including No.
                load(0);
                return;
            }
            // SQLite branch. Here the connection is opened before the prompt, so it is open even
            // when the user answers No.
            using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
            {
                connection.Open();
                DialogResult result = MessageBox.Show("Soll der Eintrag gelöscht werden?", "rentaRix" , MessageBoxButtons.YesNo);
                string query = "";
                if (result == DialogResult.Yes)
                {
                    try
                    {
                        string whitelist_id = whitelistdata.SelectedItems[0].Text;
                        var command = new System.Data.SQLite.SQLiteCommand("DELETE FROM whitelist WHERE id = " + Convert.ToInt32(whitelist_id).ToString(), connection);
                        // ExecuteReader also runs a DELETE statement. The returned readers are not
                        // read.
                        var reader = command.ExecuteReader();

                        var command2 = new System.Data.SQLite.SQLiteCommand("DELETE FROM mailliste WHERE whitelist_id = " + Convert.ToInt32(whitelist_id).ToString(), connection);
                        var reader2 = command2.ExecuteReader();
                    }
                    catch (System.Data.SQLite.SQLiteException)
                    {
                        MessageBox.Show("Fehler beim löschen den Eintrags");
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Bitte zunächst einen Eintrag in der Liste markieren");
                    }
                }
                connection.Close();
                // The list is reloaded inside the using block, after this connection has been
                // closed.
                load(0);
            }
        }

        /// <summary>
        /// Flips Active for the selected rows. With SQLite it also releases each sender's
        /// quarantined mails: each file is moved into emls, recorded in rentarix.sqlite, and removed
        /// from mailliste. This happens for every selected row, whether the new value is 1 or 0.
        /// </summary>
        private void freigabe_aendern()
        {
            int count = whitelistdata.SelectedItems.Count;
            if (count == 0)
            {
                MessageBox.Show("Keine Nachrichten ausgewählt");
            }
            else
            {
                if (Form1.sqlite_pfad != "null")
                {
                    string updateStatus;
                    string nachrichtenId;
                    for (int i = 0; i < count; i++)
                    {
                        nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                        // Column 4 holds Active. "0" becomes 1, and any other text becomes 0.
                        string activeWert = whitelistdata.SelectedItems[i].SubItems[4].Text;
                        if (activeWert == "0")
                        {
                            updateStatus = "1";
                        }
                        else
                        {
                            updateStatus = "0";
                        }
                        string updateQuery = "UPDATE whitelist SET active = " + updateStatus + " WHERE id = " + nachrichtenId;
                        using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                        {
                            connection.Open();
                            var command = new System.Data.SQLite.SQLiteCommand(updateQuery, connection);
                            command.ExecuteNonQuery();
                        }

                        whitelistdata.SelectedItems[i].SubItems[4].Text = updateStatus;
                        // This finds the mailliste rows that belong to the current whitelist id.
                        // Each of them names a file in the Quarantaene folder.
                        updateQuery = "SELECT mailliste.id, mailliste.mailname, mailliste.betreff, mailliste.datum, mailliste.absender, mailliste.empfaenger FROM mailliste, whitelist WHERE whitelist.id = mailliste.whitelist_id " +
                                            "AND whitelist_id = " + nachrichtenId;
                        using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                        {
                            connection.Open();
                            var command = new System.Data.SQLite.SQLiteCommand(updateQuery, connection);
                            var reader = command.ExecuteReader();
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Each mail is handled in its own try. A failure is shown in a
                                    // message box, and the next mail is still processed.
                                    try
                                    {
                                        int mailliste_id = reader.GetInt32(reader.GetOrdinal("id"));
                                        string mailname = reader.GetString(reader.GetOrdinal("mailname"));
                                        string betreff = reader.GetString(reader.GetOrdinal("betreff"));
                                        string datum = reader.GetString(reader.GetOrdinal("datum"));
                                        string absender = reader.GetString(reader.GetOrdinal("absender"));
                                        string empfaenger = reader.GetString(reader.GetOrdinal("empfaenger"));
                                        // The target file is named after the subject plus ".eml".
                                        // PfadImOrdner throws if that name would lead outside the
                                        // emls folder, and the mail is then skipped.
                                        // A subject that is already stored in emls gets a numbered
                                        // name, as email.Mailsave gives it.
                                        string emlName = email.GetUniqueFilename(new DirectoryInfo(Environment.CurrentDirectory + "\\emls\\"), betreff + ".eml");
                                        string emlPfad = PfadImOrdner(Environment.CurrentDirectory + "\\emls", emlName);
                                        string quarantaenePfad = PfadImOrdner(Environment.CurrentDirectory + "\\Quarantaene", mailname);
                                        // The file is copied first and the source is deleted
                                        // afterwards. If the copy throws, the quarantined file
                                        // stays where it is.
                                        File.Copy(quarantaenePfad, emlPfad);
                                        File.Delete(quarantaenePfad);
                                        // The eml record goes to rentarix.sqlite, opened by its
                                        // relative name. This can be a different file from the
                                        // whitelist database in Form1.sqlite_pfad.
                                        using (var Eml = new System.Data.SQLite.SQLiteConnection("Data Source=rentarix.sqlite"))
                                        {
                                            Eml.Open();
                                            var command1 = new System.Data.SQLite.SQLiteCommand(Eml);
                                            var Emlcommand = new System.Data.SQLite.SQLiteCommand("INSERT INTO eml (betreff,von,an, datum,maildate) VALUES(@betreff, @von, @an, @datum, @maildate)", Eml);
                                            // The stored subject is the final file name without
                                            // its 4-character ".eml" ending. For example "Rechnung
                                            // (1).eml" becomes "Rechnung (1)", so a numbered name
                                            // stays numbered.
                                            Emlcommand.Parameters.AddWithValue("@betreff", emlName.Substring(0, emlName.Length - 4));
                                            Emlcommand.Parameters.AddWithValue("@von", absender);
                                            Emlcommand.Parameters.AddWithValue("@an", empfaenger);
                                            // datum records when the mail was released, in
                                            // day.month.year order. maildate keeps the original
                                            // date from mailliste.
                                            Emlcommand.Parameters.AddWithValue("@datum", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim());
                                            Emlcommand.Parameters.AddWithValue("@maildate", datum);
                                            var Emlreader = Emlcommand.ExecuteReader();
                                            Eml.Close();
                                        }
                                        // The mailliste row is deleted only after the file move
                                        // and the eml insert have worked. An earlier exception
                                        // jumps to the catch and keeps the row.
                                        var command2 = new System.Data.SQLite.SQLiteCommand("DELETE FROM mailliste WHERE id = " + mailliste_id.ToString(), connection);
                                        var reader2 = command2.ExecuteReader();
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(ex.ToString());
                                    }
                                }
                            }
                            reader.Close();
                        }
                    }
                }
                else
                {
                    // In MariaDB mode only the Active flag changes. No quarantined mail is moved.
                    MariaDB db = new MariaDB("localhost", int.Parse(Form1.port), Form1.database, Form1.username, Form1.password);
                    db.openConnection();
                    string updateStatus;
                    string nachrichtenId;
                    for (int i = 0; i < count; i++)
                    {
                        nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                        string activeWert = whitelistdata.SelectedItems[i].SubItems[4].Text;
                        if (activeWert == "0")
                        {
                            updateStatus = "1";
                        }
                        else
                        {
                            updateStatus = "0";
                        }
                        string updateQuery = "UPDATE whitelist SET active = " + updateStatus + " WHERE id = " + nachrichtenId;
                        db.execute(updateQuery);
                        whitelistdata.SelectedItems[i].SubItems[4].Text = updateStatus;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a full path for a file name inside a folder and throws IOException if the result
        /// lands anywhere else. Both the emls target and the quarantine source go through this
        /// check.
        /// </summary>
        private static string PfadImOrdner(string ordner, string dateiname)
        {
            string basis = Path.GetFullPath(ordner);
            // The trailing separator makes the prefix check exact. Without it, C:\App\emls would
            // also match C:\App\emls2\x.eml.
            if (!basis.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basis += Path.DirectorySeparatorChar;
            }
            // GetFullPath resolves ".." parts. For example emls plus ..\x.eml gives C:\App\x.eml,
            // which fails the check. A rooted file name replaces the folder in Path.Combine and
            // fails in the same way.
            string pfad = Path.GetFullPath(Path.Combine(basis, dateiname));
            if (!pfad.StartsWith(basis, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Dateiname liegt außerhalb des Ordners: " + dateiname);
            }
            return pfad;
        }

        /// <summary>
        /// Lets the user set one ZIP password for all selected rows. In SQLite mode the current
        /// value is read first to fill in the input box.
        /// </summary>
        private void zIPPasswortÄndernToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string zipPasswort = "";
            int count = whitelistdata.SelectedItems.Count;

            if (Form1.sqlite_pfad != "null")
            {
                // Each selected row overwrites zipPasswort, so the box starts with the value of
                // the last selected row. In MariaDB mode, or with nothing selected, it starts
                // empty.
                for (int i = 0; i < count; i++)
                {
                    string nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                    string zipPasswortWert = whitelistdata.SelectedItems[i].SubItems[9].ToString();
                    string updateQuery = "SELECT zippassw FROM whitelist WHERE id = " + nachrichtenId;
                    using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                    {
                        connection.Open();
                        var command = new System.Data.SQLite.SQLiteCommand(updateQuery, connection);
                        var reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                zipPasswort = reader.GetString(reader.GetOrdinal("zippassw"));
                            }
                        }
                        reader.Close();
                    }
                }
            }

            // Cancel ends the method without any change. OK leaves the typed text in zipPasswort
            // through the ref parameter.
            if (InputBox("Zip-Passwort ändern", "Passwort anpassen", ref zipPasswort) == DialogResult.OK)
            {
                zipPasswort = zipPasswort.ToString();
            }
            else
            {
                return;
            }

            // The empty-selection check comes only after the dialog, so with nothing selected the
            // user sees the input box first and then the message.
            count = whitelistdata.SelectedItems.Count;
            if (count == 0)
            {
                MessageBox.Show("Keine Nachrichten ausgewählt");
            }
            else
            {
                if (Form1.sqlite_pfad != "null")
                {
                    for (int i = 0; i < count; i++)
                    {
                        string nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                        string zipPasswortWert = whitelistdata.SelectedItems[i].SubItems[9].ToString();
                        string updateQuery = "UPDATE whitelist SET zippassw = @zippassw WHERE id = " + nachrichtenId;
                        using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                        {
                            connection.Open();
                            var command = new System.Data.SQLite.SQLiteCommand(updateQuery, connection);
                            // The password is passed as a parameter, so quotes in it are kept as
                            // typed. Only the numeric id is put into the SQL text.
                            command.Parameters.AddWithValue("@zippassw", zipPasswort);
                            command.ExecuteNonQuery();
                        }

                        // The same password goes into column 9 of every selected row.
                        whitelistdata.SelectedItems[i].SubItems[9].Text = zipPasswort;
                    }
                }
                else
                {
                    MariaDB db = new MariaDB("localhost", int.Parse(Form1.port), Form1.database, Form1.username, Form1.password);
                    db.openConnection();
                    string nachrichtenId;
                    for (int i = 0; i < count; i++)
                    {
                        nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                        string zipPasswortWert = whitelistdata.SelectedItems[i].SubItems[9].ToString();
                        // MariaDB mode puts the password into the SQL text.
                        // MySqlHelper.EscapeString escapes the quotes inside it, and the result is
                        // wrapped in single quotes.
                        string updateQuery = "UPDATE whitelist SET zippassw = '" + MySqlConnector.MySqlHelper.EscapeString(zipPasswort) + "' WHERE id = " + nachrichtenId;
                        db.execute(updateQuery);

                        whitelistdata.SelectedItems[i].SubItems[9].Text = zipPasswort;
                    }
                }
            }
        }

        /// <summary>
        /// Form zum editieren eines bestehenden Feldes
        /// </summary>
        /// <param name="title">Überschrift für das Eingabefeld</param>
        /// <param name="promptText">Inhalt</param>
        public static DialogResult InputBox(string title, string promptText, ref string value)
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
            // Giving the buttons a DialogResult makes a click close the modal form with that
            // result. AcceptButton and CancelButton below map Enter and Esc to them.
            buttonOk.DialogResult = DialogResult.OK;
            buttonCancel.DialogResult = DialogResult.Cancel;

            label.SetBounds(9, 20, 372, 13);
            textBox.SetBounds(12, 36, 250, 20);
            buttonOk.SetBounds(108, 72, 75, 23);
            buttonCancel.SetBounds(189, 72, 75, 23);

            label.AutoSize = true;
            textBox.Anchor = textBox.Anchor | AnchorStyles.Right;
            buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

            form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = false;
            form.MaximizeBox = false;
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;

            DialogResult dialogResult = form.ShowDialog();
            value = textBox.Text;
            return dialogResult;
        }

        /// <summary>
        /// Sets one certificate value for all selected rows, using column 8. The steps are the same
        /// as for the ZIP password: the box is filled from the last selected row in SQLite mode,
        /// Cancel aborts, and the value is written to each selected row.
        /// </summary>
        private void zertifikatÄndernToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string zertifikat = "";
            int count = whitelistdata.SelectedItems.Count;

            if (Form1.sqlite_pfad != "null")
            {
                for (int i = 0; i < count; i++)
                {
                    string nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                    string zertifikatWert = whitelistdata.SelectedItems[i].SubItems[8].ToString();
                    string updateQuery = "SELECT zertifikat FROM whitelist WHERE id = " + nachrichtenId;
                    using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                    {
                        connection.Open();
                        var command = new System.Data.SQLite.SQLiteCommand(updateQuery, connection);
                        var reader = command.ExecuteReader();
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                zertifikat = reader.GetString(reader.GetOrdinal("zertifikat"));
                            }
                        }
                        reader.Close();
                    }
                }
            }

            if (InputBox("Zertifikat ändern", "Zertifikat anpassen", ref zertifikat) == DialogResult.OK)
            {
                zertifikat = zertifikat.ToString();
            }
            else
            {
                return;
            }
            
            count = whitelistdata.SelectedItems.Count;
            if (count == 0)
            {
                MessageBox.Show("Keine Nachrichten ausgewählt");
            }
            else
            {
                if (Form1.sqlite_pfad != "null")
                {
                    for (int i = 0; i < count; i++)
                    {
                        string nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                        string zertifikatWert = whitelistdata.SelectedItems[i].SubItems[8].ToString();
                        string updateQuery = "UPDATE whitelist SET zertifikat = @zertifikat WHERE id = " + nachrichtenId;
                        using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                        {
                            connection.Open();
                            var command = new System.Data.SQLite.SQLiteCommand(updateQuery, connection);
                            // The certificate text goes in as a parameter, so its content does not
                            // change the SQL statement.
                            command.Parameters.AddWithValue("@zertifikat", zertifikat);
                            command.ExecuteNonQuery();
                        }

                        whitelistdata.SelectedItems[i].SubItems[8].Text = zertifikat;
                    }
                }
                else
                {
                    MariaDB db = new MariaDB("localhost", int.Parse(Form1.port), Form1.database, Form1.username, Form1.password);
                    db.openConnection();
                    string nachrichtenId;
                    for (int i = 0; i < count; i++)
                    {
                        nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                        string zertifikatWert = whitelistdata.SelectedItems[i].SubItems[8].ToString();
                        // In MariaDB mode the text is escaped and quoted, the same way as the ZIP
                        // password.
                        string updateQuery = "UPDATE whitelist SET zertifikat = '" + MySqlConnector.MySqlHelper.EscapeString(zertifikat) + "' WHERE id = " + nachrichtenId;
                        db.execute(updateQuery);

                        whitelistdata.SelectedItems[i].SubItems[8].Text = zertifikat;
                    }
                }
            }
        }

        private void ausblendenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ausblenden();
        }

        /// <summary>
        /// Flips the view value, column 5, of each selected row and then reloads the filtered list.
        /// Rows set to 1 therefore disappear at once.
        /// </summary>
        private void ausblenden()
        {
            int count = whitelistdata.SelectedItems.Count;
            if (count == 0)
            {
                MessageBox.Show("Keine Nachrichten ausgewählt");
            }
            else
            {
                if (Form1.sqlite_pfad != "null")
                {
                    string updateStatus;
                    string nachrichtenId;

                    for (int i = 0; i < count; i++)
                    {
                        nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                        string viewWert = whitelistdata.SelectedItems[i].SubItems[5].Text;
                        // "0" becomes 1, and any other text becomes 0. This is the same rule the
                        // other toggles use.
                        if (viewWert == "0")
                        {
                            updateStatus = "1";
                        }
                        else
                        {
                            updateStatus = "0";
                        }
                        string updateQuery = "UPDATE whitelist SET view = " + updateStatus + " WHERE id = " + nachrichtenId;
                        using (var connection = new System.Data.SQLite.SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                        {
                            connection.Open();
                            var command = new System.Data.SQLite.SQLiteCommand(updateQuery, connection);
                            command.ExecuteNonQuery();
                        }

                        whitelistdata.SelectedItems[i].SubItems[5].Text = updateStatus;
                    }
                }
                else
                {
                    MariaDB db = new MariaDB("localhost", int.Parse(Form1.port), Form1.database, Form1.username, Form1.password);
                    db.openConnection();
                    string updateStatus;
                    string nachrichtenId;

                    for (int i = 0; i < count; i++)
                    {
                        nachrichtenId = whitelistdata.SelectedItems[i].Tag.ToString();
                        string viewWert = whitelistdata.SelectedItems[i].SubItems[5].Text;
                        if (viewWert == "0")
                        {
                            updateStatus = "1";
                        }
                        else
                        {
                            updateStatus = "0";
                        }
                        string updateQuery = "UPDATE whitelist SET view = " + updateStatus + " WHERE id = " + nachrichtenId;
                        db.execute(updateQuery);

                        whitelistdata.SelectedItems[i].SubItems[5].Text = updateStatus;
                    }
                }
            }
            // The reload also runs when nothing was selected. It always uses the filter value 0,
            // so it leaves the "alle anzeigen" view.
            load(0);
        }

        private void btn_anzeigen_Click(object sender, EventArgs e)
        {
            // Lists all rows, including hidden rows and rows with NDR set. A later action that
            // calls load(0) brings back the filtered view.
            load(1);
        }

        private void btn_changeView_Click(object sender, EventArgs e)
        {
            // The button and the context menu item run the same toggle.
            ausblenden();
        }
    }
}
