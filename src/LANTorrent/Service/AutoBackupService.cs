using System;
using System.Windows.Threading;
using LANTorrent.Helpers;
using LANTorrent.Properties;

namespace LANTorrent.Service
{
    /// <summary>
    /// Carries out what the settings screen saves for startup and close: backup on startup, on
    /// close and every BackupInterval days while AutoBackup is on, and launching the torrent client
    /// on startup. The main window creates it and hands it the way it runs a backup.
    /// </summary>
    public class AutoBackupService
    {
        private readonly Action _runBackup;
        private DispatcherTimer _timer;

        public AutoBackupService(Action runBackup)
        {
            _runBackup = runBackup;
        }

        /// <summary>
        /// Returns false when the client was to be launched but the LAN torrent folder is offline.
        /// </summary>
        public bool Start()
        {
            if (Settings.Default.BackupOnStartup)
            {
                _runBackup();
            }
            if (Settings.Default.AutoBackup)
            {
                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromDays(Settings.Default.BackupInterval);
                _timer.Tick += (sender, e) => _runBackup();
                _timer.Start();
            }
            if (Settings.Default.LaunchTorrentAppOnStartup && !AppUtil.IsTorrentAppRunning)
            {
                if (!AppUtil.IsTorrentLANLocationAccessible)
                {
                    return false;
                }
                AppUtil.StartTorrentApp();
            }
            return true;
        }

        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
            if (Settings.Default.BackupOnClose)
            {
                _runBackup();
            }
        }
    }
}
