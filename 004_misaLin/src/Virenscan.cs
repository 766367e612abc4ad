/*
 * Scans one file with the Defender command-line scanner and reports the outcome as a boolean plus
 * a line appended to email.fehler. scanFile applies the Form1.venabled switch and an existence
 * check before windows runs the scanner and waits for it to finish.
 */
using System;
using System.Windows;
using System.IO;
using System.Diagnostics;

namespace misaLin
{
    class Virenscan
    {
        public static bool scanFile(string file)
        {
            // With scanning switched off every file counts as clean, while a file that does not
            // exist fails.
            if (!Form1.venabled) { return true; }
            FileInfo fileInfo = new FileInfo(file);
            if (!fileInfo.Exists) { return false; }
            bool erfolg = false;
            erfolg = windows(fileInfo);
            return erfolg;
        }

        public static bool windows(FileInfo fileInfo)
        {
            try {


                Process process = new Process();

                // Uses the last folder GetDirectories returns; if there is none, indexing throws
                // and the catch returns false.
                string[] defenderPaths = Directory.GetDirectories(@"C:/ProgramData/Microsoft/Windows Defender/Platform");
                string defenderCmdPath = Path.Combine(defenderPaths[defenderPaths.Length - 1], @"mpcmdrun.exe");
                ProcessStartInfo startinfo = new ProcessStartInfo(defenderCmdPath)
                {
                    ArgumentList = { "-Scan", "-ScanType", "3", "-File", fileInfo.FullName, "-DisableRemediation" },
                    CreateNoWindow = true,
                    ErrorDialog = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false
                };
                process.StartInfo = startinfo;
                process.Start();
                process.WaitForExit();
                // Only exit code 0 counts as clean; any other code is reported as a problem with
                // the file.
                if (process.ExitCode == 0)
                {
                    email.fehler += "Die Datei " + fileInfo.Name + " wurde durch Windows Defender getestet <font color= #00FF00>-ok </font> \r\n";
                    return true;
                }
                email.fehler += "In der Datei " + fileInfo.Name + " wurde durch Windows Defender ein Problem festgestellt\r\n";
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler bei der Virenüberprüfung auf einem Windows Gerät: "+ex.ToString());
                return false;
            }
        }
    }
}
