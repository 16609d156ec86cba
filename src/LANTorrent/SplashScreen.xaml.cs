/*
 * Shows the application version and closes itself either four seconds after loading, through a
 * DispatcherTimer, or when LoadComplete is called through ISplash. App.ShowSplashScreen opens it
 * with ShowDialog, so App.Main waits for it to close.
 */
using LANTorrent.Helpers;
using System;
using System.Windows;
using System.Windows.Threading;

namespace LANTorrent
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window,ISplash
    {
        DispatcherTimer timer;
        public SplashScreen()
        {
            InitializeComponent();

            string version = AppUtil.AppVersion;
            lblVersion.Content = "Version " + version;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartTimer();
        }

        private void StartTimer()
        {
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(4);
            timer.Tick += timer_tick;
            timer.Start();
        }
        private void timer_tick(object sender, EventArgs e)
        {
            // Stops the timer so it cannot tick again once the window has closed.
            timer.Stop();
            this.Close();
        }
        public void LoadComplete()
        {
            this.Close();
        }
    }
}
