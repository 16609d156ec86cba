/*
 * Exercises the GalbeFen.Common helpers through xUnit facts: app settings, mailed and logged
 * exceptions, file and folder utilities, network shares and mapped drives, machine facts,
 * run-at-logon entries, restore points and duration text. Most facts build their files in a
 * TempFolder that is deleted when the using block ends. Registry keys and environment variables
 * that a fact sets are removed or reset in a finally block, so later facts start clean. External
 * work, such as a local mail server process, is awaited through WaitFor, which polls instead of
 * sleeping a fixed time.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GalbeFen.Common;
using Microsoft.Win32;
using Xunit;

namespace LANTorrent.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void AppSettings_AreSavedToTheExeConfigAndReadBack()
        {
            using (var temp = new TempFolder()) {
                // Mono reads the config once per application domain (its RefreshSection does
                // nothing), so the test runs in a new domain with a config of its own, writes first.
                string config = temp.File("app.config", "<configuration />");
                // NewDomain.Run hands back whatever SetThenReadAppSettings stored under "result"
                // with SetData, here a string array.
                var read = (string[])NewDomain.Run(SetThenReadAppSettings, config);

                // Traced: 42 reads back as "42"; "TRUE" parses to True; the later "second"
                // replaces "first"; a missing key gives null as a string and -1 as an int; "ten"
                // gives -1 as an int and False as a bool.
                Assert.Equal(new[] { "42", "True", "second", null, "-1", "-1", "False" }, read);
                // The file on disk must hold the second value, not only the in-memory settings.
                Assert.Contains("<add key=\"Name\" value=\"second\" />", File.ReadAllText(config));
                // A config that cannot be saved, here as a file stands where its folder would be,
                // is an error to the caller.
                string blocked = Path.Combine(temp.File("blocked"), "app.config");
                Assert.Throws<IOException>(() => NewDomain.Run(SetThenReadAppSettings, blocked));
            }
        }

        /// <summary>
        /// Runs inside the new domain; every write comes before any read, and the results go back
        /// only through the "result" domain data.
        /// </summary>
        private static void SetThenReadAppSettings()
        {
            AppConfigWriter.SetValue("Interval", 42);
            AppConfigWriter.SetValue("Debug", "TRUE");
            AppConfigWriter.SetValue("Name", "first");
            AppConfigWriter.SetValue("Name", "second");
            // A value that is neither a number nor a bool, stored to check the fallbacks of the
            // typed getters.
            AppConfigWriter.SetValue("NotANumber", "ten");
            AppDomain.CurrentDomain.SetData("result", new[] {
                AppConfigWriter.GetIntSetting("Interval").ToString(),
                AppConfigWriter.GetBoolSetting("Debug").ToString(),
                AppConfigWriter.GetStringSetting("Name"),
                AppConfigWriter.GetStringSetting("NoSuchKey"),
                AppConfigWriter.GetIntSetting("NoSuchKey").ToString(),
                AppConfigWriter.GetIntSetting("NotANumber").ToString(),
                AppConfigWriter.GetBoolSetting("NotANumber").ToString()
            });
        }

        [Fact]
        public void ExceptionReport_IsDeliveredToTheMailHost()
        {
            var received = new StringBuilder();
            var server = new Process();
            // Python's smtpd DebuggingServer prints each received mail to stdout; -u keeps that
            // output unbuffered so lines arrive as they are written.
            server.StartInfo = new ProcessStartInfo("python3", "-u -m smtpd -n -c DebuggingServer 127.0.0.1:25") {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            // The handler runs on another thread, so the builder is locked here and in the wait
            // below.
            server.OutputDataReceived += (sender, e) => { lock (received) received.AppendLine(e.Data); };
            server.Start();
            server.BeginOutputReadLine();
            try {
                // Waits until port 25 accepts a connection, since the server needs time to start
                // before mail can be sent.
                WaitFor(() => { try { new TcpClient("127.0.0.1", 25).Close(); return true; } catch (SocketException) { return false; } });

                EmailHelper.EmailException("LANTorrent error", "lantorrent@localhost", new IOException("The backup disk is full"));

                // The debugging server ends each printed message with an "END MESSAGE" line, so
                // its presence means the whole mail was received.
                Assert.True(WaitFor(() => { lock (received) return received.ToString().Contains("END MESSAGE"); }), "no mail arrived");
                string mail = received.ToString();
                Assert.Contains("Subject: LANTorrent error", mail);
                Assert.Contains("Error Message: The backup disk is full", mail);
            } finally {
                // Killed in finally so the server never keeps port 25 bound for a later run.
                server.Kill();
            }
        }

        [Fact]
        public void Error_IsWrittenToTheEventLog()
        {
            using (var temp = new TempFolder()) {
                // Makes Mono's event log a local store inside the temp folder, so the entry lands
                // where it is read back and is deleted with the folder.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + temp.Root);
                try {
                    ErrorLogger.LogError("LANTorrentTests", "Backup failed", new IOException("The backup disk is full"), EventLogEntryType.Error);

                    // Single requires exactly one entry from this source, which holds because each
                    // run has a fresh log folder.
                    EventLogEntry entry = new EventLog("Application").Entries.Cast<EventLogEntry>().Single(e => e.Source == "LANTorrentTests");
                    Assert.Equal(EventLogEntryType.Error, entry.EntryType);
                    Assert.Contains("Backup failed", entry.Message);
                    Assert.Contains("Exception: The backup disk is full", entry.Message);
                } finally {
                    // Cleared so other facts use the default event log again.
                    Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                }
            }
        }

        [Fact]
        public void BackupNamesAndSizes()
        {
            // Invariant culture makes the decimal separator "." for the "1.50 Kb" check.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            using (var temp = new TempFolder()) {
                Assert.Matches(@"^\d{8}_\d{6}$", FileUtil.TimeStamp);
                // The stamp goes between the file name and its extension; with no extension it is
                // appended at the end.
                Assert.Matches(@"^" + Path.Combine(temp.Root, "a") + @"_\d{8}_\d{6}\.txt$", FileUtil.GetBackupFileName(Path.Combine(temp.Root, "a.txt")));
                Assert.Matches(@"^a_\d{8}_\d{6}$", FileUtil.GetBackupFileName("a"));

                Assert.Equal("500 B", FileUtil.GetFormattedFileSize(500, 0));
                // 1536 / 1024 = 1.5, shown with two decimals as "1.50"; with zero decimals it
                // rounds to "2".
                Assert.Equal("1.50 Kb", FileUtil.GetFormattedFileSize(1536, 2));
                Assert.Equal("2 Kb", FileUtil.GetFormattedFileSize(1536, 0));
                // 1024^5 bytes stays in Tb as "1024", so Tb is the largest unit used.
                Assert.Equal("1024 Tb", FileUtil.GetFormattedFileSize(Math.Pow(1024, 5), 0));

                string file = temp.File("old.txt");
                FileUtil.DeleteIfExists(file);
                // A second delete of a file that is already gone must not throw.
                FileUtil.DeleteIfExists(file);
                Assert.False(File.Exists(file));
            }
        }

        [Fact]
        public void DirectoryCopy_CopiesSubfoldersAndOverwritesReadOnlyFiles()
        {
            using (var temp = new TempFolder()) {
                temp.File("src/settings.dat", "new");
                temp.File("src/sub/resume.dat");
                string target = temp.File("dest/settings.dat", "old");
                // The target is made read-only to check that the copy still overwrites it.
                FileUtil.SetReadOnlyAttribute(target);
                Assert.True(FileUtil.IsReadOnly(target));

                // The third argument copies subfolders and the fourth allows overwriting, as the
                // failing call with false in a later fact shows.
                FileUtil.DirectoryCopy(Path.Combine(temp.Root, "src"), Path.Combine(temp.Root, "dest"), true, true);

                Assert.Equal("new", File.ReadAllText(target));
                // The overwritten file keeps its read-only attribute.
                Assert.True(FileUtil.IsReadOnly(target));
                Assert.True(File.Exists(Path.Combine(temp.Root, "dest", "sub", "resume.dat")));
                FileUtil.RemoveReadOnlyAttribute(target);
                Assert.False(FileUtil.IsReadOnly(target));
            }
        }

        [Fact]
        public void DirectoryCopy_LeavesOutExcludedNamesAndSubfoldersWhenAsked()
        {
            using (var temp = new TempFolder()) {
                string source = temp.Dir("src");
                temp.File("src/client.exe");
                temp.File("src/settings.dat");
                temp.File("src/sub/client.exe");
                temp.File("src/sub/resume.dat");
                var exclude = new List<string> { "client.exe" };

                // The exclusion list matches file names, and the subfolder flag decides whether
                // "sub" is copied at all.
                FileUtil.DirectoryCopy(source, Path.Combine(temp.Root, "flat"), false, exclude, false);
                FileUtil.DirectoryCopy(source, Path.Combine(temp.Root, "deep"), true, exclude, false);

                // GetFileSystemEntries also lists folders, so this checks that no "sub" folder was
                // made in the flat copy.
                Assert.Equal(new[] { "settings.dat" }, Directory.GetFileSystemEntries(Path.Combine(temp.Root, "flat")).Select(Path.GetFileName));
                Assert.Equal(new[] { "resume.dat" }, Directory.GetFiles(Path.Combine(temp.Root, "deep", "sub")).Select(Path.GetFileName));
                // The excluded name is left out at the top level of the deep copy too.
                Assert.False(File.Exists(Path.Combine(temp.Root, "deep", "client.exe")));
            }
        }

        [Fact]
        public void DirectoryCopy_FailsForAMissingSourceOrAFileItMayNotOverwrite()
        {
            using (var temp = new TempFolder()) {
                temp.File("src/settings.dat");
                temp.File("dest/settings.dat");

                // The destination exists, so only the missing source can cause the error.
                Assert.Throws<DirectoryNotFoundException>(() => FileUtil.DirectoryCopy(Path.Combine(temp.Root, "missing"), temp.Dir("x"), true, true));
                // Overwrite is false and dest already holds settings.dat.
                Assert.Throws<IOException>(() => FileUtil.DirectoryCopy(Path.Combine(temp.Root, "src"), Path.Combine(temp.Root, "dest"), true, false));
            }
        }

        [Fact]
        public void FileChecks()
        {
            using (var temp = new TempFolder()) {
                string image = Path.Combine(temp.Root, "a.png");
                // A real 2x2 PNG, so IsImage sees valid image data.
                using (var bitmap = new System.Drawing.Bitmap(2, 2)) {
                    bitmap.Save(image, System.Drawing.Imaging.ImageFormat.Png);
                }
                string text = temp.File("a.txt", "not an image");

                Assert.True(FileUtil.IsImage(image));
                Assert.False(FileUtil.IsImage(text));
                // A missing file raises FileNotFoundException instead of returning false.
                Assert.Throws<FileNotFoundException>(() => FileUtil.IsImage(Path.Combine(temp.Root, "missing.png")));
                // Mono has no Windows access rules: FileSecurity throws, which the Try form reports.
                Assert.False(FileUtil.TryGiveEveryoneFullControl(text));
            }
        }

        [Fact]
        public void NetworkLocations()
        {
            using (var temp = new TempFolder()) {
                // Unc rewrites the temp folder path in the \\host\share form that the helpers
                // expect.
                string share = temp.Unc(temp.Dir("share"));
                string mine = temp.File("share/1.txt", "mine");

                // A drive path with no mapping comes back unchanged.
                Assert.Equal(@"W:\Catalog", FileUtil.GetUNCPath(@"W:\Catalog"));
                Assert.Equal(share, FileUtil.GetUNCPath(share));
                Assert.True(FileUtil.UNCDriveIsOnline(share));
                Assert.Equal(new[] { mine }, Directory.GetFiles(Path.Combine(temp.Root, "share")));
                Assert.Equal("mine", File.ReadAllText(mine));
                // The "offline" folder is never created, so its share must report as unreachable.
                Assert.False(FileUtil.UNCDriveIsOnline(temp.Unc(Path.Combine(temp.Root, "offline"))));
            }
        }

        [Fact]
        public void MappedDrives_AreListedWithWhetherTheShareIsReachable()
        {
            using (var temp = new TempFolder()) {
                string share = temp.Unc(temp.Dir("share"));
                string offline = temp.Unc(Path.Combine(temp.Root, "offline"));
                // Each subkey of HKCU\Network is named by a drive letter and holds its RemotePath,
                // the layout Windows uses for persistent mapped drives.
                using (RegistryKey network = Registry.CurrentUser.CreateSubKey("Network")) {
                    network.CreateSubKey("W").SetValue("RemotePath", share);
                    network.CreateSubKey("X").SetValue("RemotePath", offline);
                }
                try {
                    List<WMIUtils.MappedLogicaDisk> disks = WMIUtils.GetLogicalDisks(Environment.MachineName);

                    WMIUtils.MappedLogicaDisk w = disks.Single(d => d.Name == "W:");
                    Assert.Equal(share, w.ProviderName);
                    Assert.True(w.IsAccessible);
                    Assert.False(disks.Single(d => d.Name == "X:").IsAccessible);
                    // An unknown machine name surfaces as a ManagementException.
                    Assert.Throws<ManagementException>(() => WMIUtils.GetLogicalDisks("no-such-machine"));
                } finally {
                    // Removes both test drive mappings even when an assertion fails.
                    Registry.CurrentUser.DeleteSubKeyTree("Network");
                }
            }
        }

        [Fact]
        public void MachineFacts()
        {
            const string windowsKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(windowsKey)) {
                // ComputerSID is expected to return this ProductId value as it stands.
                key.SetValue("ProductId", "00330-80000-00000-AA123");
            }

            Assert.Equal("00330-80000-00000-AA123", OSUtil.ComputerSID);
            Assert.Equal(Environment.MachineName, OSUtil.ComputerName);
            Assert.Equal(Environment.UserDomainName, OSUtil.Domain);
            Assert.Matches("^[0-9A-F]{16}$", OSUtil.CPUId);
            // ComputerIdentifier is the UUID normalized through Guid and upper-cased.
            Assert.Equal(Guid.Parse(OSUtil.UUID).ToString().ToUpperInvariant(), OSUtil.ComputerIdentifier);
            Assert.Matches("^[0-9A-F]{12}$", OSUtil.NetworkMACAddress);
            Assert.Equal(AddressFamily.InterNetwork, System.Net.IPAddress.Parse(OSUtil.IPAddress).AddressFamily);
        }

        [Fact]
        public void RunAtLogon_IsSetCheckedAndCleared()
        {
            // The Run key must exist before a value is set in it; Close releases the handle.
            Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Close();

            StartupUtil.SetApplicationToRunOnStartup("LANTorrentTests", @"C:\Tools\LANTorrent.exe");
            Assert.True(StartupUtil.IsSetToRunOnStartup("LANTorrentTests"));
            StartupUtil.ClearApplicationRunOnStartup("LANTorrentTests");
            Assert.False(StartupUtil.IsSetToRunOnStartup("LANTorrentTests"));
            // Clearing a value that is already gone raises ArgumentException, as
            // RegistryKey.DeleteValue does for a missing value.
            Assert.Throws<ArgumentException>(() => StartupUtil.ClearApplicationRunOnStartup("LANTorrentTests"));
        }

        [Fact]
        public void RestorePoint_IsCreated()
        {
            // CreateRestorePoint is expected to return 0.
            Assert.Equal(0, SystemUtil.CreateRestorePoint("LANTorrent settings", 12));
        }

        [Fact]
        public void Durations()
        {
            // The long form writes plural units in full, as in "hours" and "mins".
            Assert.Equal("1 day 2 hours 3 mins 4 secs", TimeUtil.ToString(new TimeSpan(1, 2, 3, 4), false));
            // The short form still writes zero hours and minutes between non-zero parts.
            Assert.Equal("2d 0h 0m 1s", TimeUtil.ToString(new TimeSpan(2, 0, 0, 1), true));
            // A span under a second is shown in milliseconds.
            Assert.Equal("500ms", TimeUtil.ToString(TimeSpan.FromMilliseconds(500), false));
            Assert.Equal("0s", TimeUtil.ToString(TimeSpan.Zero, false));
        }

        /// <summary>
        /// Polls up to 100 times at 100 ms intervals, about 10 seconds, and returns true as soon as
        /// the condition holds.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100; i++) {
                if (condition()) {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
