namespace CloudSyncScreens
{
    /// <summary>
    /// A step of a cloud sync run by CloudSynchronisingScreen: Start once, then Update each frame
    /// until it returns false.
    /// </summary>
    public interface ISyncJob
    {
        void Start();
        bool Update();
    }
}
