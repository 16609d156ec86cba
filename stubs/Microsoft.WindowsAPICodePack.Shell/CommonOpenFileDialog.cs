// Stand-in for the Windows API Code Pack's CommonOpenFileDialog, which NuGet does not serve here:
// a folder picker with the members that LANTorrent's DialogHelper and settings screen use, shown
// through the framework's own folder browser. Options that browser has no use for are only kept.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public string DefaultDirectory { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowPlacesList { get; set; }

        /// <summary>The folder picked.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog() {
            using (var browser = new FolderBrowserDialog()) {
                browser.Description = Title;
                browser.SelectedPath = string.IsNullOrEmpty(InitialDirectory) ? DefaultDirectory : InitialDirectory;
                browser.ShowNewFolderButton = !EnsurePathExists;
                if (browser.ShowDialog() != DialogResult.OK) {
                    return CommonFileDialogResult.Cancel;
                }
                FileName = browser.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
