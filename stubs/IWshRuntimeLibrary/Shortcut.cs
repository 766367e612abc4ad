// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which has no package and no
// COM off Windows. Only the members 003_alviRen calls: a shortcut is written as a plain text file
// naming its target, working folder and description.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShell
    {
        object CreateShortcut(string pathLink);
    }

    public class WshShell : IWshShell
    {
        public object CreateShortcut(string pathLink) { return new IWshShortcut { FullName = pathLink }; }
    }

    public class IWshShortcut
    {
        public string FullName { get; set; }
        public string TargetPath { get; set; }
        public string WorkingDirectory { get; set; }
        public string Description { get; set; }

        public void Save()
        {
            File.WriteAllLines(FullName, new[] { "Target=" + TargetPath, "WorkingDirectory=" + WorkingDirectory, "Description=" + Description });
        }
    }
}
