namespace LANTorrent.Classes
{
    /// <summary>
    /// The supported clients. The TorrentApplication setting and the settings screen's list store
    /// the int value.
    /// </summary>
    public enum TorrentAppType
    {
        uTorrent = 0,
        Vuze = 1,
        BitTorrent = 2,
        Deluge = 3,
        qBittorrent = 4,
        tixati = 5,
        BitLord = 6
    }
}
