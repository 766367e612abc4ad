/*
 * Starts the program: calls LiberationFontResolver.Install, applies the visual-style and
 * text-rendering defaults before any window exists, then runs Form1 until it closes.
 */
using System;
using System.Windows.Forms;

namespace rentarix_User_Version
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            WindowsFonts.LiberationFontResolver.Install();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
