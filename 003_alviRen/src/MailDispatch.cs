using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using File = System.IO.File;

namespace alviRen
{
    /// <summary>
    /// Static holder for the outgoing folder and the paths passed at start; readConfig must run
    /// before anything that uses outgoing, which stays null until then.
    /// </summary>
    class MailDispatch
    {
        private static string outgoing;

        private static bool outgoingPathExists = true;

        private static string[] dateipfad;

        //Read config and extract outgoing-Directory
        public static void readConfig(Versand form) {

            //Check if the configuration file is present
            if (!File.Exists(@"config.ini"))
            {
                MessageBox.Show("Die Konfigurationsdatei fehlt. Wenden Sie sich an Ihren Administrator", "Installationsverzeichnis unvollständig", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(0);
            }

            //Read and filter configs
            using (StreamReader sr = new StreamReader(@"config.ini"))
            {
                string line = sr.ReadLine();
                // Only the first line of config.ini is read; an empty file makes line null and
                // throws here.
                outgoing = line.Replace("outgoing=", "");

                //Check if nothing's saved as outgoing or if the saved path is not existing
                if (outgoing.Trim().Length == 0 || !Directory.Exists(outgoing))
                {
                    MessageBox.Show("Es ist kein 'Outgoing' -Verzeichnis gespeichert. \nBitte lege den Pfad zu dem 'Outgoing' -Verzeichnis des rentarix-Clients fest.", "Geben Sie das Outgoing Verzeichnis an", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    outgoing = form.askForNewOutgoing();
                    // An empty string means the folder choice was cancelled; Cancel leaves
                    // outgoing empty and clears outgoingPathExists so callers can stop.
                    while (outgoing == "")
                    {
                        DialogResult loop = MessageBox.Show("Ohne Verzeichnis kann diese Anwendung nicht verwendet werden. \nBitte geben Sie das erforderte Verzeichnis an!", "Ein Verzeichnis ist zwinged erforderlich", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                        if (loop == DialogResult.Cancel)
                        {
                            outgoingPathExists = false;
                            break;
                        }
                        else {
                            outgoing = form.askForNewOutgoing();
                        }
                    }
                }
            }
            // Runs even after Cancel, so an empty value can be written back into the file.
            writeConfig(outgoing, "outgoing");
        }


        /// <summary>
        /// Rewrites config.ini, replacing the value of every line that contains pLine; the file
        /// must hold at most two lines or the array index overflows.
        /// </summary>
        private static void writeConfig(string wert, string pLine) {
            //get the type of config (outgoing, etc)
            //set the corresponding value in memory
            //write the whole file to a new version
            int i = 0;
            string[] lines = new string[2];
            string f = "";
            using (StreamReader sr = new StreamReader(@"config.ini"))
            {
                while ((f = sr.ReadLine()) != null)
                {
                    // Lowercasing every line means a mixed-case outgoing path is stored in lower
                    // case.
                    lines[i] = f.ToLower();
                    i++;
                }
                sr.Dispose();
            }

            i = 0;
            foreach (var s in lines)
            {
                if (s != null && s.Contains(pLine)) {
                    string[] childLine = s.Split('=');
                    childLine[1] = wert;
                    // A line with no '=' has no childLine[1] and throws before this point.
                    lines[i] = childLine[0] + "=" + childLine[1].ToLower();
                    i++;

                }
            }
            // Write failures are swallowed, so the in-memory value and the file can differ.
            try
            {
                using (StreamWriter input = new StreamWriter(@"config.ini", false))
                {
                    foreach (string s in lines)
                    {
                        input.WriteLine(s);
                    }
                }
            }
            catch{ }
        }


        //Add a context menu item
        public static void addLinkToContext() {

            string contextLink = Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
            // An existing shortcut is deleted first so it always points at the current executable.
            string shortcutLink = Path.Combine(contextLink, "rentarix Versand.lnk");

            //check if a link already exists and remove it
            if (File.Exists(shortcutLink))
            {
                File.Delete(shortcutLink);
            }

            //get path to existing environment
            string targetPath = Process.GetCurrentProcess().MainModule.FileName;

            //make a new shortcut called wshLink *IWshCOM3*
            IWshShell wshShell = new WshShell();
            IWshShortcut wshLink = (IWshShortcut)wshShell.CreateShortcut(shortcutLink);

            //defining the settings for the new shortcut
            wshLink.TargetPath = targetPath;
            wshLink.WorkingDirectory = System.IO.Path.GetDirectoryName(@targetPath);
            wshLink.Description = "rentarix Versand -Verknüpfung";
            wshLink.Save(); 
        }

        /// <summary>
        /// Returns an array the same length as the input with matching indexes; skipped entries
        /// stay null. Returns null when any file is missing or any copy fails.
        /// </summary>
        public static string[] anhaengeVerwalten(string[] alteAnhaenge)
        {
            string[] anhaengeZuVersenden = new string[alteAnhaenge.Length];
            int i = 0;
            foreach (string path in alteAnhaenge)
            {
                // Entries that are empty or the "Datei[en] ausgewählt" summary text are
                // placeholders, not paths.
                if (path != null && path != "" && !path.Contains(" Datei[en] ausgewählt")) {
                    string target = System.IO.Path.Combine(getOutgoing(), @"Anhang");

                    //if the var 'path' is a directory then create a zip in the outgoing directory
                    if (Directory.Exists(path))
                    {
                        String name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
                        string finalpath = Path.Combine(target, name + ".zip");
                        // A zip from an earlier send is replaced, as File.Copy below replaces a
                        // file; includeBaseDirectory keeps the folder name inside the archive.
                        File.Delete(finalpath);
                        ZipFile.CreateFromDirectory(path, finalpath, CompressionLevel.Fastest, true);

                        //controle the size of the zip
                        FileInfo fi = new FileInfo(finalpath);
                        long length = fi.Length;
                        // Integer division rounds down, so 13 MB less one byte gives mb 12 and
                        // passes; the check acts as mb >= 13.
                        long kb = length / 1024;
                        long mb = kb / 1024;

                        //if the size is to big show an error message for the user
                        if (mb >= 12.5)
                        {
                            // The oversized zip stays in the Anhang folder.
                            MessageBox.Show("Die Datei " + finalpath + " ist zu groß.");
                        }

                        //if the size is okay save the path
                        else {
                            anhaengeZuVersenden[i] = finalpath;
                        }
                    }

                    //make a copy of the file in the outgoing directory if it's a file
                    else if (File.Exists(path))
                    {
                        string name = Path.GetFileName(path);
                        target = Path.Combine(target, name);
                        try
                        {
                            File.Copy(path, target, true);
                        }
                        catch {
                            MessageBox.Show("Bei dem Versand ist ein Fehler aufgetreten. Überprüfen Sie den Pfad zu und die Unterordner in ihrem Outgoing -Verzeichnis.", "Fehlercode 546", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return null;
                        }
                        anhaengeZuVersenden[i] = target;
                    }

                    //show an error message to the user
                    else {
                        MessageBox.Show("Bei der Datei '" +path +"' ist etwas schiefgelaufen.\nÜberprüfen Sie die Datei und versuchen Sie es erneut.", "Fehlercode 545");
                        return null;
                    }
                }
                i++;
            }
            return anhaengeZuVersenden;
        }

        public static DialogResult erstelleOutgoingDatei(string empfaenger, string betreff, string html, string [] anhaengePfad, string zipPasswort)
        {
            // Name has one-second resolution, so two requests in the same second overwrite each
            // other.
            string now = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string finalPath = Path.Combine(outgoing, now + ".asc");

            using (StreamWriter sw = new StreamWriter(finalPath, false))
            {
                // Each line is a three-character tag plus value: 00E recipient, one 00D per
                // attachment, then subject, text and zip password.
                sw.WriteLine("00E" + empfaenger);
                // Null entries become a bare 00D line.
                foreach (string a in anhaengePfad) {
                    sw.WriteLine("00D" + a);
                }
                sw.WriteLine("00H" + betreff);
                sw.WriteLine("00L" + html);
                sw.WriteLine("00Z" + zipPasswort);
                sw.Close();
                sw.Dispose();
            }

            DialogResult result = MessageBox.Show("Nachricht erfolgreich übermittelt\n\nSoll das Programm beendet werden?", "Nachricht versendet", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            return result;
        }

        public static bool getOutgoingPathExists() { return outgoingPathExists; }

        public static void setOutgoingPath(string path)
        {
            outgoing = path;
            outgoingPathExists = !string.IsNullOrEmpty(path) && Directory.Exists(path);
        }

        //Save the chosen outgoing-Directory in config.ini for the next start
        public static void writePathTxt(string path) { writeConfig(path, "outgoing"); }

        public static void setDateipfad(string[] pArgs)
        {
            try
            {
                dateipfad = pArgs;
            }
            catch
            {
                dateipfad[0] = "";
            }
        }

        public static string[] getDateipfad() { return dateipfad; }

        public static List<string> getEmpfaenger() {
            // The database path comes from replacing "outgoing" in the folder path, e.g.
            // C:\m\outgoing becomes C:\m\zb.sqlite; every occurrence is replaced.
            string useForPath = outgoing.Replace("outgoing", "zb.sqlite");
            return RecipientRepository.getEmpfaenger(useForPath);
        }

        public static string[] getEmpfaengerData(string empfaenger) {
            string useForPath = outgoing.Replace("outgoing", "zb.sqlite");
            return RecipientRepository.getEmpfaengerData(useForPath, empfaenger);
        }

        public static string getOutgoing() { return outgoing; }
    }
}
