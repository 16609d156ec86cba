/*
 * qBittorrent client definition whose backups hold two trees. Backup takes one timestamp, then
 * copies the configured settings path into <stamp>\Roaming\qBittorrent and the local app-data
 * qBittorrent folder into <stamp>\Local\qBittorrent. Restore deletes both live folders and copies
 * the whole backup folder into the parent of the roaming app-data folder, so the Roaming and Local
 * subfolders land on their live counterparts.
 */
using GalbeFen.Common;
using LANTorrent.Properties;
using System;
using System.Collections.Generic;
using System.IO;

namespace LANTorrent.Classes.TorrentClients
{
    public class qBittorrent : TorrentApp, ITorrentApp
    {
        public qBittorrent()
        {
            AppName = "qBittorrent";
            ExeName = "qbittorrent.exe";
            AppFolderName = "qBittorrent";
            RoamingDataFolderName = "qBittorrent";
            BackupLocation = @"Backup\qBittorrent";
            CloseOnBackup = false;
        }
        public void Backup()
        {
            // Computed once so that both halves of the backup go under the same timestamped
            // folder.
            var destFolderName = DateTime.Now.ToString("yyyyMMdd_HHmmss");

            BackupRoaming(destFolderName);
            BackupLocal(destFolderName);
        }
        /// <summary>
        /// The source is the configured settings path, while Restore writes to
        /// ApplicationData\qBittorrent. The two match only when the setting points there.
        /// </summary>
        private void BackupRoaming(string destFolderName)
        {
            var folderFrom = Settings.Default.TorrentApplicationSettingsPath;
            var folderTo = Path.Combine(Settings.Default.BackupLocation, destFolderName, @"Roaming", AppFolderName);
            if (!Directory.Exists(folderTo))
            {
                Directory.CreateDirectory(folderTo);
            }
            var exeName = Path.GetFileName(Settings.Default.TorrentApplicationExePath);
            var exceptionFiles = new List<string>() { exeName };
            FileUtil.DirectoryCopy(folderFrom, folderTo, false, exceptionFiles, false);
        }
        private void BackupLocal(string destFolderName)
        {
            // Built from AppFolderName under the local app-data folder, independent of any
            // setting.
            var folderFrom = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            folderFrom = Path.Combine(folderFrom, AppFolderName);
            var folderTo = Path.Combine(Settings.Default.BackupLocation, destFolderName, @"Local", AppFolderName);
            if (!Directory.Exists(folderTo))
            {
                Directory.CreateDirectory(folderTo);
            }
            var exeName = Path.GetFileName(Settings.Default.TorrentApplicationExePath);
            var exceptionFiles = new List<string>() { exeName };
            FileUtil.DirectoryCopy(folderFrom, folderTo, true, exceptionFiles, false);
        }

        public override void Restore(BackupFolder restoreFolder)
        {
            var folderFrom = restoreFolder.FolderPath;
            // Restore deletes these two fixed profile folders rather than the configured settings
            // path.
            var folderTo = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var folderToLocal = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            folderTo = Path.Combine(folderTo, AppFolderName);
            folderToLocal = Path.Combine(folderToLocal, AppFolderName);
            // Each delete has its own try, so a roaming folder that does not exist still lets the
            // local folder be cleared.
            try {
                Directory.Delete(folderTo, true);
            }
            catch { }
            try {
                Directory.Delete(folderToLocal, true);
            }
            catch { }

            // On a standard Windows profile, ApplicationData is ...\AppData\Roaming and its parent
            // is ...\AppData. Copying a backup that holds Roaming\qBittorrent and
            // Local\qBittorrent there gives AppData\Roaming\qBittorrent and
            // AppData\Local\qBittorrent.
            var destFolderName = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Directory.GetParent returns a DirectoryInfo, and ToString on it gives its path.
            destFolderName = Directory.GetParent(destFolderName).ToString();
            FileUtil.DirectoryCopy(folderFrom, destFolderName, true, true);
            
        }
    }
}
