/*
 * Vuze client definition. Its exe and roaming data folder carry the Azureus name rather than the
 * app name. Backup copies the configured settings path into a per-second timestamped folder under
 * the backup location, and Restore is inherited.
 */
using GalbeFen.Common;
using LANTorrent.Properties;
using System;
using System.Collections.Generic;
using System.IO;

namespace LANTorrent.Classes.TorrentClients
{
    public class Vuze : TorrentApp, ITorrentApp
    {
        public Vuze()
        {
            AppName = "Vuze";
            ExeName = "Azureus.exe";
            AppFolderName = "Vuze";
            RoamingDataFolderName = "Azureus";
            BackupLocation = @"Backup\Vuze";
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
            // The excluded file is taken from the configured exe path, so it matches "Azureus.exe"
            // only when that is the file configured.
            var exeName = Path.GetFileName(Settings.Default.TorrentApplicationExePath);
            var exceptionFiles = new List<string>() { exeName };
            FileUtil.DirectoryCopy(folderFrom, folderTo, true, exceptionFiles, false);
        }
    }
}
