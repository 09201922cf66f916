/*
 * Drives the startup loading screen: it plays an intro of fading elements and a logo drop, then
 * loads the MainRing and MainGUI scenes additively with activation held back. It reports one
 * combined progress value through OnLoadProgressChanged. Backend and loading-listener callbacks
 * add fixed fractions to nonSceneProgress, ManagersProcessed starts the two scene loads, and the
 * intro animation later releases them for activation. Version-check and platform-login requests
 * from BackendManager are answered with localized popups. Update waits for both scenes, the
 * Prewarmer and the animation. It then initializes ads, switches from the loading camera to the
 * main scene camera, logs the total load time and unloads this scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IdleEngine.Modules;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class LoadingScene : MonoBehaviour, IBackendDelegate, ILoadingListener {

    public GenericPopup genericPopupPrefab;
    public GameObject eventSystemMgr;

    [SerializeField] private List<CanvasGroup> earlyFadeElements;
    [SerializeField] private Image earlyFadeSprite;
    [SerializeField] private Image dortedexTapManiaLogo;
	[SerializeField] private RectTransform logoContainer;
    [SerializeField] private Image loadingSpinner;

    private bool ringLoaded;
    private bool uiLoaded;
    private bool uiPrewarmed;
	private bool loadingAnimComplete;
    private Camera loadingCamera;
    private Camera mainCamera;

    private AsyncOperation ringLoadOp;
    private AsyncOperation uiLoadOp;

    private double accumulatedLoadTime;
    private DateTime lastUnpauseTime;

	public Action<float> OnLoadProgressChanged;
    private float progress;
    private float nonSceneProgress;
    /// <summary>
    /// Unity's AsyncOperation stops reporting progress at 0.9 while allowSceneActivation is false,
    /// so this value marks a scene as fully loaded but not yet activated.
    /// </summary>
    private const float SCENE_ACTIVATION_READY = 0.9f;
    private bool adsInitialized;

    #region Backend Delegate/Load Listener Progress
    /// <summary>
    /// These shares sum to 0.795, as NonSceneProgressPossible adds up. The two scene loads divide
    /// the remaining 0.205 of the bar between them.
    /// </summary>
    private const float loginProgressAmount = 0.05f;
    private const float friendsProgressAmount = 0.025f;
    private const float csvProgressAmount = 0.05f;
    private const float liveEventProgressAmount = 0.025f;
    private const float assetProgressAmount = 0.05f;
    private const float languageProgressAmount = 0.05f;
    private const float prewarmProgressAmount = 0.1f;
    private const float managerProgressAmount = 0.425f;
    private const float freebieProgressAmount = 0.02f;
    #endregion



    // Use this for initialization
    void Awake() {
        lastUnpauseTime = DateTime.Now;
        BackendManager.instance.backendDelegate = this;
        BackendManager.instance.loadingListener = this;
        GameManager.instance.OnManagerAwoken += OnManagerAwoken;

        // Counted up front so the bar starts above zero before any backend callback arrives.
        nonSceneProgress += freebieProgressAmount;
    }

	void Start() {
		loadingCamera = Camera.main;
        StartCoroutine(LoadingAnimation());
	}
	
	// Update is called once per frame
	void Update () {

        if (uiLoaded && ringLoaded && uiPrewarmed && loadingAnimComplete) {
            // Ads are initialized on one frame. The return pushes the camera swap and scene unload
            // to the next frame this branch runs.
            if (!adsInitialized) {
                GameManager.instance.InitializeAds();
                adsInitialized = true;
                return;
            }

			loadingCamera.gameObject.SetActive(false);
			mainCamera.gameObject.SetActive(true);
            // Adds the time since the last resume to the time banked during earlier pauses, so
            // time spent in the background is left out.
            double loadTime = (DateTime.Now - lastUnpauseTime).TotalSeconds + accumulatedLoadTime;

            AnalyticsManager.instance.TagEvent("Loading Complete", new Dictionary<string, object>
                {{"Load Time", loadTime},{"Load Was Interrupted", accumulatedLoadTime > 0},{"Low-spec Device", GraphicsSettingsManager.IsShittyDevice()}});
                
			SceneManager.UnloadSceneAsync("LoadingScene");
			this.gameObject.SetActive(false);
            CombatManager.instance.CombatPaused = false;
        } else if (uiLoaded && ringLoaded) {
            // Once both scenes are active, the bar sits at 0.9 plus the prewarm share. For
            // example, Prewarmer at 0.5 gives 0.9 + 0.5 * 0.1 = 0.95, and the bar reaches 1.0 when
            // prewarming finishes.
            float prewarmProgress = SceneSingleton<Prewarmer>.instance.progress * prewarmProgressAmount;
			OnLoadProgressChanged(SCENE_ACTIVATION_READY + prewarmProgress);
			if (SceneSingleton<Prewarmer>.instance.progress == 1) {
				uiPrewarmed = true;
			}
        } else if (uiLoadOp != null && ringLoadOp != null) {
            // Averages the two load operations and scales the result into the part of the bar not
            // reserved for other steps. With both operations at 0.9 this gives 0.9 * 0.205 ≈ 0.18,
            // which is added to whatever nonSceneProgress has reached.
            float sceneProgress = ((uiLoadOp.progress + ringLoadOp.progress) / 2f) * (1 - NonSceneProgressPossible());
            if (OnLoadProgressChanged != null) {
                
                OnLoadProgressChanged(sceneProgress + nonSceneProgress);
            }
        } else if (OnLoadProgressChanged != null) {
            OnLoadProgressChanged(nonSceneProgress);
        }

        // Spins the spinner clockwise at 270 degrees per second, independent of frame rate.
        loadingSpinner.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, loadingSpinner.transform.localRotation.eulerAngles.z + Time.deltaTime * -270));

    }

    /// <summary>
    /// Fades each early element in over 0.3 seconds, holds it, then fades it out before the next
    /// one starts. The hold is 2 seconds for the first element, 0.5 for the last and 1.25 for any
    /// other. With a single element the last-element case is checked first, so it gets 0.5.
    /// </summary>
    public IEnumerator LoadingAnimation() {

        for (int i = 0; i < earlyFadeElements.Count; i++) {

            CanvasGroup cGroup = earlyFadeElements[i];
            yield return cGroup.gameObject.FadeAlphaRoutine(0f, 1f, 0.3f);

            float delay = 1.25f;
            if (i == earlyFadeElements.Count - 1) {
                delay = 0.5f;
                // Ring activation is requested during the final hold, so the ring scene can finish
                // activating while the logo animates.
                ActivateMainRing();
            } else if (i == 0) {
                delay = 2f;
            }

            yield return cGroup.gameObject.FadeAlphaRoutine(1f, 0f, 0.3f, delay);
        }

        const float logoDropDuration = 0.3f;

        dortedexTapManiaLogo.gameObject.SetActive(true);
        // The logo starts transparent and three times its size. It fades in over half the drop
        // time while scaling down to 1, and the earlier sprite fades out over the full drop time.
        dortedexTapManiaLogo.GetComponent<CanvasRenderer>().SetAlpha(0);
        StartCoroutine(earlyFadeSprite.gameObject.FadeAlphaRoutine(1f, 0f, logoDropDuration));
        StartCoroutine(dortedexTapManiaLogo.gameObject.FadeAlphaRoutine(0f, 1f, logoDropDuration * 0.5f));

        dortedexTapManiaLogo.transform.localScale = Vector3.one * 3;
        GoTweenConfig tween = new GoTweenConfig();
        tween.scale(1f);
        Go.to(dortedexTapManiaLogo.transform, logoDropDuration, tween);

        yield return new WaitForSeconds(logoDropDuration);

        logoContainer.gameObject.SetActive(true);

        // Backend Manager's login process could already call this
        // but what we need have loaded into memory is a scene with a event system component
        // so clear this out (since it'll get called again in the next scene)
        // so UI interactions aren't captured two evnt systems
		BackendManager.instance.backendDelegate = null;
        eventSystemMgr.SetActive(false);

		// Remote load the main scenes after any animations are done
		ActivateMainUI();
		// Set only after UI activation has been started. Update still also waits for uiLoaded,
		// ringLoaded and uiPrewarmed.
		loadingAnimComplete = true;
    }

    #region Analytics Helper Functions

    /// <summary>
    /// Banks elapsed foreground time when the app pauses and restarts the clock on resume. For
    /// example, 4 s before a pause plus 3 s after resuming is reported as 7 s in Update.
    /// </summary>
    void OnApplicationPause(bool paused) {
        if (paused) {
            accumulatedLoadTime += (DateTime.Now - lastUnpauseTime).TotalSeconds;
            AnalyticsManager.instance.TagEvent("Loading Interrupted", new Dictionary<string, object>{{"Load Time", accumulatedLoadTime },{"Low-spec Device", GraphicsSettingsManager.IsShittyDevice()}});
        } else {
            lastUnpauseTime = DateTime.Now;
        }
    }

    #endregion

    #region Remote Scene Activation

    /// <summary>
    /// Waits first for LoadMainUI to create the operation, then for it to reach 0.9, before
    /// allowing activation. If the load never starts, this coroutine simply keeps waiting.
    /// </summary>
    private IEnumerator WaitForUIToLoad() {
        yield return new WaitUntil(() => uiLoadOp != null);
        yield return new WaitUntil(() => uiLoadOp.progress == SCENE_ACTIVATION_READY);
        
        uiLoadOp.allowSceneActivation = true;
        yield return uiLoadOp;
        
        uiLoaded = true;
        // Camera.allCameras lists only enabled cameras. The first one that is not the loading
        // camera is taken as the main camera and disabled until Update swaps the two.
        Camera[] allCameras = Camera.allCameras;
        if (allCameras.Length != 2) {
            Debug.LogWarning("Found " + allCameras.Length + " cameras, expected a loading scene camera and a main scene camera");
        }
        for (int i = 0; i < allCameras.Length; i++) {
            if (allCameras[i] != loadingCamera) {
                mainCamera = allCameras[i];
                break;
            }
        }
        mainCamera.gameObject.SetActive(false);
    }

    private IEnumerator WaitForRingToLoad() {
        yield return new WaitUntil(() => ringLoadOp != null);
        yield return new WaitUntil(() => ringLoadOp.progress == SCENE_ACTIVATION_READY);
        
        ringLoadOp.allowSceneActivation = true;
        yield return ringLoadOp;
        
        ringLoaded = true;
    }

    /// <summary>
    /// Releases both scenes for activation at once instead of waiting for the intro animation.
    /// First it clears the backend delegate and disables the loading event system, the same steps
    /// LoadingAnimation performs.
    /// </summary>
    public void ActivateScenes() {
        BackendManager.instance.backendDelegate = null;
        eventSystemMgr.SetActive(false);
        ActivateMainRing();
        ActivateMainUI();
    }

    #endregion

    #region Wacky Loading

    // This is separate so MainRing assets can be loaded while waiting for a login response
	private void LoadMainRing() {
        // With activation off, the scene loads in the background while the intro plays.
        // WaitForRingToLoad later switches activation on.
        ringLoadOp = SceneManager.LoadSceneAsync("MainRing", LoadSceneMode.Additive);
		ringLoadOp.allowSceneActivation = false;
	}

	private void ActivateMainRing() {
        StartCoroutine(WaitForRingToLoad());
	}

	private void LoadMainUI() {
        uiLoadOp = SceneManager.LoadSceneAsync("MainGUI", LoadSceneMode.Additive);
		uiLoadOp.allowSceneActivation = false;
	}

	private void ActivateMainUI() {
        StartCoroutine(WaitForUIToLoad());
	}

    /// <summary>
    /// Starts both additive loads without activating them. ActivateScenes or the intro animation
    /// releases them.
    /// </summary>
    public void LoadScenes() {
        LoadMainRing();
        LoadMainUI();
    }

    #endregion

    /// <summary>
    /// This popup has no close button and does not close itself after a response. Any response
    /// opens the store page, so loading does not continue from this dialog.
    /// </summary>
    void IBackendDelegate.GameBelowMinVersion() {

		var terms = "LoadingScreen/VersionCheck/MinDetected";
		string translation = LocalizationManager.GetTermTranslation(terms);

		GenericPopup popup = GetGenericPopup();
		popup.closeAfterUserAction = false;
		popup.closeButton.gameObject.SetActive(false);
		popup.ShowDialog(translation, false, delegate (bool result) {
            GoToGameURL();
		});
	}

	void IBackendDelegate.GameBelowNewestVersion(BackendManager.BackendCallback<bool> callback) {
		
		var terms = "LoadingScreen/VersionCheck/MaxDetected";
		var translation = LocalizationManager.GetTermTranslation(terms);

		GenericPopup popup = GetGenericPopup();
		popup.closeAfterUserAction = false;
		// Accepting opens the store page and leaves the popup up. Declining passes true back to
		// the backend and destroys the popup so loading can go on.
		popup.ShowDialog(translation, true, delegate (bool result) {

            if (result) {
                GoToGameURL();
            } else {
                if (callback != null) {
                    callback.Invoke(true);
                }

                Destroy(popup.gameObject);
            }

		});
	}

	void IBackendDelegate.GameLinkedToDifferentPlatformId(BackendManager.BackendCallback<bool> callback) {
        throw new Exception("Deprecated");
	}

	void IBackendDelegate.ResetGame() {
		GameManager.instance.Relaunch();
	}

	void IBackendDelegate.AskForGamePlatformLogin(BackendManager.BackendCallback<bool> callback) {

        var signInTerm = "LoadingScreen/Linking/Signin";
        // Picks the iOS platform term on iPhone players and the other term everywhere else,
        // including the editor.
        var itemTerm = Application.platform == RuntimePlatform.IPhonePlayer ? "General/GameCenter" : "General/GooglePlay";

        string translation = LocalizationManager.GetTermTranslation (signInTerm);

        string itemTranslation = LocalizationManager.GetTermTranslation(itemTerm);
        // The sign-in text contains a {[PLATFORM]} placeholder, which is replaced with the
        // localized platform name.
        translation = translation.Replace("{[PLATFORM]}", itemTranslation);

		GetGenericPopup().ShowDialog(translation, true, delegate (bool result) {
			if (callback != null) {
				callback (result);
			}
		});

	}

    void ILoadingListener.LoginComplete() {
        // Each loading milestone adds its fixed share to nonSceneProgress, which Update reads
        // every frame.
        nonSceneProgress += loginProgressAmount;
    }

    void ILoadingListener.FriendsLoaded() {
        nonSceneProgress += friendsProgressAmount;
    }
    void ILoadingListener.CSVProcessed() {
        nonSceneProgress += csvProgressAmount;
    }
    void ILoadingListener.LiveEventsProcessed() {
        nonSceneProgress += liveEventProgressAmount;
    }
    void ILoadingListener.AssetsProcessed()
	{
        nonSceneProgress += assetProgressAmount;
	}
    void ILoadingListener.LanguageProcessed() {
        nonSceneProgress += languageProgressAmount;
    }
    /// <summary>
    /// This milestone adds no progress itself. It starts the two scene loads, whose progress Update
    /// then blends in.
    /// </summary>
    void ILoadingListener.ManagersProcessed() {
        Debug.Log("Managers done");
        LoadMainRing();
		LoadMainUI();
    }



    private void OnManagerAwoken() {
        // Added on every OnManagerAwoken event, so the manager share builds up in steps of 0.025.
        nonSceneProgress += 0.025f;
    }

    /// <summary>
    /// Total share reserved for non-scene work: 0.795 with the current constants. Update uses it to
    /// scale scene progress into what remains.
    /// </summary>
    private float NonSceneProgressPossible() {
        return loginProgressAmount + friendsProgressAmount + csvProgressAmount + liveEventProgressAmount + assetProgressAmount
            + languageProgressAmount + prewarmProgressAmount + managerProgressAmount + freebieProgressAmount;
    }


    /// <summary>
    /// Opens a store or site page only on Android, iPhone and the macOS editor; on other platforms
    /// nothing happens.
    /// </summary>
    void GoToGameURL() {
		
        if (Application.platform == RuntimePlatform.Android) {
            Application.OpenURL("https://play.google.com/store/apps/details?id=APP_PACKAGE_ID");
        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            Application.OpenURL("https://itunes.apple.com/app/idAPP_STORE_ID");
        } else if (Application.platform == RuntimePlatform.OSXEditor) {
            Application.OpenURL("http://www.studio.example");
        }
    }

	/// <summary>
	/// Each call creates a new popup under this object's Canvas without keeping world position. It
	/// is made the last sibling so it draws above the rest of the loading UI.
	/// </summary>
	public GenericPopup GetGenericPopup() {
		GenericPopup genericPopup = GameObject.Instantiate(genericPopupPrefab);
		genericPopup.transform.SetParent(this.GetComponent<Canvas>().transform, false);
		genericPopup.transform.SetAsLastSibling();
		return genericPopup;
	}


}
