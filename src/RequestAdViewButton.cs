using System;
using UnityEngine;
using UnityEngine.UI;
using IdleEngine.Modules;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// MonoBehaviour placed on Buttons that exist within a dialog which communicate with AdManager to load and display rewarded video ads.
/// </summary>
[RequireComponent(typeof(Button))]
public class RequestAdViewButton : MonoBehaviour
{
    Button _button;

    /// <summary>
    /// Called when the ad has closed. If the ad was successfully watched the parameter will be true, otherwise false.
    /// </summary>
    public Action<bool> AdViewComplete;

    /// <summary>
    /// True if the ad was successfully watched (rewarded), otherwise this field will be false.
    /// </summary>
    bool adWatched;

    /// <summary>
    /// True if the ad is currently being actively viewed.
    /// </summary>
    bool adOpen = false;

    /// <summary>
    /// For analytics - "Drone", "Spinner", etc.
    /// </summary>
    [Tooltip("For analytics - \"Drone\", \"Spinner\", etc.")]
    [SerializeField]
    private string source;

    /// <summary>
    /// A record of when the ad as started. 
    /// </summary>
    DateTime adStartTime;

    /// <summary>
    /// Called whenever an ad is started, before it has actually run.
    /// </summary>
    public Action OnAdStarted;

    /// <summary>
    /// Holds the number of consecutive ads watched (need to reset before reentering project).
    /// </summary>
    public int consecutiveAdsWatched { get; private set; }

    /// <summary>
    /// If enabled this component will automatically call `RequestAd()` when the button is clicked.
    /// </summary>
    [SerializeField]
    private bool autoRegisterOnClick = true;

    /// <summary>
    /// If true, this component will use OnAdAvailiabilityChanged to set the interactability of the Button.
    /// Turn this off if you'll be using another system to enable or disable the button.
    /// </summary>
    [NonSerialized]
    public bool updateInteractabilityOnAvailabilityChanged = true;

    /// <summary>
    /// True if an ad is playable.
    /// </summary>
    public bool adAvailable { get; protected set; }

    void Awake()
    {
        // Cache button
        _button = GetComponent<Button>();

        // Immediately set to un-interactable so the user sees most recent availability
        _button.interactable = false; 
    }

    void Start()
    {
        // If autoRegister is active, register click callback for RequestAd
        if (autoRegisterOnClick)
        {
            // Added in Start so it is added only once, even if the object is enabled again later.
            _button.onClick.AddListener(RequestAd);
        }

        // Register for availablility updates
        AdManager.instance.availabilityChangedCallback += OnAdAvailiabilityChanged;

        RefreshAvailability();
    }

	
    void OnEnable()
    {
        if (!adOpen)
        {
            // The count resets on each enable unless an ad is playing, which can disable and
            // re-enable the dialog.
            consecutiveAdsWatched = 0;
            RefreshAvailability();
        }
    }

    void OnDestroy()
    {
        // Unregister from availability updates
        AdManager.instance.availabilityChangedCallback -= OnAdAvailiabilityChanged;
    }


    /// <summary>
    /// Updates interactability of the button. This is what allows the button to know that there's a loaded ad to play.
    /// </summary>
    /// <param name="available">If set to <c>true</c> available.</param>
    void OnAdAvailiabilityChanged(bool available)
    {
        adAvailable = available;

        if (updateInteractabilityOnAvailabilityChanged)
            _button.interactable = available && !adOpen;
    }

    /// <summary>
    /// Refreshs the button's interactiblity based on the availibility of an add.
    /// </summary>
    public void RefreshAvailability()
    {
        // Sets both the cached flag and interactability from a direct query, ignoring adOpen and
        // the update flag.
        _button.interactable = adAvailable = AdManager.instance.canShowVideoAd();
    }

    /// <summary>
    /// Call to show an ad.
    /// </summary>
    public void RequestAd()
    {
        // A disabled component ignores requests, including clicks while it is off.
        if (!enabled)
            return;

        _button.interactable = false;
        adWatched = false;
        // These are set before the ad is shown so callbacks that run at once find the right state.
        adOpen = true;

        // Prep logging
        adStartTime = DateTime.Now;

        // Subscribe to callback before its time to request ad
        AdManager.instance.RegisterAdOpportunityListener(AdClosed, AdWatched);

        // Let GameController handle the request and show of the ad.
        GameController.instance.ShowAd();
        
        // fire event.
        if (OnAdStarted != null)
        {
            OnAdStarted();
        }

        AnalyticsManager.instance.TagEvent("Video Ad Started", new Dictionary<string, object>()
        {
            { "Source", source },
            { "Consecutive Watch Count", consecutiveAdsWatched }
        });
    }

    /// <summary>
    /// Fires after the AdController tries to present the ad (successful or not). Shortly after this call there should be an availabilty update for the add.
    /// </summary>
    IEnumerator _AdClosed()
    {
        // Delay for 0.1s to give GameController a chance to call AdWatched
        yield return new WaitForSeconds(0.1f);

        // Clean up events
        adOpen = false;
        // Removed only after the wait, so a late AdWatched still reaches this object.
        AdManager.instance.UnregisterAdOpportunityListener(AdClosed, AdWatched);

        AnalyticsManager.instance.TagEvent("Video Ad Completed", new Dictionary<string, object>()
        {
            { "Source", source },
            { "Completed", adWatched },
            { "Watched Duration", (DateTime.Now - adStartTime).TotalSeconds }
        });
        
        if (AdViewComplete != null)
        {
            // Listeners get the result after the analytics event, with true only if a reward
            // arrived.
            AdViewComplete(adWatched);
        }

        if (updateInteractabilityOnAvailabilityChanged)
        {
            RefreshAvailability();
        }
    }

    /// <summary>
    /// Fires after the AdController tries to present the ad (successful or not). Shortly after this call there should be an availabilty update for the add.
    /// </summary>
    void AdClosed()
    {
        // Needs this object to be active; a coroutine cannot start on an inactive object.
        StartCoroutine(_AdClosed());
    }

    /// <summary>
    /// Fires after an ad is successfully watched.
    /// </summary>
    void AdWatched(string placement, string currency, int amount)
    {
        adWatched = true;
        GenericDialog gd = GetComponentInParent<GenericDialog>();
        if (gd != null)
        {
            // A rewarded view keeps the parent dialog from closing itself on idle.
            gd.closeAfterIdle = false;
        }
    }
}
