/*
 * Static helpers around the configured torrent client and this assembly. Each property reads the
 * settings on every access. TorrentApp builds a fresh client object from the stored index, the
 * process checks match running process names against the configured exe's name, and
 * StartTorrentApp launches that exe and polls until a matching process appears.
 */
using GalbeFen.Common;
using LANTorrent.Classes;
using LANTorrent.Classes.TorrentClients;
using LANTorrent.Properties;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace LANTorrent.Helpers
{
    public static class AppUtil
    {
        /// <summary>
        /// A new client object is made on every access, and it is null when the stored index has no
        /// matching type.
        /// </summary>
        public static ITorrentApp TorrentApp {
            get
            {
                int iApp = Settings.Default.TorrentApplication;
                ITorrentApp tApp = Classes.TorrentApp.GetTorrentApp(iApp);
                return tApp;
            }
        }
        public static string AppVersion
        {
            get
            {
                var ver = Assembly.GetExecutingAssembly().GetName().Version;
                var s = ver.ToString();
                return s;
            }
        }
        /// <summary>
        /// False when the location is empty, or when the online check throws.
        /// </summary>
        public static bool IsTorrentLANLocationAccessible {
            get
            {
                bool result = false;
                var sPath = Settings.Default.TorrentLANLocation;
                if (!string.IsNullOrEmpty(sPath))
                {
                    try 
                    {
                        result = FileUtil.UNCDriveIsOnline(sPath);
                    }
                   catch{}
                }
                return result;
            }
        }
        public static bool IsTorrentAppRunning
        {
            get
            {
                List<int> processes = GetTorrentProcesses();
                return (processes.Count > 0);
            }
        }
        public static List<int> GetTorrentProcesses()
        {
            var processIds = new List<int>();
            // An empty exe path gives an empty name, which every process name contains, so every
            // process would match.
            var sExeName = Path.GetFileNameWithoutExtension(Settings.Default.TorrentApplicationExePath);
            var processes = Process.GetProcesses();
            foreach (var process in processes)
            {
                // Case-sensitive substring match on names without ".exe": a configured
                // "BitTorrent.exe" also matches a process named "BitTorrentHelper".
                if (process.ProcessName.Contains(sExeName))
                {
                    processIds.Add(process.Id);
                }
            }
            return processIds;
        }
        /// <summary>
        /// Valid means the exe path is set and the file exists, and both the LAN and backup
        /// locations are non-empty. Those two folders are not checked for existence.
        /// </summary>
        public static bool SettingsIsValid()
        {
            
            bool result = true;

            var appExePath = Settings.Default.TorrentApplicationExePath;
            if (string.IsNullOrEmpty(appExePath))
            { result = false;  }
            else
            { result = File.Exists(appExePath); }

            var lanPath = Settings.Default.TorrentLANLocation;
            if (result && string.IsNullOrEmpty(lanPath))
            { result = false; }

            var backupPath = Settings.Default.BackupLocation;
            if (result && string.IsNullOrEmpty(backupPath))
            { result = false; }

            return result;
        }

        /// <summary>
        /// Started through the shell, then polled up to 10 times with a 500 ms sleep after each
        /// empty result, about 5 s at most. It returns an empty list if no matching process
        /// appeared in that time.
        /// </summary>
        public static List<int> StartTorrentApp()
        {
            int tryCount = 0;
            var p = new Process();
            p.StartInfo.UseShellExecute = true;
            p.StartInfo.FileName = Settings.Default.TorrentApplicationExePath;
            p.Start();
            var processIds = new List<int>();
            while (processIds.Count == 0 && tryCount<10)
            {
                processIds = GetTorrentProcesses();
                if (processIds.Count==0)
                {
                    Thread.Sleep(500);
                }
                tryCount++;
            }
            return processIds;
        }
        public static string GetApplicationFolder()
        {
            var path = Assembly.GetExecutingAssembly().Location;
            return Path.GetDirectoryName(path);
        }
        /// <summary>
        /// Expects the assembly to carry a GuidAttribute. Without one, attributes[0] indexes an
        /// empty array and throws.
        /// </summary>
        public static System.Guid AppProductCode
        {
            get
            {
                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), true);
                System.Guid assemblyProductCode = new System.Guid(((GuidAttribute)attributes[0]).Value);
                return assemblyProductCode;
            }
        }
    }
}
