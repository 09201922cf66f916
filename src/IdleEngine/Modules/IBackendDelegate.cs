namespace IdleEngine.Modules
{
    /// <summary>
    /// What the backend asks of the screen during login and version checks.
    /// </summary>
    public interface IBackendDelegate
    {
        void GameBelowMinVersion();
        void GameBelowNewestVersion(BackendManager.BackendCallback<bool> callback);
        void GameLinkedToDifferentPlatformId(BackendManager.BackendCallback<bool> callback);
        void ResetGame();
        void AskForGamePlatformLogin(BackendManager.BackendCallback<bool> callback);
    }
}
