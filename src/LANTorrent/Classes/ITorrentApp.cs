namespace LANTorrent.Classes
{
    /// <summary>
    /// A torrent client whose settings folder is backed up and restored. The client classes get the
    /// names and folders from TorrentApp and implement Backup themselves.
    /// </summary>
    public interface ITorrentApp
    {
        void Backup();
        void Restore(BackupFolder restoreFolder);
        string AppName { get; }
        string ExeName { get; }
        string AppFolderName { get; }
        string RoamingDataFolderName { get; }
        string BackupLocation { get; }
    }
}
