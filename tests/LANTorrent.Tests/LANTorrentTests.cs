/*
 * Runs LANTorrent's backup, restore, listing, trimming, settings-check, client-launch and
 * automatic-backup code against a throwaway folder tree, with most tests first laying out a
 * client's folders and settings through UseClient. The constructor points Mono's application-data
 * folders into that tree, and Dispose clears those variables and disposes the tree, so the tests
 * do not touch the real profile. Tests that launch the client compile a small program with gcc
 * under the client's exe name, and kill the processes they started in a finally block. The
 * settings round trip saves and reads in separate application domains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LANTorrent.Classes;
using LANTorrent.Helpers;
using LANTorrent.Properties;
using LANTorrent.Service;
using Xunit;

namespace LANTorrent.Tests
{
    /// <summary>
    /// LANTorrent's window-free code, with Settings.Default set in memory as the settings screen
    /// leaves it, on folders laid out as Windows has them: AppData\Roaming and AppData\Local.
    /// </summary>
    public class LANTorrentTests : IDisposable
    {
        private readonly TempFolder _temp = new TempFolder();

        public LANTorrentTests()
        {
            // Mono takes ApplicationData and LocalApplicationData from these.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _temp.Dir("AppData", "Roaming"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _temp.Dir("AppData", "Local"));
        }

        public void Dispose()
        {
            // Setting them to null removes the variables, so code run after these tests sees the
            // machine's own folders again.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            _temp.Dispose();
        }

        /// <summary>
        /// The client's settings folder under AppData\Roaming holds its exe, as the settings screen
        /// finds it; backups go to Backup\&lt;client&gt; and the LAN folder is a reachable share.
        /// </summary>
        private ITorrentApp UseClient(TorrentAppType type)
        {
            // Each call overwrites the shared Settings.Default, so a test can call it again to
            // undo a setting it broke.
            ITorrentApp app = TorrentApp.GetTorrentApp(type);
            string settingsFolder = Path.Combine("AppData", "Roaming", app.RoamingDataFolderName);
            Settings.Default.TorrentApplication = (int)type;
            Settings.Default.TorrentApplicationSettingsPath = _temp.Dir(settingsFolder);
            // The exe sits inside the settings folder, so the backup tests can check that it is
            // left out of the copy.
            Settings.Default.TorrentApplicationExePath = _temp.File(Path.Combine(settingsFolder, app.ExeName));
            Settings.Default.BackupLocation = _temp.Dir("Backup", app.AppName);
            // The LAN location is a path in UNC form to a folder that exists, so the location
            // counts as reachable unless a test points it elsewhere.
            Settings.Default.TorrentLANLocation = _temp.Unc(_temp.Dir("LAN"));
            return app;
        }

        /// <summary>A small real program under the client's exe name, which runs until it is ended.</summary>
        private void BuildClient()
        {
            string source = _temp.File("client.c", "#include <unistd.h>\nint main(void) { for (;;) pause(); }\n");
            // The paths are quoted so spaces in the temp folder do not split the arguments, and
            // WaitForExit makes sure the exe exists before the test starts it.
            Process.Start("gcc", "-o \"" + Settings.Default.TorrentApplicationExePath + "\" \"" + source + "\"").WaitForExit();
        }

        private static void EndClient(IEnumerable<int> processIds)
        {
            foreach (int id in processIds) {
                // This runs in a finally block in each caller, so a failed assertion does not
                // leave the endless client running.
                Process.GetProcessById(id).Kill();
            }
        }

        private string SettingsFile(string name)
        {
            return Path.Combine(Settings.Default.TorrentApplicationSettingsPath, name);
        }

        [Theory]
        [InlineData(TorrentAppType.uTorrent, false)]
        [InlineData(TorrentAppType.Vuze, true)]
        [InlineData(TorrentAppType.BitTorrent, false)]
        [InlineData(TorrentAppType.Deluge, false)]
        [InlineData(TorrentAppType.tixati, true)]
        [InlineData(TorrentAppType.BitLord, true)]
        public void Backup_CopiesTheSettingsFolderIntoAStampedFolder(TorrentAppType type, bool copiesSubfolders)
        {
            ITorrentApp app = UseClient(type);
            // One file at the top of the settings folder and one in a subfolder show whether a
            // client copies only top-level files or the whole tree.
            File.WriteAllText(SettingsFile("settings.dat"), "saved");
            _temp.File(Path.Combine(Settings.Default.TorrentApplicationSettingsPath, "sub", "resume.dat"));

            BackupUtil.Backup();

            string stamp = Directory.GetDirectories(Settings.Default.BackupLocation).Single();
            // Only the shape of the folder name is checked: eight digits, an underscore and six
            // digits at its end.
            Assert.Matches(@"\d{8}_\d{6}$", stamp);
            Assert.Equal("saved", File.ReadAllText(Path.Combine(stamp, "settings.dat")));
            Assert.False(File.Exists(Path.Combine(stamp, app.ExeName)));
            // Vuze, tixati and BitLord copy subfolders. uTorrent, BitTorrent and Deluge copy only
            // the top-level files.
            Assert.Equal(copiesSubfolders, File.Exists(Path.Combine(stamp, "sub", "resume.dat")));
        }

        [Theory]
        [InlineData(TorrentAppType.uTorrent, true)]
        [InlineData(TorrentAppType.BitLord, false)]
        public void Restore_PutsTheBackupBackOverTheSettingsFolder(TorrentAppType type, bool keepsLaterFiles)
        {
            ITorrentApp app = UseClient(type);
            File.WriteAllText(SettingsFile("settings.dat"), "saved");
            app.Backup();
            File.WriteAllText(SettingsFile("settings.dat"), "changed");
            File.WriteAllText(SettingsFile("later.dat"), "later");

            app.Restore(BackupUtil.GetBackupFolders().Single());

            Assert.Equal("saved", File.ReadAllText(SettingsFile("settings.dat")));
            // uTorrent copies the backup over the folder and keeps a file made after the backup.
            // BitLord replaces the folder, so that file is gone.
            Assert.Equal(keepsLaterFiles, File.Exists(SettingsFile("later.dat")));
        }

        [Fact]
        public void qBittorrent_BacksUpAndRestoresItsRoamingAndLocalHalves()
        {
            ITorrentApp app = UseClient(TorrentAppType.qBittorrent);
            string ini = SettingsFile("qBittorrent.ini");
            File.WriteAllText(ini, "saved");
            // qBittorrent keeps part of its data under AppData\Local. The backup has to carry that
            // part as well as the Roaming settings folder.
            string resume = _temp.File(Path.Combine("AppData", "Local", "qBittorrent", "BT_backup", "a.fastresume"));

            app.Backup();

            string stamp = Directory.GetDirectories(Settings.Default.BackupLocation).Single();
            Assert.True(File.Exists(Path.Combine(stamp, "Roaming", "qBittorrent", "qBittorrent.ini")));
            Assert.False(File.Exists(Path.Combine(stamp, "Roaming", "qBittorrent", app.ExeName)));
            // The backup splits into Roaming and Local subfolders, each holding the client's
            // folder under its own name.
            Assert.True(File.Exists(Path.Combine(stamp, "Local", "qBittorrent", "BT_backup", "a.fastresume")));

            File.WriteAllText(ini, "changed");
            File.Delete(resume);
            string later = _temp.File(Path.Combine("AppData", "Local", "qBittorrent", "later.dat"));
            app.Restore(BackupUtil.GetBackupFolders().Single());

            Assert.Equal("saved", File.ReadAllText(ini));
            Assert.True(File.Exists(resume));
            // The Local half is replaced, not merged: the deleted resume file comes back and a
            // file made after the backup is removed.
            Assert.False(File.Exists(later));
        }

        [Fact]
        public void BackupFolders_AreOrderedByCreationAndNumberedAsReturned()
        {
            UseClient(TorrentAppType.uTorrent);
            foreach (string name in new[] { "b", "a", "c" }) {
                _temp.Dir("Backup", "uTorrent", name);
                // The pause gives each folder a distinct creation time, so the order by creation
                // can be told apart from the order by name (b, a, c).
                Thread.Sleep(20);
            }

            var ascending = BackupUtil.GetBackupFolders(false);
            var descending = BackupUtil.GetBackupFolders(true);

            Assert.Equal(new[] { "b", "a", "c" }, ascending.Select(f => Path.GetFileName(f.FolderPath)));
            // RowId counts down from the number of folders in the order returned, whichever
            // direction is asked for: 3, 2, 1 in both lists.
            Assert.Equal(new[] { 3, 2, 1 }, ascending.Select(f => f.RowId));
            Assert.Equal(new[] { "c", "a", "b" }, descending.Select(f => Path.GetFileName(f.FolderPath)));
            Assert.Equal(new[] { 3, 2, 1 }, descending.Select(f => f.RowId));
            Settings.Default.BackupLocation = Path.Combine(_temp.Root, "missing");
            // A backup location that does not exist gives an empty list rather than an exception.
            Assert.Empty(BackupUtil.GetBackupFolders(true));
        }

        [Fact]
        public void TrimFolders_KeepsTheNewestBackupsToStore()
        {
            UseClient(TorrentAppType.uTorrent);
            Settings.Default.BackupsToStore = 2;
            foreach (string name in new[] { "4", "1", "3", "2" }) {
                _temp.File(Path.Combine("Backup", "uTorrent", name, "settings.dat"));
                Thread.Sleep(20);
            }

            BackupUtil.TrimFolders();

            // Of the four folders created as 4, 1, 3, 2, the two created last are kept. This shows
            // trimming goes by creation time, not by name, and the no-argument listing returns
            // them oldest first.
            Assert.Equal(new[] { "3", "2" }, BackupUtil.GetBackupFolders().Select(f => Path.GetFileName(f.FolderPath)));
        }

        [Fact]
        public void SettingsAreValidOnlyWithAnExistingExeAndBothLocations()
        {
            UseClient(TorrentAppType.Deluge);
            Assert.True(AppUtil.SettingsIsValid());

            // Each invalid case starts again from a full UseClient layout, so only one setting is
            // wrong at a time.
            Settings.Default.TorrentLANLocation = "";
            Assert.False(AppUtil.SettingsIsValid());

            UseClient(TorrentAppType.Deluge);
            Settings.Default.BackupLocation = "";
            Assert.False(AppUtil.SettingsIsValid());

            UseClient(TorrentAppType.Deluge);
            Settings.Default.TorrentApplicationExePath = Path.Combine(_temp.Root, "missing", "deluge.exe");
            Assert.False(AppUtil.SettingsIsValid());
        }

        [Fact]
        public void TorrentClient_IsStartedAndSeenRunning()
        {
            UseClient(TorrentAppType.uTorrent);
            BuildClient();
            // The exe exists but has not been started, so nothing under its name is running yet.
            Assert.False(AppUtil.IsTorrentAppRunning);

            var started = AppUtil.StartTorrentApp();
            try {
                Assert.NotEmpty(started);
                Assert.True(AppUtil.IsTorrentAppRunning);
                // StartTorrentApp returns the ids of the processes it started, and these must be
                // exactly the ones found running afterwards.
                Assert.Equal(started, AppUtil.GetTorrentProcesses());
            } finally {
                EndClient(started);
            }
        }

        [Fact]
        public void TorrentLANLocation_IsReachableOrNot()
        {
            UseClient(TorrentAppType.uTorrent);
            Assert.True(AppUtil.IsTorrentLANLocationAccessible);

            // The path points to a folder that was never created, which stands for an offline
            // share.
            Settings.Default.TorrentLANLocation = _temp.Unc(Path.Combine(_temp.Root, "offline"));
            Assert.False(AppUtil.IsTorrentLANLocationAccessible);
        }

        [Fact]
        public void AutomaticBackupsAndLaunch_FollowTheSettings()
        {
            UseClient(TorrentAppType.uTorrent);
            BuildClient();
            Settings.Default.BackupOnStartup = true;
            Settings.Default.BackupOnClose = true;
            Settings.Default.AutoBackup = true;
            Settings.Default.LaunchTorrentAppOnStartup = true;
            Settings.Default.TorrentLANLocation = _temp.Unc(Path.Combine(_temp.Root, "offline"));
            int backups = 0;
            var service = new AutoBackupService(() => backups++);

            Assert.False(service.Start());
            // With the LAN offline, Start still runs the startup backup, then skips the launch and
            // returns false.
            Assert.Equal(1, backups);
            Assert.False(AppUtil.IsTorrentAppRunning);
            service.Stop();
            // Stop runs the close backup. The timer, set to BackupInterval days, has not ticked
            // during the test.
            Assert.Equal(2, backups);

            Settings.Default.BackupOnStartup = false;
            Settings.Default.TorrentLANLocation = _temp.Unc(_temp.Dir("LAN"));
            try {
                Assert.True(new AutoBackupService(() => backups++).Start());
                Assert.True(AppUtil.IsTorrentAppRunning);
                // With the startup backup off and the LAN reachable, Start launches the client and
                // runs no backup, so the count stays at 2.
                Assert.Equal(2, backups);
            } finally {
                EndClient(AppUtil.GetTorrentProcesses());
            }
        }

        [Fact]
        public void Settings_AreSavedAndReadBackByAFreshLoad()
        {
            // Each application domain loads the settings anew, as the program's next start does.
            NewDomain.Run(SaveSettings);
            // Each domain runs with its own copy of the settings class, so the read comes from
            // what Save wrote rather than from values still held in memory.
            var read = (object[])NewDomain.Run(ReadSettings);

            Assert.Equal(new object[] { (int)TorrentAppType.tixati, @"\\nas\torrents", 7, true }, read);
        }

        private static void SaveSettings()
        {
            Settings.Default.TorrentApplication = (int)TorrentAppType.tixati;
            Settings.Default.TorrentLANLocation = @"\\nas\torrents";
            Settings.Default.BackupsToStore = 7;
            Settings.Default.AutoBackup = true;
            Settings.Default.Save();
        }

        private static void ReadSettings()
        {
            Settings read = Settings.Default;
            // The values leave the fresh domain through its data slot "result", which the test
            // reads back as the result of NewDomain.Run.
            AppDomain.CurrentDomain.SetData("result", new object[] { read.TorrentApplication, read.TorrentLANLocation, read.BackupsToStore, read.AutoBackup });
        }
    }
}
