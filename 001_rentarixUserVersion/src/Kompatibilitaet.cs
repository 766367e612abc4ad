// Members of .NET 6+ Windows Forms that Form1 uses and net48 lacks (string.Split(string) comes from the Polyfill package).
global using HtmlDocument = HtmlAgilityPack.HtmlDocument;
using System.Windows.Forms;

namespace rentarix_User_Version
{
    static class Kompatibilitaet
    {
        extension(FolderBrowserDialog dialog)
        {
            // net48's dialog has no start folder of its own and always shows the description inside it: nothing to set.
            public string InitialDirectory { get => ""; set { } }
            public bool UseDescriptionForTitle { get => false; set { } }
        }
    }
}
