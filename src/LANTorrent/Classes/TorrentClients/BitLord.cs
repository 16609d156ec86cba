/*
 * BitLord client definition. Backup copies the configured settings path into a new timestamped
 * subfolder of the backup location, leaving out the file that has the configured exe's name.
 * Restore deletes the live settings folder, recreates it and copies the backup into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalbeFen.Common;
using LANTorrent.Properties;

namespace LANTorrent.Classes.TorrentClients
{
    public class BitLord : TorrentApp, ITorrentApp
    {
        public BitLord()
        {
            AppName = "BitLord";
            ExeName = "BitLord.exe";
            AppFolderName = "BitLord";
            RoamingDataFolderName = "BitLord";
            BackupLocation = @"Backup\BitLord";
            CloseOnBackup = false;
        }
        public void Backup()
        {
            var folderFrom = Settings.Default.TorrentApplicationSettingsPath;
            // A new folder name is made each second. A second backup within the same second finds
            // the folder already present and copies into it.
            var destFolderName = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            var folderTo = Path.Combine(Settings.Default.BackupLocation, destFolderName);
            if (!Directory.Exists(folderTo))
            {
                Directory.CreateDirectory(folderTo);
            }
            var exeName = Path.GetFileName(Settings.Default.TorrentApplicationExePath);
            // The excluded name comes from the configured exe path, not from ExeName.
            var exceptionFiles = new List<string>() { exeName };
            FileUtil.DirectoryCopy(folderFrom, folderTo, true, exceptionFiles, false);
        }
        public override void Restore(BackupFolder restoreFolder)
        {
            var folderFrom = restoreFolder.FolderPath;
            var folderTo = Settings.Default.TorrentApplicationSettingsPath;
            // For BitLord, clean out the Roaming folder before restoring, 
            // because BitLord saves the .lordinst file on exit and this will corrupt the backup
            try
            {
                // Any failure here, such as a missing folder or a locked file, is swallowed and
                // the restore goes on with whatever remains.
                Directory.Delete(folderTo, true);
            }
            catch {}
            try
            {
                // Recreated after the delete so that the copy has a target folder.
                if (!Directory.Exists(folderTo))
                {
                    Directory.CreateDirectory(folderTo);
                }
            }
            catch { }

            FileUtil.DirectoryCopy(folderFrom, folderTo, true, true);
        }
    }
}
