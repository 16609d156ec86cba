/*
 * Lets the user edit the LANTorrent settings held in Settings.Default: which torrent client to
 * use, its exe and settings folders, the shared torrent folder, the backup folder, automatic
 * backup timing, the number of backups kept, and startup behaviour. The constructor fills each
 * control from the stored settings. Where values are blank, it fills in defaults and probes known
 * install folders for the client exe. The change handlers write straight into Settings.Default and
 * mostly call SettingsHaveChanged, which refreshes the Save image. Apart from defaults found
 * during construction, nothing is persisted until Save is clicked, which also updates the Windows
 * startup entry before closing.
 */
using LANTorrent.Classes;
using LANTorrent.Classes.TorrentClients;
using LANTorrent.Helpers;
using LANTorrent.Properties;
using LANTorrent.Service;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GalbeFen.Common;

namespace LANTorrent
{
    /// <summary>
    /// Interaction logic for SettingsScreen.xaml
    /// </summary>
    public partial class SettingsScreen : Window
    {
        /// <summary>
        /// Name under which StartupUtil registers, checks and clears the startup entry.
        /// </summary>
        private const string STARTUP_APPNAME = "LANTorrent";
        /// <summary>
        /// Counts presses on the Exit image since the pointer last entered it or since the last
        /// release. The window closes only when the count is exactly 1 at release.
        /// </summary>
        private int _exitClickCount = 0;
        private int _saveClickCount = 0;
        /// <summary>
        /// Set by SettingsHaveChanged. InitialiseSettings reads it to decide whether defaults found
        /// during construction are saved at once.
        /// </summary>
        private bool _settingsChanged = false;
        /// <summary>
        /// Stays false until InitialiseSettings finishes. Until then, SetupSaveImage, IsValid and
        /// the interval and backup-count handlers ignore the work done while the controls are first
        /// filled.
        /// </summary>
        private bool _isInitialised = false;

        /// <summary>
        /// Cached by getApplication. SetupBackupLocation and btnFind_Click read this field rather
        /// than calling getApplication, so it must already have been set.
        /// </summary>
        private ITorrentApp _torrentApp;

        public SettingsScreen()
        {
            try
            {
                InitializeComponent();
                InitialiseSettings();
                // _isInitialised is set only after every setup step. The SetupSaveImage calls
                // those steps trigger therefore do nothing, and the single call below sets the
                // Save image from the final control values.
                _isInitialised = true;
                SetupSaveImage();
            }
            catch (Exception ex)
            {
                Logger.Log.Error("A fatal error in the setting screen", ex);
                throw ex;
            }
        }

        /// <summary>
        /// True only when the backup folder, shared torrent folder, client settings folder and exe
        /// path boxes are all non-blank and construction has finished. It checks the text only, not
        /// whether the paths exist.
        /// </summary>
        private bool IsValid
        {
            get
            {
                bool ret = true;
                if (string.IsNullOrWhiteSpace(txtBackupLocation.Text))
                {
                    ret = false;
                }
                if (ret && string.IsNullOrWhiteSpace(txtTorrentLANLocation.Text))
                {
                    ret = false;
                }
                if (ret && string.IsNullOrWhiteSpace(txtAppSettingsPath.Text))
                {
                    ret = false;
                }
                if (ret && string.IsNullOrWhiteSpace(txtAppPath.Text))
                {
                    ret = false;
                }
                return ret && _isInitialised;

            }
        }
        private void InitialiseSettings()
        {
            // SetupAppPath must run before SetupBackupLocation, because its getApplication call
            // sets _torrentApp, which SetupBackupLocation dereferences.
            SetupTorrentAppsList();
            SetupAppPath();
            SetupTorrentLANLocation();
            SetupBackupLocation();
            // Must run before SetupBackupInterval: it ticks chkAutoBackup, which
            // SetupBackupInterval reads.
            SetupBackupOptions();
            SetupBackupInterval();
            SetupStartup();
            SetupNumberOfBackupsToStore();
            // Only steps that call SettingsHaveChanged, such as finding the exe, cause an
            // immediate save. Other filled-in defaults, such as the backup folder, stay in memory
            // until a later save.
            if (_settingsChanged)
            {
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Enum.Parse on the stored integer's text yields the enum value for that number. Each
        /// item's Tag is parsed the same way, and the first match is selected. If no item matches,
        /// SelectedItem is set to null and nothing is selected.
        /// </summary>
        private void SetupTorrentAppsList()
        {
            int torrentApp = Settings.Default.TorrentApplication;
            ComboBoxItem item = null;
            TorrentAppType selectedApp = (TorrentAppType)Enum.Parse(typeof(TorrentAppType), torrentApp.ToString());
            TorrentAppType tag;
            foreach (ComboBoxItem ci in lstTorrentApps.ItemContainerGenerator.Items)
            {
                tag = (TorrentAppType)Enum.Parse(typeof(TorrentAppType), ci.Tag.ToString());
                if (tag == selectedApp)
                {
                    item = ci;
                    break;
                }
            }
            lstTorrentApps.SelectedItem = item;
        }
        /// <summary>
        /// Does nothing before construction finishes. Afterwards it swaps between the Save and
        /// SaveDisabled images from the assembly resources according to IsValid. A disabled WPF
        /// element receives no mouse input, so the disabled image's MouseUp handler cannot save.
        /// </summary>
        private void SetupSaveImage()
        {
            if (_isInitialised)
            {
                Logger.Log.Info("In Setup Save Image");
                
                if (IsValid)
                {

                    Uri resourceUri = new Uri("pack://application:,,,/LANTorrent;component/Resources/Save.png");
                    BitmapImage bitmap = new BitmapImage(resourceUri);
                    imgSave.Source = bitmap;
                    imgSave.ToolTip = "Save";
                    imgSave.IsEnabled = true;
                }
                else
                {
                    Uri resourceUri = new Uri("pack://application:,,,/LANTorrent;component/Resources/SaveDisabled.png");
                    Logger.Log.Info("before bitmap");
                    BitmapImage bitmap = new BitmapImage(resourceUri);
                    Logger.Log.Info("after bitmap");
                    imgSave.Source = bitmap;
                    imgSave.ToolTip = string.Empty;
                    imgSave.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Only when no exe path is stored: it points the settings folder at the client's roaming
        /// AppData folder and probes for the exe there, then under Program Files (x86), then under
        /// Program Files. It keeps the first file that exists, for example Program Files
        /// (x86)\AppFolderName\ExeName.
        /// </summary>
        private void SetupAppPath()
        {
            ITorrentApp ta = this.getApplication();
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string settingsDirectory = Path.Combine(folder, ta.RoamingDataFolderName);
            string torrentApplication = Settings.Default.TorrentApplicationExePath;
            if (string.IsNullOrWhiteSpace(torrentApplication))
            {
                //try loading from the settings folder
                Settings.Default.TorrentApplicationSettingsPath = settingsDirectory;
                torrentApplication = Path.Combine(settingsDirectory, ta.ExeName);

                if (File.Exists(torrentApplication))
                {
                    Settings.Default.TorrentApplicationExePath = torrentApplication;
                    this.SettingsHaveChanged();
                }
                else
                {

                    folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                    torrentApplication = Path.Combine(folder, ta.AppFolderName, ta.ExeName);
                    if (File.Exists(torrentApplication))
                    {
                        Settings.Default.TorrentApplicationExePath = torrentApplication;
                        this.SettingsHaveChanged();
                    }
                    else
                    {
                        folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                        torrentApplication = Path.Combine(folder, ta.AppFolderName, ta.ExeName);
                        if (File.Exists(torrentApplication))
                        {
                            Settings.Default.TorrentApplicationExePath = torrentApplication;
                            this.SettingsHaveChanged();
                        }

                    }
                }

            }
            // Falls back to the roaming folder for display only. If an exe path was already stored
            // and the settings path is empty, this fallback is not written to Settings.Default.
            string folderLocation = Settings.Default.TorrentApplicationSettingsPath;
            if (string.IsNullOrEmpty(folderLocation))
            {
                folderLocation = settingsDirectory;
            }
            if (_settingsChanged)
            {
                SetupSaveImage();
            }
            // Shows the stored exe path, which stays empty when no exe was found, so Save stays
            // disabled until one is picked.
            txtAppPath.Text = Settings.Default.TorrentApplicationExePath;
            txtAppSettingsPath.Text = folderLocation;
        }

        private void SetupTorrentLANLocation()
        {
            // A blank stored value leaves the text box untouched.
            if (!string.IsNullOrWhiteSpace(Settings.Default.TorrentLANLocation))
            {
                txtTorrentLANLocation.Text = Settings.Default.TorrentLANLocation;
            }
        }
        /// <summary>
        /// A blank backup folder defaults to the client's BackupLocation under the executing
        /// assembly's folder. This default does not set _settingsChanged.
        /// </summary>
        private void SetupBackupLocation()
        {
            if (string.IsNullOrWhiteSpace(Settings.Default.BackupLocation))
            {
                string folderName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                folderName = Path.Combine(folderName, _torrentApp.BackupLocation);
                Settings.Default.BackupLocation = folderName;
            }
            txtBackupLocation.Text = Settings.Default.BackupLocation;
        }

        /// <summary>
        /// Writes the startup entry only when the stored flag disagrees with what
        /// StartupUtil.IsSetToRunOnStartup reports. It then either registers the executing
        /// assembly's path or clears the entry; when the two already agree, nothing is touched.
        /// </summary>
        private void SaveWindowsStartup()
        {
            bool toRun = Settings.Default.LaunchLANTorrentOnStartup;
            string fullPath = Assembly.GetExecutingAssembly().Location;
            if (toRun != StartupUtil.IsSetToRunOnStartup(STARTUP_APPNAME))
            {
                if (toRun)
                {
                    StartupUtil.SetApplicationToRunOnStartup(STARTUP_APPNAME, fullPath);
                }
                else
                {
                    StartupUtil.ClearApplicationRunOnStartup(STARTUP_APPNAME);
                }
            }

        }
        /// <summary>
        /// The interval list is enabled only while auto backup is ticked, with a null state treated
        /// as unticked. A stored interval of 0 becomes 1. Values 1, 2, 4 and 8 select list
        /// positions 0 to 3 (4 selects index 2), and any other value leaves the selection as it
        /// was.
        /// </summary>
        private void SetupBackupInterval()
        {
            lstBackupInterval.IsEnabled = chkAutoBackup.IsChecked.GetValueOrDefault(false);
            if (Settings.Default.BackupInterval == 0)
            {
                Settings.Default.BackupInterval = 1;//daily
            }
            switch (Settings.Default.BackupInterval)
            {
                case 1:
                    lstBackupInterval.SelectedIndex = 0;
                    break;
                case 2:
                    lstBackupInterval.SelectedIndex = 1;
                    break;
                case 4:
                    lstBackupInterval.SelectedIndex = 2;
                    break;
                case 8:
                    lstBackupInterval.SelectedIndex = 3;
                    break;
            }
        }
        private void SetupStartup()
        {
            chkLANTorrentOnStartUp.IsChecked = Settings.Default.LaunchLANTorrentOnStartup;
            chkTorrentOnStartUp.IsChecked = Settings.Default.LaunchTorrentAppOnStartup;
        }

        private void SetupNumberOfBackupsToStore()
        {
            // The change handler ignores any event this assignment raises, because _isInitialised
            // is still false.
            intNumberOfBackups.Value = Settings.Default.BackupsToStore;
        }


        private void SetupBackupOptions()
        {
            chkAutoBackup.IsChecked = Settings.Default.AutoBackup;
            chkBackupOnStartup.IsChecked = Settings.Default.BackupOnStartup;
            chkBackupOnClose.IsChecked = Settings.Default.BackupOnClose;
        }

        #region Private Methods

        /// <summary>
        /// Runs after the client choice changes and probes the same three places as SetupAppPath,
        /// whether or not an exe path is already stored. Only when an exe is found does it reset
        /// the settings folder to the client's roaming folder and the backup folder to the client's
        /// BackupLocation under the application folder, then show all three paths. Otherwise the
        /// old paths remain in the settings and boxes.
        /// </summary>
        private void setupTorrentAppPaths()
        {
            ITorrentApp ta = this.getApplication();
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string settingsFolder = Path.Combine(folder, ta.RoamingDataFolderName);
            string backupLocation = Path.Combine(AppUtil.GetApplicationFolder(), ta.BackupLocation);
            string appPath = string.Empty;
            bool settingsFound = false;
            appPath = Path.Combine(settingsFolder, ta.ExeName);
            if (File.Exists(appPath))
            {
                Settings.Default.TorrentApplicationExePath = appPath;
                this.SettingsHaveChanged();
                settingsFound = true;
            }
            else
            {
                appPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                appPath = Path.Combine(appPath, ta.AppFolderName, ta.ExeName);
                if (File.Exists(appPath))
                {
                    Settings.Default.TorrentApplicationExePath = appPath;
                    this.SettingsHaveChanged();
                    settingsFound = true;
                }
                else
                {
                    appPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    appPath = Path.Combine(appPath, ta.AppFolderName, ta.ExeName);
                    if (File.Exists(appPath))
                    {
                        Settings.Default.TorrentApplicationExePath = appPath;
                        this.SettingsHaveChanged();
                        settingsFound = true;
                    }

                } 
            }
            if(settingsFound)
            {
                Settings.Default.TorrentApplicationSettingsPath = settingsFolder;
                Settings.Default.BackupLocation = backupLocation;
                txtAppSettingsPath.Text = settingsFolder;
                txtAppPath.Text = appPath;
                txtBackupLocation.Text = backupLocation;
            }
        }
        #endregion 

        #region Events

        /// <summary>
        /// Entering resets the count. A press that began elsewhere, or one dragged off the image
        /// and back, is therefore not treated as a click when released here.
        /// </summary>
        private void imgExit_MouseEnter(object sender, MouseEventArgs e)
        {
            _exitClickCount = 0;
        }

        private void imgExit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _exitClickCount++;
        }

        private void imgExit_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Pressing and releasing on the image gives a count of 1 and closes the window. The
            // count is reset after every release, so the next click starts from 0.
            if (_exitClickCount == 1)
            {
                this.Close();
            }
            _exitClickCount = 0;
        }
        private void imgSave_MouseEnter(object sender, MouseEventArgs e)
        {
            _saveClickCount = 0;
        }

        private void imgSave_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _saveClickCount++;
        }

        private void imgSave_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Uses the same click rule as Exit. The startup entry is updated first, then all
            // settings are persisted and the window closes. Edits made without clicking Save are
            // not persisted here.
            if (_saveClickCount == 1)
            {
                this.SaveWindowsStartup();
                Settings.Default.Save();
                this.Close();
            }
            _saveClickCount = 0;
        }
        private void btnLANLocation_Click(object sender, RoutedEventArgs e)
        {

            string folder = Settings.Default.TorrentLANLocation;

            // The folder picker opens at the stored shared torrent folder, or at c:\ when none is
            // stored. Only an OK result updates the box and the setting.
            if (string.IsNullOrEmpty(folder))
            {
                folder = "c:\\";
            }
            var fld = DialogHelper.GetFolderDialog("Torrent Folder", folder);

            if (fld.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                string folderName = fld.FileName;
                txtTorrentLANLocation.Text = folderName;
                Settings.Default.TorrentLANLocation = folderName;
                SettingsHaveChanged();
            }
        }
        private void btnBackupLocation_Click(object sender, RoutedEventArgs e)
        {
            string folder = Settings.Default.BackupLocation;

            // Same pattern as btnLANLocation_Click, for the backup folder.
            if (string.IsNullOrEmpty(folder))
            {
                folder = "c:\\";
            }
            var fld = DialogHelper.GetFolderDialog("Backup Location", folder);
            if (fld.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                string folderName = fld.FileName;
                txtBackupLocation.Text = folderName;
                Settings.Default.BackupLocation = folderName;
                SettingsHaveChanged();
            }
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFile = new Microsoft.Win32.OpenFileDialog();
            openFile.CheckFileExists = true;
            // The filter shows only files named exactly the client's ExeName, labelled with its
            // AppName. When an exe path is stored, the dialog opens in that folder.
            string filter = string.Format("{0} ({1})|{1}", _torrentApp.AppName, _torrentApp.ExeName);
            openFile.Filter = filter;
            if (!string.IsNullOrEmpty(Properties.Settings.Default.TorrentApplicationExePath))
            {
                string folder = Path.GetDirectoryName(Properties.Settings.Default.TorrentApplicationExePath);
                openFile.InitialDirectory = folder;
                openFile.FileName = _torrentApp.ExeName;
            }
            if (openFile.ShowDialog().GetValueOrDefault(false))
            {
                txtAppPath.Text = openFile.FileName;
                // The box always shows the chosen file, but the setting and the change flag are
                // updated only if the path differs from the stored one.
                if (Properties.Settings.Default.TorrentApplicationExePath != openFile.FileName)
                {
                    Properties.Settings.Default.TorrentApplicationExePath = openFile.FileName;
                    SettingsHaveChanged();
                }

            }
        }

        #endregion 

        /// <summary>
        /// Every settings edit goes through here, so the Save image is re-evaluated against the
        /// current text boxes.
        /// </summary>
        private void SettingsHaveChanged()
        {
            _settingsChanged = true;
            SetupSaveImage();
        }

        #region Old Backup Stuff
        private ITorrentApp getApplication()
        {
            // Looks up the client from the stored TorrentApplication number on each call, so
            // callers must store a new choice before calling this.
            _torrentApp = TorrentApp.GetTorrentApp(LANTorrent.Properties.Settings.Default.TorrentApplication);
            return _torrentApp;
        }

        private void chkAutoBackup_Clicked(object sender, RoutedEventArgs e)
        {
            // Re-reads the checkbox to enable or disable the interval list and reselects the
            // stored interval.
            SetupBackupInterval();
            
            Settings.Default.AutoBackup = chkAutoBackup.IsChecked.GetValueOrDefault(false);
            
            SettingsHaveChanged();
        }
        private void chkBackupOnStart_Clicked(object sender, RoutedEventArgs e)
        {
            Settings.Default.BackupOnStartup = chkBackupOnStartup.IsChecked.GetValueOrDefault(false);
            SettingsHaveChanged();
        }
        private void chkBackupOnClose_Clicked(object sender, RoutedEventArgs e)
        {
            Settings.Default.BackupOnClose = chkBackupOnClose.IsChecked.GetValueOrDefault(false);
            this.SettingsHaveChanged();
        }
        private void lstBackupInterval_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selection changes before construction finishes, so the index chosen by
            // SetupBackupInterval is not written back. Afterwards the chosen item's Tag is parsed
            // as an integer and stored as the interval.
            if(_isInitialised)
            {
                int interval = int.Parse(((ComboBoxItem)lstBackupInterval.SelectedItem).Tag.ToString());
                Settings.Default.BackupInterval = interval;
                this.SettingsHaveChanged();
            }
        }

        private void intNumberOfBackups_Changed(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // An empty number box counts as 10. The setting is written, and the Save image
            // refreshed, only when the value differs from the stored one and construction has
            // finished.
            if(Settings.Default.BackupsToStore != intNumberOfBackups.Value.GetValueOrDefault(10) && _isInitialised )
            {
                Settings.Default.BackupsToStore = intNumberOfBackups.Value.GetValueOrDefault(10);
                this.SettingsHaveChanged();
            }
        }
        #endregion
        private void chkLANTorrentOnStartUp_Clicked(object sender,RoutedEventArgs e)
        {
            Settings.Default.LaunchLANTorrentOnStartup = chkLANTorrentOnStartUp.IsChecked.GetValueOrDefault(false);
            SettingsHaveChanged();
        }
        private void chkTorrentOnStartUp_Clicked(object sender,RoutedEventArgs e)
        {
            Settings.Default.LaunchTorrentAppOnStartup = chkTorrentOnStartUp.IsChecked.GetValueOrDefault(false);
            SettingsHaveChanged();
        }
        private void btnFindSettings_Click(object sender, RoutedEventArgs e)
        {
            string folder = Settings.Default.TorrentApplicationSettingsPath;

            // Same folder-picker pattern as btnLANLocation_Click, for the client's settings
            // folder.
            if (string.IsNullOrEmpty(folder))
            {
                folder = "c:\\";
            }
            var fld = DialogHelper.GetFolderDialog("Torrent Settings Folder", folder);

            if (fld.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                string folderName = fld.FileName;
                txtAppSettingsPath.Text = folderName;
                Settings.Default.TorrentApplicationSettingsPath = folderName;
                SettingsHaveChanged();
            }
        }

        private void lstTorrentApps_Changed(object sender, SelectionChangedEventArgs e)
        {
            TorrentAppType current = TorrentApp.GetTorrentAppType(Properties.Settings.Default.TorrentApplication);
            ComboBoxItem item = lstTorrentApps.SelectedValue as ComboBoxItem;
            int value = int.Parse(item.Tag.ToString());
            TorrentAppType newType = TorrentApp.GetTorrentAppType(value);
            // Compares client types rather than raw numbers. On a change, the new number is stored
            // first, because setupTorrentAppPaths calls getApplication, which reads it. The Save
            // image is refreshed only if an exe is then found.
            if (current != newType)
            {
                Properties.Settings.Default.TorrentApplication = value;
                this.setupTorrentAppPaths();
            }
        }
    }
}
