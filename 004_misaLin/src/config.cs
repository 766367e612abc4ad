/*
 * Shows the key=value lines of the file at Form1.configPath in a two-column list and writes back
 * one edited value. Selecting a row copies its key into label1 and its value into wertTxt.
 * Übernehmen passes that text and "key=" to Form1.configBearbeiten, then reloads the list from
 * disk.
 */
namespace misaLin
{
    /// <summary>
    /// Konfiguration: zeigt die Einträge der config.ini und schreibt einen geänderten Wert über
    /// Form1.configBearbeiten zurück. Die Werte werden beim nächsten Start gelesen.
    /// </summary>
    public class config : Form
    {
        private ListView configdata;
        private Label label1;
        private TextBox wertTxt;
        private Button btn_speichern;
        private Button exit;

        public config()
        {
            InitializeComponent();
            load();
        }

        /// <summary>
        /// Lädt die Zeilen "schlüssel=wert" der config.ini
        /// </summary>
        private void load()
        {
            configdata.Items.Clear();
            if (!File.Exists(Form1.configPath)) return;
            foreach (string line in File.ReadAllLines(Form1.configPath))
            {
                // pos < 1 skips lines without '=' and lines starting with it, so every row has a
                // non-empty key. Only the first '=' splits: "a=b=c" gives key "a", value "b=c".
                int pos = line.IndexOf('=');
                if (pos < 1) continue;
                ListViewItem item = new ListViewItem(line.Substring(0, pos));
                item.SubItems.Add(line.Substring(pos + 1));
                configdata.Items.Add(item);
            }
        }

        private void configdata_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switching rows can also raise this with nothing selected; the fields then keep the
            // previous row's text.
            if (configdata.SelectedItems.Count == 0) return;
            label1.Text = configdata.SelectedItems[0].Text;
            wertTxt.Text = configdata.SelectedItems[0].SubItems[1].Text;
        }

        private void btn_speichern_Click(object sender, EventArgs e)
        {
            if (configdata.SelectedItems.Count == 0)
            {
                MessageBox.Show("Keine Einstellung ausgewählt");
                return;
            }
            // "schlüssel=" trifft nur die eigene Zeile (b2x nicht b2xpath, passw nicht password).
            Form1.configBearbeiten(wertTxt.Text, configdata.SelectedItems[0].Text + "=");
            // The list then shows the file as configBearbeiten left it.
            load();
            MessageBox.Show("Die Änderung wird nach einem Neustart des dordevex-eMail-Client wirksam.", "Konfiguration");
        }

        private void exit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.configdata = new ListView();
            this.label1 = new Label();
            this.wertTxt = new TextBox();
            this.btn_speichern = new Button();
            this.exit = new Button();
            this.SuspendLayout();
            // 
            // configdata
            // 
            this.configdata.Columns.Add("Einstellung", 150);
            this.configdata.Columns.Add("Wert", 300);
            this.configdata.FullRowSelect = true;
            this.configdata.HideSelection = false;
            this.configdata.Location = new Point(12, 12);
            this.configdata.MultiSelect = false;
            this.configdata.Name = "configdata";
            this.configdata.Size = new Size(476, 330);
            this.configdata.View = View.Details;
            this.configdata.SelectedIndexChanged += new EventHandler(this.configdata_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Location = new Point(12, 355);
            this.label1.Name = "label1";
            this.label1.Size = new Size(110, 23);
            this.label1.Text = "Wert";
            // 
            // wertTxt
            // 
            this.wertTxt.Location = new Point(125, 352);
            this.wertTxt.Name = "wertTxt";
            this.wertTxt.Size = new Size(363, 23);
            // 
            // btn_speichern
            // 
            this.btn_speichern.Location = new Point(12, 388);
            this.btn_speichern.Name = "btn_speichern";
            this.btn_speichern.Size = new Size(100, 27);
            this.btn_speichern.Text = "Übernehmen";
            this.btn_speichern.Click += new EventHandler(this.btn_speichern_Click);
            // 
            // exit
            // 
            this.exit.Location = new Point(411, 388);
            this.exit.Name = "exit";
            this.exit.Size = new Size(77, 27);
            this.exit.Text = "OK";
            this.exit.Click += new EventHandler(this.exit_Click);
            // 
            // config
            // 
            this.AcceptButton = this.btn_speichern;
            this.ClientSize = new Size(500, 427);
            this.Controls.AddRange(new Control[] { this.configdata, this.label1, this.wertTxt, this.btn_speichern, this.exit });
            this.Name = "config";
            this.Text = "Konfiguration";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
