/*
 * Startup for the dispatch window. The command-line arguments go to MailDispatch first. If no
 * outgoing directory is known, the user picks one and it is saved before the Versand form runs.
 */
namespace alviRen {
    internal static class Program {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            MailDispatch.setDateipfad(args);
            ApplicationConfiguration.Initialize();
            Versand versand = new();
            bool outgoingVorhanden = MailDispatch.getOutgoingPathExists();
            if (outgoingVorhanden) {
                Application.Run(new Versand());
            } else {
                string answer = versand.askForNewOutgoing();
                MailDispatch.setOutgoingPath(answer);
                // Checked again after setting the path, so a folder choice that fails the check
                // ends the program instead of opening the form.
                if (!MailDispatch.getOutgoingPathExists()) { 
                    Application.Exit();
                } else {
                    MailDispatch.writePathTxt(answer);
                    Application.Run(new Versand());
                }
            }
        }
    }
}
