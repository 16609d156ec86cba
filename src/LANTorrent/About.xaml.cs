/*
 * About window that shows the running assembly's version and closes only when a press and its
 * release both fall on the exit image. `_exitClickCount` counts presses since the pointer last
 * entered the image. Entering the image and each release reset the count.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using LANTorrent.Classes;
using LANTorrent.Helpers;

namespace LANTorrent
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About
    {
        private int _exitClickCount;
        
        public About()
        {
            InitializeComponent();
            lblVersion.Content = AppUtil.AppVersion;
        }

        private void imgExit_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _exitClickCount = 0;
        }

        private void imgExit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _exitClickCount++;
        }

        private void imgExit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A count of exactly 1 means the button went down on the image after the pointer
            // entered it. A release with no press there leaves the count at 0, so the window stays
            // open.
            if (_exitClickCount == 1)
            {
                Close();
            }
            _exitClickCount = 0;
        }

        private void lblGalbeFen_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Opens the address through the shell, so the default handler for the link is started.
            Process.Start(Constants.URL_GalbeFen);
        }
    }
}
