// Stand-in for the Windows API Code Pack (Microsoft.WindowsAPICodePack), which no package serves here.
// Only what 004_misaLin calls: CommonOpenFileDialog as a folder picker, done with WinForms'
// FolderBrowserDialog. The Shell and Taskbar namespaces are only named in its usings.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None, Ok, Cancel }

    public class CommonOpenFileDialog : IDisposable
    {
        readonly FolderBrowserDialog dialog = new FolderBrowserDialog();
        string fileName;

        public bool IsFolderPicker { get; set; }
        public bool Multiselect { get; set; }

        /// <summary>The chosen folder; null when the dialog was cancelled.</summary>
        public string FileName => fileName;

        public CommonFileDialogResult ShowDialog()
        {
            fileName = null;
            if (dialog.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
            fileName = dialog.SelectedPath;
            return CommonFileDialogResult.Ok;
        }

        public void Dispose() => dialog.Dispose();
    }
}

// The callers name these two namespaces in usings only; a namespace needs a type to exist.
namespace Microsoft.WindowsAPICodePack.Shell { internal static class Shell { } }

namespace Microsoft.WindowsAPICodePack.Taskbar { internal static class Taskbar { } }
