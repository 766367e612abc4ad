/*
 * Entry point that chooses an action from the number and file endings of the command-line
 * arguments. It hands the paths to fuktionen.convert or fuktionen.showzugferd, or appends a line
 * to error.log in the working directory when nothing usable is given. Visual styles and the de-DE
 * culture are set before either routine runs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Text;
using Encoding = System.Text.Encoding;
using org.apache.pdfbox.pdmodel;
using org.apache.pdfbox.cos;
using org.apache.pdfbox.pdmodel.interactive.form;
using System.Security.Principal;
using org.apache.pdfbox.pdmodel.documentinterchange.logicalstructure;
using Image = System.Drawing.Image;
using org.apache.pdfbox.pdmodel.graphics.optionalcontent;
using org.apache.pdfbox.pdmodel.interactive.annotation;
using org.apache.pdfbox.pdmodel.common;
using org.apache.pdfbox.util;
using Bitmap = System.Drawing.Bitmap;

namespace PDFA3
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The converters read the records' amounts with a comma as decimal separator (e.g.
            // asc2zugferd211's Replace('.', ',')), whatever culture the program is started in.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");

            // With one argument, a path ending in .pdf or .xml in any letter case goes to
            // showzugferd, because the path is lowered before the test. Anything else, such as
            // rechnung.txt, becomes convert's second parameter, and the other two are left empty.
            if(args.Length == 1)
            {
                if (args[0].ToLower().EndsWith(".pdf") || args[0].ToLower().EndsWith(".xml"))
                {
                    fuktionen.showzugferd(args[0]);
                }
                else
                {
                    fuktionen.convert("", args[0], "");
                }

            }   
            else if(args.Length == 0)
            {
                // The log is opened in append mode (true), so earlier entries are kept and each
                // run adds one time-stamped line.
                System.IO.StreamWriter fe = new System.IO.StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                fe.WriteLine(DateTime.Now.ToString() + ": Fehler beim Öffnen der ASCII-Datei. Datei fehlt.");
                fe.Close();
            }
            else if(args.Length == 2)
            {
                
                // The checks run in this order and the first match wins. For "a.xml b.pdf", the
                // .pdf test on the second argument fires before the .xml test on the first, so
                // convert runs instead of showzugferd.
                if (args[1].ToLower().EndsWith(".pdf"))
                {
                    fuktionen.convert(args[1], args[0], "");
                }
                else if (args[0].ToLower().EndsWith(".xml"))
                {
                    fuktionen.showzugferd(args[0]);
                }
                else if (args[1].ToLower().EndsWith(".xml"))
                {
                    fuktionen.convert(args[1], args[0], "");
                }
                else if(args[1].Contains("\\"))
                {
                    // A second argument that contains a backslash but has neither ending is passed
                    // as convert's third parameter instead of its first.
                    fuktionen.convert("", args[0], args[1]);
                }
                else
                {
                    System.IO.StreamWriter fe = new System.IO.StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                    fe.WriteLine(DateTime.Now.ToString() + ": Falscher Startparameter " + args[0] + " " + args[1]);
                    fe.Close();
                }
            }
            else
            {
                // With three or more arguments, the first three map to convert(second, first,
                // third), and any further ones are ignored.
                fuktionen.convert(args[1], args[0], args[2]);
            }
            
        }
       
    }
}
