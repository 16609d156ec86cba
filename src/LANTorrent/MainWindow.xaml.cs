/*
 * Main window that lists the backups newest first and runs backups and restores. On load it opens
 * the settings dialog first when the saved settings are incomplete, so the list and the automatic
 * backup service then work from the corrected settings. The service is handed RunBackup, so
 * startup, scheduled and close backups go through the same Backup dialog, trim and list refresh as
 * the button. The service is stopped in Closing, which runs before Closed, where the tray icon is
 * disposed.
 */
using System.ComponentModel;
using System.Windows;
using LANTorrent.Classes;
using LANTorrent.Commands;
using LANTorrent.Helpers;
using LANTorrent.Service;

namespace LANTorrent
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: lists the backups and opens the other windows.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly AutoBackupService _autoBackup;
        private readonly System.Windows.Forms.NotifyIcon _trayIcon;

        public MainWindow()
        {
            InitializeComponent();
            App.MainWnd = this;
            // The service only calls back. Passing RunBackup means an automatic backup also trims
            // old folders and refreshes this list.
            _autoBackup = new AutoBackupService(RunBackup);
            _trayIcon = new System.Windows.Forms.NotifyIcon();
            _trayIcon.Icon = System.Drawing.SystemIcons.Application;
            _trayIcon.Text = "LANTorrent";
            _trayIcon.DoubleClick += (sender, e) => new ShowLANTorrent().Execute(null);
            _trayIcon.Visible = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!AppUtil.SettingsIsValid())
            {
                OpenSettings();
            }
            RefreshBackups();
            // Start runs any startup backup before it returns. False means only that the client
            // launch was skipped because the LAN folder could not be reached, so the message names
            // that folder.
            if (!_autoBackup.Start())
            {
                txtStatus.Text = "The torrent folder is offline: " + Properties.Settings.Default.TorrentLANLocation;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Stop can still run a close backup, which shows the modal Backup dialog owned by this
            // window while it is still open.
            _autoBackup.Stop();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            _trayIcon.Dispose();
        }

        private void OpenSettings()
        {
            new SettingsScreen { Owner = this }.ShowDialog();
            // The dialog may have changed the client or the backup location, so the list is
            // reloaded after it closes.
            RefreshBackups();
        }

        /// <summary>
        /// The Backup window waits for the client to exit and copies its settings; then only
        /// BackupsToStore backups are kept.
        /// </summary>
        private void RunBackup()
        {
            new Backup { Owner = this }.ShowDialog();
            // Trimming runs after the dialog returns, so the backup just made counts among those
            // kept.
            BackupUtil.TrimFolders();
            RefreshBackups();
        }

        private void RefreshBackups()
        {
            lstBackups.ItemsSource = BackupUtil.GetBackupFolders(true);
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            OpenSettings();
        }

        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            RunBackup();
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            // The as-cast gives null both when nothing is selected and when the selected item is
            // not a BackupFolder.
            var folder = lstBackups.SelectedItem as BackupFolder;
            if (folder == null)
            {
                txtStatus.Text = "Select a backup to restore.";
                return;
            }
            // The restore is done by whichever client object AppUtil.TorrentApp returns for the
            // current settings, so the folder layout expected in the backup is that client's.
            AppUtil.TorrentApp.Restore(folder);
            txtStatus.Text = "Restored " + folder.FolderPath;
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            new About { Owner = this }.ShowDialog();
        }
    }
}
