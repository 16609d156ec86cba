/*
 * Base class and factory for the supported torrent clients. The static methods turn a stored
 * integer, or an enum member name, into a TorrentAppType and build the matching client object,
 * which the rest of the app uses through ITorrentApp. Each subclass constructor fills in the
 * instance properties. The default Restore copies a chosen backup folder onto the configured
 * settings path, and BitLord and qBittorrent override it to clear their folders first.
 */
using LANTorrent.Classes.TorrentClients;
using LANTorrent.Helpers;
using LANTorrent.Properties;
using GalbeFen.Common;

namespace LANTorrent.Classes
{
    public class TorrentApp
    {

        #region Static Methods
        /// <summary>
        /// The cast does not check the value, so an integer with no matching member still yields a
        /// TorrentAppType.
        /// </summary>
        public static TorrentAppType GetTorrentAppType(int iApp)
        {
            var appType = (TorrentAppType)iApp;
            return appType;
        }
        public static TorrentAppType GetTorrentAppType(string sApp)
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that
            // matches no member.
            TorrentAppType appType = (TorrentAppType)System.Enum.Parse(typeof(TorrentAppType), sApp);
            return appType;
        }
        public static ITorrentApp GetTorrentApp(int iApp)
        {
            var appType = (TorrentAppType)iApp;
            return GetTorrentApp(appType);
        }
        /// <summary>
        /// Returns null for any type without a case below, for example an out-of-range integer cast
        /// in GetTorrentApp(int). Callers such as AppUtil.TorrentApp and BackupUtil.Backup then
        /// receive null.
        /// </summary>
        public static ITorrentApp GetTorrentApp(TorrentAppType appType)
        {
            ITorrentApp tApp = null;
            switch (appType)
            {
                case TorrentAppType.uTorrent:
                    tApp = new uTorrent();
                    break;
                case TorrentAppType.Vuze:
                    tApp = new Vuze();
                    break;
                case TorrentAppType.BitTorrent:
                    tApp = new BitTorrent();
                    break;
                case TorrentAppType.Deluge:
                    tApp = new Deluge();
                    break;
                case TorrentAppType.qBittorrent:
                    tApp = new qBittorrent();
                    break;
                case TorrentAppType.tixati:
                    tApp = new tixati();
                    break;
                case TorrentAppType.BitLord:
                    tApp = new BitLord();
                    break;
            }
            return tApp;
        }
        #endregion

        public TorrentApp()
        {

        }
        /// <summary>
        /// Copies into the settings path without deleting anything beforehand; subclasses that need
        /// a clean target override this.
        /// </summary>
        public virtual void Restore(BackupFolder restoreFolder)
        {
            var folderFrom = restoreFolder.FolderPath;
            var folderTo = Settings.Default.TorrentApplicationSettingsPath;
            FileUtil.DirectoryCopy(folderFrom, folderTo, true, true);
        }
        public TorrentAppType TorrentAppType { get; set; }
        public string AppName { get; set; }
        public string ExeName { get; set; }
        public string AppFolderName { get; set; }
        public string RoamingDataFolderName { get; set; }
        public string BackupLocation { get; set; }
        public bool CloseOnBackup { get; set; }
    }
}
