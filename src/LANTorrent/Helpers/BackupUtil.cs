/*
 * Runs a backup for the configured client, and lists and prunes the backup folders under the
 * configured backup location. GetBackupFolders wraps each child directory in a BackupFolder,
 * orders the list by DateCreated and numbers RowId downward from the count. TrimFolders uses the
 * ascending list to delete the oldest folders until no more than BackupsToStore remain.
 */
using LANTorrent.Classes;
using LANTorrent.Classes.TorrentClients;
using LANTorrent.Properties;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LANTorrent.Helpers
{
    public static class BackupUtil
    {
        public static void Backup()
        {
            // Receives null when the stored index has no matching client type, and the call below
            // then throws.
            ITorrentApp tApp = TorrentApp.GetTorrentApp(Settings.Default.TorrentApplication);
            tApp.Backup();
        }

        public static List<BackupFolder> GetBackupFolders()
        {
            return GetBackupFolders(false);
        }
        
        public static List<BackupFolder> GetBackupFolders(bool sortDesc)
        {
            var bfList = new List<BackupFolder>();
            var bfListSorted = new List<BackupFolder>();
            string folderPath = Settings.Default.BackupLocation;
            // An empty or missing backup location yields an empty list rather than an error.
            if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
            {
                var folders = new DirectoryInfo(folderPath);
                var childFolders = folders.GetDirectories();
                foreach (var childFolder in childFolders)
                {
                    bfList.Add(new BackupFolder(childFolder));
                }
                if (sortDesc)
                {
                    bfListSorted = bfList.OrderByDescending(o => o.DateCreated).ToList();
                }
                else
                {
                    bfListSorted = bfList.OrderBy(o => o.DateCreated).ToList();
                }
                {
                    // Numbers follow the chosen order, with the first row getting Count. For three
                    // folders in descending order, the newest gets 3 and the oldest 1; in
                    // ascending order, the oldest gets 3.
                    int i = bfListSorted.Count;
                    foreach (var bf in bfListSorted)
                    {
                        bf.RowId = i;
                        i--;
                    }
                }
            }
            return bfListSorted;
        }

        public static void TrimFolders()
        {
            // Delete the extra backup folders
            var backupFolders = GetBackupFolders();
            var maxBackupFolders = Settings.Default.BackupsToStore;
            
            // With BackupsToStore at 0, every backup folder is deleted. With 5 and 7 folders
            // present, the two oldest go.
            while (backupFolders.Count > maxBackupFolders)
            {
                // delete the earliest created folder 
                // if more than backup max
                var folderPath = backupFolders[0].FolderPath;
                // An exception from the delete stops the loop, leaving later folders in place.
                Directory.Delete(folderPath, true);
                backupFolders.RemoveAt(0);
            }
        }
    }
}
