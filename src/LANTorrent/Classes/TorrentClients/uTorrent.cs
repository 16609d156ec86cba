/*
 * uTorrent client definition. Backup copies the configured settings path into a per-second
 * timestamped folder under the backup location, skipping the file named like the configured exe.
 * Restore is inherited from TorrentApp, which copies the backup back onto the settings path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalbeFen.Common;
using LANTorrent.Properties;

namespace LANTorrent.Classes.TorrentClients
{
    public class uTorrent : TorrentApp, ITorrentApp
    {
        public uTorrent()
        {
            AppName = "uTorrent";
            ExeName = "uTorrent.exe";
            AppFolderName = "uTorrent";
            RoamingDataFolderName = "uTorrent";
            BackupLocation = @"Backup\uTorrent";
            CloseOnBackup = false;
        }
        public void Backup()
        {
            var folderFrom = Settings.Default.TorrentApplicationSettingsPath;
            var destFolderName = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            var folderTo = Path.Combine(Settings.Default.BackupLocation, destFolderName);
            if (!Directory.Exists(folderTo))
            {
                Directory.CreateDirectory(folderTo);
            }
            var exeName = Path.GetFileName(Settings.Default.TorrentApplicationExePath);
            var exceptionFiles = new List<string>() { exeName };
            // Passes false as the third argument, like BitTorrent and Deluge.
            FileUtil.DirectoryCopy(folderFrom, folderTo, false, exceptionFiles, false);
        }
    }
}
