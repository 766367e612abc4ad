/*
 * Part of the main form: opens two SQLite databases in turn, opens the configuration window from a
 * menu, and releases designer components on disposal.
 */
using System;
using System.Data.SQLite;
using System.Windows.Forms;
using misaLin;

namespace misaLin
{

    public partial class Form1 : Form
    {
        //==================================================================================================
        private static void checkini()
        {
            // A relative path, so it resolves against the current working directory.
            using (var con = new SQLiteConnection("Data Source=rentarix.sqlite"))
            {
                {
                    con.Open();
                    try
                    {
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // The second path comes from the sqlite_pfad field, which must already be set.
            using (var con = new SQLiteConnection("Data Source=" + sqlite_pfad))
            {
                {
                    con.Open();
                    try
                    {
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void configToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Show is non-modal, so each click opens another window.
            config f = new config();
            f.Show();
        }

        protected override void Dispose(bool disposing)
        {
            // components may be null when the designer created none.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
