namespace IdleEngine.Modules
{
    /// <summary>
    /// Told as each loading step of the start finishes.
    /// </summary>
    public interface ILoadingListener
    {
        void LoginComplete();
        void FriendsLoaded();
        void CSVProcessed();
        void LiveEventsProcessed();
        void AssetsProcessed();
        void LanguageProcessed();
        void ManagersProcessed();
    }
}
