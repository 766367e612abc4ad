using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Answers the modal message boxes a job shows, as a user would, and records what they said.
    /// </summary>
    public static class Dialogs
    {
        /// <summary>What the next file or folder dialog picks; null cancels it.</summary>
        public static string[] Pick;

        /// <summary>Runs action; each message box shown meanwhile is answered with the next of answers
        /// (the last one repeats). Returns "caption|text" of each box.</summary>
        public static List<string> Answer(Action action, params DialogResult[] answers)
        {
            var seen = new List<string>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!f.Modal || !f.Visible) continue;
                    if (f.GetType().Name == "DialogForm")
                    {
                        // A file or folder dialog: picks Pick (none: Cancel).
                        var owner = f.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                        seen.Add("dialog|" + owner.GetType().Name);
                        if (Pick != null) (owner is FolderBrowserDialog ? typeof(FolderBrowserDialog) : typeof(FileDialog)).GetField(owner is FolderBrowserDialog ? "selectedPath" : "fileNames", BindingFlags.NonPublic | BindingFlags.Instance)
                            .SetValue(owner, owner is FolderBrowserDialog ? (object)Pick[0] : Pick);
                        if (owner is FileDialog) typeof(FileDialog).GetField("disable_form_closed_event", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, true);
                        f.DialogResult = Pick != null ? DialogResult.OK : DialogResult.Cancel;
                        continue;
                    }
                    if (!f.GetType().FullName.Contains("MessageBox")) continue;
                    var text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f);
                    seen.Add(f.Text + "|" + text);
                    f.DialogResult = answers.Length == 0 ? DialogResult.OK : answers[Math.Min(seen.Count - 1, answers.Length - 1)];
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return seen;
        }
    }

    /// <summary>Private members of the forms, reached as the designer's handlers reach them.</summary>
    public static class Priv
    {
        const BindingFlags All = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, All).GetValue(o);

        public static object Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, All).Invoke(o, args);
    }

    /// <summary>A fresh working folder for one test; the programs read config.ini from the current folder.</summary>
    public sealed class WorkDir : IDisposable
    {
        readonly string old = Environment.CurrentDirectory;
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rentarix-" + Guid.NewGuid().ToString("N").Substring(0, 8));

        public WorkDir()
        {
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
        }

        public string File(string name) => System.IO.Path.Combine(Path, name);

        public void Dispose() => Environment.CurrentDirectory = old;
    }

    /// <summary>What the parts' installations share.</summary>
    public static class Suite
    {
        /// <summary>lanrera.exe (002) with the libraries it loads, copied into dir as an installation holds it.</summary>
        public static void Lanrera(string dir)
        {
            foreach (string f in Directory.GetFiles(AppContext.BaseDirectory))
                if (f.EndsWith(".dll") || f.EndsWith(".so") || f.EndsWith(".dll.config") || System.IO.Path.GetFileName(f).StartsWith("lanrera.exe"))
                    System.IO.File.Copy(f, System.IO.Path.Combine(dir, System.IO.Path.GetFileName(f)), true);
        }

        /// <summary>Runs sql on the SQLite file db with the values as @0, @1, ...; returns the first value.</summary>
        public static object Sql(string db, string sql, params object[] werte)
        {
            using var con = new SQLiteConnection("Data Source=" + db);
            con.Open();
            var cmd = new SQLiteCommand(sql, con);
            for (int i = 0; i < werte.Length; i++) cmd.Parameters.AddWithValue("@" + i, werte[i]);
            return cmd.ExecuteScalar();
        }

        // emls/<betreff>.eml as 004 saves them: read-only, an HTML body and a base64 part anhang.html that lists
        // the attachments stored in messages/anhang.
        public static void Mail(string srv, string betreff, int gelesen, params string[] anhaenge)
        {
            Directory.CreateDirectory(Path.Combine(srv, "emls"));
            Directory.CreateDirectory(Path.Combine(srv, "messages", "anhang"));
            using (var con = new SQLiteConnection("Data Source=" + Path.Combine(srv, "rentarix.sqlite")))
            {
                con.Open();
                new SQLiteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "rentarix.sql")), con).ExecuteNonQuery();
                var cmd = new SQLiteCommand("INSERT INTO eml (betreff, von, an, datum, maildate, gelesen) VALUES (@betreff, 'lieferant@example.org', 'kunde@example.org', '01.02.2025 10:00:00', 'Sat, 01 Feb 2025 09:59:00 +0100', @gelesen)", con);
                cmd.Parameters.AddWithValue("@betreff", betreff);
                cmd.Parameters.AddWithValue("@gelesen", gelesen);
                cmd.ExecuteNonQuery();
            }
            string liste = string.Concat(anhaenge.Select(a => a + " - <a href=\"" + srv + "\\messages\\anhang\\" + a + "\">" + srv + "\\messages\\anhang\\" + a + "</a><br>"));
            string eml = Path.Combine(srv, "emls", betreff + ".eml");
            File.WriteAllText(eml, string.Join("\r\n",
                "Return-Path: lieferant@example.org", "Content-Type: multipart/mixed; boundary=\"__=_Part_Boundary_12345\"",
                "MIME-Version: 1.0", "From: lieferant@example.org", "Subject: " + betreff, "To: kunde@example.org", "CC: ",
                "Date: Sat, 01 Feb 2025 09:59:00 +01:00", "", "This is a multi-part message in MIME format.", "",
                "--__=_Part_Boundary_12345", "Content-Type: text/html; charset=\"utf-8\"", "Content-Transfer-Encoding: quoted-printable", "",
                "<html><body>Guten Tag, " + betreff + "</body></html>", "", "",
                "--__=_Part_Boundary_12345", "Content-Transfer-Encoding: base64",
                "Content-Type: application/octet-stream; name=\"anhang.html\"", "Content-Disposition: inline; filename=\"anhang.html\"", "",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(liste)), "", "--__=_Part_Boundary_12345--", ""), Encoding.UTF8);
            File.SetAttributes(eml, FileAttributes.ReadOnly);
        }
    }
}
