/*
 * Sets up AppsFlyer at start, keeps a flag in the save state's "general" section recording whether
 * the token was sent, and forwards tracked events. AttachSaveListeners must run before a save
 * loads, so that LoadFromSaveState can restore the flag and start the token coroutine while it is
 * false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Modules;
using IdleEngine.Models;

public class AppsFlyerManager : Singleton<AppsFlyerManager> {

    private bool _appsFlyerTokenSent = false;
    void Start()
    {
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setAppID("YOUR_APP_ID");
    }

    public void AttachSaveListeners()
    {
        Singleton<SaveManager>.instance.OnSaveStateLoadLateLoad += LoadFromSaveState;
        Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
    }

    public void LoadFromSaveState(ISaveState saveState)
    {
        // A missing key reads as false, so a fresh save starts the coroutine.
        _appsFlyerTokenSent = saveState.ValueOrDefault<bool>("appsFlyerToken", false, "general");
        if (!_appsFlyerTokenSent)
        {
            StartCoroutine(SendAppsFlyerToken());
        }
    }

    public void SaveToSaveState(ISaveState saveState)
    {
        saveState.SetValue("appsFlyerToken", _appsFlyerTokenSent, "general");
    }

    /// <summary>
    /// Sets the project number, then ends in the same frame without waiting.
    /// </summary>
    IEnumerator SendAppsFlyerToken()
    {
        AppsFlyer.setGCMProjectNumber("YOUR_GCM_PROJECT_NUMBER");
        yield break;
    }


    /// Tracking Events
    public void TrackEvent(string eventName, Dictionary<string, string> eventValues)
    {
        AppsFlyer.trackRichEvent(eventName, eventValues);
    }

}
