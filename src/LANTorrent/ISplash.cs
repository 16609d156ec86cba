namespace LANTorrent
{
    /// <summary>
    /// A splash screen that the loading code can close when it has finished.
    /// </summary>
    public interface ISplash
    {
        void LoadComplete();
    }
}
