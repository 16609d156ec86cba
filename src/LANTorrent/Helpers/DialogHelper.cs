/*
 * Builds a single-folder picker from the Windows API Code Pack with the given title and starting
 * folder; the caller shows it and reads the result.
 */
using Microsoft.WindowsAPICodePack.Dialogs;

namespace LANTorrent.Helpers
{
    class DialogHelper
    {
        public static CommonOpenFileDialog GetFolderDialog(string title, string initialDirectory)
        {
            var dlg = new CommonOpenFileDialog();
            dlg.Title = title;
            dlg.IsFolderPicker = true;
            dlg.InitialDirectory = initialDirectory;
            dlg.AddToMostRecentlyUsedList = false;
            dlg.AllowNonFileSystemItems = false;
            // Set to the same folder as InitialDirectory, which the dialog uses when it has no
            // recent folder to open.
            dlg.DefaultDirectory = initialDirectory;
            dlg.EnsureFileExists = true;
            dlg.EnsurePathExists = true;
            dlg.EnsureReadOnly = false;
            dlg.EnsureValidNames = true;
            dlg.Multiselect = false;
            dlg.ShowPlacesList = true;
            return dlg;
        }
    }
}
