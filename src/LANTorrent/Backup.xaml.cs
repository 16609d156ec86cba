/*
 * Backup window that backs up the configured torrent client's settings as soon as it loads. If the
 * client is running, it asks the user to close it and polls every two seconds until no matching
 * process remains, because the client writes its config on exit. It then copies on a
 * BackgroundWorker and, on completion, shows either the error or an offer to start the client.
 * Closing the window stops the poll.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using LANTorrent.Helpers;
using System.Windows.Threading;

namespace LANTorrent
{
    /// <summary>
    /// Interaction logic for Backup.xaml
    /// </summary>
    public partial class Backup
    {
        /// <summary>
        /// Created only when the client was running at load, so it stays null otherwise;
        /// Window_Closed checks for that.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Set to true only after a successful backup; btnYes_Click hands it back as the
        /// DialogResult.
        /// </summary>
        private bool _dialogResult;
        
        public Backup()
        {
            InitializeComponent();
            pnlMessage.Visibility = Visibility.Hidden;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TryBackup();
        }

        private void TryBackup()
        {
            if (AppUtil.IsTorrentAppRunning)
            {
                ShutdownTorrent();
            }
            else
            {
                BackupTorrent();
            }
        }

        private void ShutdownTorrent()
        {
            txtMessage.Text = string.Format("{0} saves config changes on exit.\r\nPlease close {0} for the backup to proceed.", AppUtil.TorrentApp.AppName);
            pnlMessage.Visibility = Visibility.Visible;
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(2);
            _timer.Tick += timer_tick;
            _timer.Start();
        }

        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so BackupTorrent can change controls directly
        /// from here.
        /// </summary>
        void timer_tick(object sender, EventArgs e)
        {
            if (!AppUtil.IsTorrentAppRunning)
            {
                // Stopped before starting the backup so that a later tick cannot launch a second
                // backup.
                _timer.Stop();
                BackupTorrent();
            }
        }

        private void BackupTorrent()
        {
            grdProgress.Visibility = Visibility.Visible;
            pnlMessage.Visibility = Visibility.Hidden;

            var bgWorker = new BackgroundWorker();
            bgWorker.DoWork += _backgroundWorker_DoWork;
            bgWorker.RunWorkerCompleted += _backgroundWorker_RunWorkerCompleted;
            bgWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Runs on a thread-pool thread; an exception thrown by Backup is not raised here but
        /// arrives as e.Error in the completed handler.
        /// </summary>
        void _backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Give GUI time to update (seeing percentage message)
            Thread.Sleep(500);
            AppUtil.TorrentApp.Backup();
        }

        void _backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The completed handler runs on the UI thread, so this sleep keeps the progress
            // display frozen for one more second before the result replaces it.
            Thread.Sleep(1000);
            if (e.Cancelled)
            { }
            else if (e.Error != null)
            {
                txtMessage.Text = "An error occurred: " + e.Error.Message;
                grdProgress.Visibility = Visibility.Hidden;
                pnlMessage.Visibility = Visibility.Visible;
                _dialogResult = false;
            }
            else
            {
                // Success path: the Cancel button becomes "No" and the Yes button appears, leaving
                // the choice to the user.
                txtMessage.Text = string.Format("Backup Complete\r\nWould you like to start {0}? ", AppUtil.TorrentApp.AppName);
                btnCancel.Content = "No";
                btnYes.Visibility = Visibility.Visible;
                grdProgress.Visibility = Visibility.Hidden;
                pnlMessage.Visibility = Visibility.Visible;
                _dialogResult = true;
            }
        }

        /// <summary>
        /// Closing while the window waits for the client to exit, by Cancel or otherwise, stops
        /// the wait, so no backup starts after the window has closed.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            // StartTorrentApp polls for the new process for up to about five seconds, so this
            // click can hold the UI that long, plus the one-second sleep that follows.
            AppUtil.StartTorrentApp();
            Thread.Sleep(1000);
            // Setting DialogResult is only allowed on a window opened with ShowDialog; it passes
            // the backup's success back to the caller.
            DialogResult = _dialogResult;
            Close();
        }
    }
}
