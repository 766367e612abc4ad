/*
 * Lists the rows of the SQLite table empfaenger in a ListView and edits them through three text
 * boxes. load refills the list from the database and keeps each row's id as an int in the item's
 * Tag. Selecting a row copies its text into the boxes. Speichern turns the boxes into an UPDATE of
 * the selected id, or into an INSERT when nothing is selected. Löschen deletes the selected id,
 * and both actions end with load.
 */
using System.Data.SQLite;

namespace misaLin
{
    /// <summary>
    /// Empfängerliste: die Empfänger mit Betreff und Inhalt für ihre Mails (Tabelle empfaenger in sqlite_pfad),
    /// die createMail und rentarix Versand lesen.
    /// </summary>
    public class empfang : Form
    {
        private ListView empfaengerdata;
        private Label label1;
        private Label label2;
        private Label label3;
        private TextBox mailTxt;
        private TextBox betreffTxt;
        private TextBox inhaltTxt;
        private Button btn_neu;
        private Button btn_speichern;
        private Button btn_loeschen;
        private Button exit;

        public empfang()
        {
            InitializeComponent();
            // load needs the ListView that InitializeComponent creates, so these two calls must
            // stay in this order.
            load();
        }

        /// <summary>
        /// Lädt die Empfängerliste
        /// </summary>
        private void load()
        {
            // Clearing first lets load run again after every save or delete without doubling the
            // rows.
            empfaengerdata.Items.Clear();
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM empfaenger ORDER BY mail", conn);
                SQLiteDataReader reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Subitems 1 to 3 follow the columns EMail, Betreff, Inhalt, which the
                    // selection handler reads back by the same indices; the three text columns
                    // must not be NULL, since GetString does not accept it.
                    ListViewItem item = new ListViewItem(reader.GetInt32(reader.GetOrdinal("id")).ToString());
                    item.Tag = reader.GetInt32(reader.GetOrdinal("id"));
                    item.SubItems.Add(reader.GetString(reader.GetOrdinal("mail")));
                    item.SubItems.Add(reader.GetString(reader.GetOrdinal("betreff")));
                    item.SubItems.Add(reader.GetString(reader.GetOrdinal("inhalt")));
                    empfaengerdata.Items.Add(item);
                }
                reader.Close();
            }
            empfaengerdata.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
        }

        private void empfaengerdata_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The event also fires when the selection is removed, for example by btn_neu; the
            // boxes then keep their text.
            if (empfaengerdata.SelectedItems.Count == 0) return;
            mailTxt.Text = empfaengerdata.SelectedItems[0].SubItems[1].Text;
            betreffTxt.Text = empfaengerdata.SelectedItems[0].SubItems[2].Text;
            inhaltTxt.Text = empfaengerdata.SelectedItems[0].SubItems[3].Text;
        }

        private void btn_neu_Click(object sender, EventArgs e)
        {
            empfaengerdata.SelectedItems.Clear();
            mailTxt.Text = "";
            betreffTxt.Text = "";
            inhaltTxt.Text = "";
            mailTxt.Focus();
        }

        /// <summary>
        /// Speichert den markierten Empfänger, oder legt einen neuen an, wenn keiner markiert ist.
        /// </summary>
        private void btn_speichern_Click(object sender, EventArgs e)
        {
            // Only the address is required, and whitespace alone counts as empty; the address is
            // stored trimmed, while subject and body are stored as typed.
            if (mailTxt.Text.Trim().Equals(""))
            {
                MessageBox.Show("Bitte eine E-Mail-Adresse angeben");
                return;
            }
            string sql = "INSERT INTO empfaenger (mail, betreff, inhalt) VALUES(@mail, @betreff, @inhalt)";
            // The selection decides the statement here and again for @id below: with row 7
            // selected this becomes UPDATE ... WHERE id = 7, and with none it is an INSERT without
            // an id.
            if (empfaengerdata.SelectedItems.Count != 0)
                sql = "UPDATE empfaenger SET mail = @mail, betreff = @betreff, inhalt = @inhalt WHERE id = @id";
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@mail", mailTxt.Text.Trim());
                cmd.Parameters.AddWithValue("@betreff", betreffTxt.Text);
                cmd.Parameters.AddWithValue("@inhalt", inhaltTxt.Text);
                if (empfaengerdata.SelectedItems.Count != 0)
                    cmd.Parameters.AddWithValue("@id", empfaengerdata.SelectedItems[0].Tag);
                cmd.ExecuteNonQuery();
            }
            // load rebuilds the items, so no row stays selected; pressing Speichern again without
            // picking a row inserts the box contents as a new row.
            load();
        }

        private void btn_loeschen_Click(object sender, EventArgs e)
        {
            if (empfaengerdata.SelectedItems.Count == 0)
            {
                MessageBox.Show("Keine Empfänger ausgewählt");
                return;
            }
            if (MessageBox.Show("Soll der Eintrag gelöscht werden?", "rentaRix", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("DELETE FROM empfaenger WHERE id = @id", conn);
                cmd.Parameters.AddWithValue("@id", empfaengerdata.SelectedItems[0].Tag);
                cmd.ExecuteNonQuery();
            }
            // Clears the selection and the boxes before the reload, so the deleted row's values
            // are not left behind for the next Speichern.
            btn_neu_Click(sender, e);
            load();
        }

        private void exit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.empfaengerdata = new ListView();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.mailTxt = new TextBox();
            this.betreffTxt = new TextBox();
            this.inhaltTxt = new TextBox();
            this.btn_neu = new Button();
            this.btn_speichern = new Button();
            this.btn_loeschen = new Button();
            this.exit = new Button();
            this.SuspendLayout();
            // 
            // empfaengerdata
            // 
            this.empfaengerdata.Columns.Add("ID", 40);
            this.empfaengerdata.Columns.Add("EMail", 200);
            this.empfaengerdata.Columns.Add("Betreff", 200);
            this.empfaengerdata.Columns.Add("Inhalt", 200);
            this.empfaengerdata.FullRowSelect = true;
            this.empfaengerdata.HideSelection = false;
            this.empfaengerdata.Location = new Point(12, 12);
            this.empfaengerdata.MultiSelect = false;
            this.empfaengerdata.Name = "empfaengerdata";
            this.empfaengerdata.Size = new Size(616, 200);
            this.empfaengerdata.View = View.Details;
            this.empfaengerdata.SelectedIndexChanged += new EventHandler(this.empfaengerdata_SelectedIndexChanged);
            // 
            // label1, label2, label3
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 225);
            this.label1.Text = "EMail";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 255);
            this.label2.Text = "Betreff";
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 285);
            this.label3.Text = "Inhalt";
            // 
            // mailTxt, betreffTxt, inhaltTxt
            // 
            this.mailTxt.Location = new Point(90, 222);
            this.mailTxt.Name = "mailTxt";
            this.mailTxt.Size = new Size(538, 23);
            this.betreffTxt.Location = new Point(90, 252);
            this.betreffTxt.Name = "betreffTxt";
            this.betreffTxt.Size = new Size(538, 23);
            this.inhaltTxt.Location = new Point(90, 282);
            this.inhaltTxt.Multiline = true;
            this.inhaltTxt.Name = "inhaltTxt";
            this.inhaltTxt.ScrollBars = ScrollBars.Vertical;
            this.inhaltTxt.Size = new Size(538, 100);
            // 
            // btn_neu
            // 
            this.btn_neu.Location = new Point(12, 395);
            this.btn_neu.Name = "btn_neu";
            this.btn_neu.Size = new Size(90, 27);
            this.btn_neu.Text = "Neu";
            this.btn_neu.Click += new EventHandler(this.btn_neu_Click);
            // 
            // btn_speichern
            // 
            this.btn_speichern.Location = new Point(108, 395);
            this.btn_speichern.Name = "btn_speichern";
            this.btn_speichern.Size = new Size(90, 27);
            this.btn_speichern.Text = "Speichern";
            this.btn_speichern.Click += new EventHandler(this.btn_speichern_Click);
            // 
            // btn_loeschen
            // 
            this.btn_loeschen.Location = new Point(204, 395);
            this.btn_loeschen.Name = "btn_loeschen";
            this.btn_loeschen.Size = new Size(90, 27);
            this.btn_loeschen.Text = "Löschen";
            this.btn_loeschen.Click += new EventHandler(this.btn_loeschen_Click);
            // 
            // exit
            // 
            this.exit.Location = new Point(551, 395);
            this.exit.Name = "exit";
            this.exit.Size = new Size(77, 27);
            this.exit.Text = "OK";
            this.exit.Click += new EventHandler(this.exit_Click);
            // 
            // empfang
            // 
            this.ClientSize = new Size(640, 434);
            this.Controls.AddRange(new Control[] { this.empfaengerdata, this.label1, this.label2, this.label3, this.mailTxt, this.betreffTxt, this.inhaltTxt, this.btn_neu, this.btn_speichern, this.btn_loeschen, this.exit });
            this.Name = "empfang";
            this.Text = "Empfängerliste";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
