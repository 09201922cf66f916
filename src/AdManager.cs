using IdleEngine.Modules;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdManager : Singleton<AdManager> {

    public bool verboseLogging = false;

    public Action adOpenedCallback;	
    public Action adStartedCallback;	
    public Action adEndedCallback;	
    public Action adClosedCallback;
    public Action<bool> availabilityChangedCallback;
    public Action<string, string, int> adWatchedCallback;

    public Action offersOpenedCallback;
    public Action offersClosedCallback;
    public Action<int> offerRedeemedCallback;

    // note the rate limit is 3 ads per hour
    private const int AD_RATE_LIMIT = 3;

    // used to reference the events passed to this script from gameloop, 
    // so that if the watch ad button is used, then these events can be kept in the list of callbacks,
    // but only for events called this instance of the game loop
    public Action oppListenerClosedCallback;
    public Action<string, string, int> oppListenerWatchedCallback;

    /// <summary>
    /// Keeps at most one opportunity listener pair attached: the new callbacks are added before the
    /// previous pair is removed, so re-registering the same delegates leaves exactly one copy
    /// subscribed rather than none.
    /// </summary>
    public void RegisterAdOpportunityListener(Action closedCallback, Action<string, string, int> watchedCallback)
	{
        adClosedCallback += closedCallback;
        if (oppListenerClosedCallback != null) {
            adClosedCallback -= oppListenerClosedCallback;
        }
        oppListenerClosedCallback = closedCallback;

        adWatchedCallback += watchedCallback;
        if (oppListenerWatchedCallback != null) {
            adWatchedCallback -= oppListenerWatchedCallback;
        }
        oppListenerWatchedCallback = watchedCallback;
	}

    /// <summary>
    /// Removes the given callbacks even if they are not the tracked pair; the tracked fields are
    /// cleared only when they match, so a later register will not try to remove them again.
    /// </summary>
    public void UnregisterAdOpportunityListener(Action closedCallback, Action<string, string, int> watchedCallback)
	{
        adClosedCallback -= closedCallback;
        adWatchedCallback -= watchedCallback;

        if (closedCallback == oppListenerClosedCallback) {
            oppListenerClosedCallback = null;
        }
        if (watchedCallback == oppListenerWatchedCallback) {
            oppListenerWatchedCallback = null;
        }
	}

	void OnEnable ()
	{
		// Ads
		IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
		IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
		IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;		
		IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;		
		IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;		
		IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;	
		IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
		
		// Offers
        IronSourceEvents.onOfferwallOpenedEvent += OfferwallOpenedEvent;		
		IronSourceEvents.onOfferwallClosedEvent += OfferwallClosedEvent;
		IronSourceEvents.onOfferwallShowFailedEvent += OfferwallShowFailedEvent;		
		IronSourceEvents.onOfferwallAdCreditedEvent += OfferwallAdCreditedEvent;		
		IronSourceEvents.onGetOfferwallCreditsFailedEvent += GetOfferwallCreditsFailedEvent;	

        // Interstitials
        Tapdaq.TDCallbacks.TapdaqConfigLoaded += OnTapdaqConfigLoaded;
	}

	void OnDisable()
	{		
		// Ads
		IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
		IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
		IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChangedEvent;		
		IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoAdStartedEvent;		
		IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoAdEndedEvent;		
		IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;	
		IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;
		
		// Offers
        IronSourceEvents.onOfferwallOpenedEvent -= OfferwallOpenedEvent;		
		IronSourceEvents.onOfferwallClosedEvent -= OfferwallClosedEvent;
		IronSourceEvents.onOfferwallShowFailedEvent -= OfferwallShowFailedEvent;		
		IronSourceEvents.onOfferwallAdCreditedEvent -= OfferwallAdCreditedEvent;		
		IronSourceEvents.onGetOfferwallCreditsFailedEvent -= GetOfferwallCreditsFailedEvent;

        // Interstitials
        Tapdaq.TDCallbacks.TapdaqConfigLoaded -= OnTapdaqConfigLoaded;
	}

	void OnApplicationPause(bool isPaused) 
	{
		IronSource.Agent.onApplicationPause(isPaused);
	}

    public void initTaqdaq()
    {
        Tapdaq.AdManager.Init();
    }	

	public void initIronSourceWithAppKeyAndUserId(string appKey, string uniqueUserID)
	{
		// SDK init
        IronSource.Agent.setUserId(uniqueUserID);
        IronSource.Agent.init (appKey);
        IronSource.Agent.shouldTrackNetworkState(true);
		// Client-side callbacks make the SDK raise the rewarded and credited events handled below
		// in the app.
		IronSourceConfig.Instance.setClientSideCallbacks(true);
	}

 
	/************* RewardedVideo AdInfo Delegates *************/	
	
    /**
     * Invoked when the RewardedVideo ad view has opened.
     * Your Activity will lose focus. Please avoid performing heavy 
     * tasks till the video ad will be closed.
     */
	void RewardedVideoAdOpenedEvent()
	{
        if(verboseLogging) TLDebug.Log("Ad Opened");
        if (adOpenedCallback != null) {
            adOpenedCallback();
        }
	}

    /**
     * Invoked when the RewardedVideo ad view is about to be closed.
     * Your activity will now regain its focus.
     */
	void RewardedVideoAdClosedEvent()
	{
        if(verboseLogging) TLDebug.Log("Ad Closed");
        if (adClosedCallback != null) {
            adClosedCallback();
        }
	}

    /**
     * Invoked when there is a change in the ad availability status.
     */	
    void RewardedVideoAvailabilityChangedEvent(bool available)
	{
        if(verboseLogging) TLDebug.Log("Ad available: " + (available ? "yes" : "no"));
        if (availabilityChangedCallback != null) {
            availabilityChangedCallback(available);
        }
	}

    /**
     * Invoked when the video ad starts playing.
     */
    void RewardedVideoAdStartedEvent()
	{
        if(verboseLogging) TLDebug.Log("Ad started");
        if (adStartedCallback != null) {
            adStartedCallback();
        }
	}

    /**
     * Invoked when the video ad finishes playing.
     * Restores the portrait screen orientation.
     */
    void RewardedVideoAdEndedEvent()
	{
        // Forces portrait after every video so the game returns upright regardless of the
        // orientation the ad used.
        Screen.orientation = ScreenOrientation.Portrait;
        if(verboseLogging) TLDebug.Log("Ad ended");
        if (adEndedCallback != null) {
            adEndedCallback();
        }
	}
   
    /**
     * Invoked when the user completed the video and should be rewarded. 
     * If using server-to-server callbacks you may ignore this events and wait for the callback from the  ironSource server.
     * 
     * @param IronSourcePlacement - the Placement the user completed a video from.
     */	
	void RewardedVideoAdRewardedEvent(IronSourcePlacement placement)
	{
        string placementName = placement.getPlacementName();
        string rewardName = placement.getRewardName();
        int rewardAmount = placement.getRewardAmount();
        if(verboseLogging) TLDebug.Log ("Ad rewarded: " + placementName + " (" + rewardAmount + " " + rewardName + ")");
        // Counted only on the rewarded event, so videos that are closed or fail without a reward
        // do not raise the lifetime count.
        Singleton<AnalyticsManager>.instance.AddToProfileAttribute("Lifetime Ads Viewed", 1);
        if (adWatchedCallback != null) {
            adWatchedCallback(placementName, rewardName, rewardAmount);
        }
	}

    /**
     * Invoked when the Rewarded Video failed to show
     * @param IronSourceError - An object which represents the reason of showFailed
     */    
    void RewardedVideoAdShowFailedEvent(IronSourceError error)
	{
		if(verboseLogging) TLDebug.Log("Ad show failed: " + error.getErrorCode() + " - " + error.getDescription());
		// A failed show is reported to listeners as a close, so anything waiting on
		// adClosedCallback is released even though no ad played.
		RewardedVideoAdClosedEvent();
	}

 
	/************* OfferWall AdInfo Delegates *************/	

    /**
     * Invoked when the Offer Wall ad view has opened.
     * Your Activity will lose focus.
     */
    void OfferwallOpenedEvent()
	{
        if(verboseLogging) TLDebug.Log("Offer wall opened");
        if (offersOpenedCallback != null) {
            offersOpenedCallback();
        }
	}

    /**
     * Invoked when the Offer Wall failed to show
     * @param IronSourceError - An object which represents the reason of showFailed
     */	
    void OfferwallShowFailedEvent(IronSourceError error)
	{
		if(verboseLogging) TLDebug.Log("Show offer wall error: " + error.getErrorCode() + " - " + error.getDescription());
	}
	
	/** 
	 * Invoked each time the user completes an Offer.
	 * Award the user with the credit amount corresponding to the value of the ‘credits’ 
	 * parameter.
	 * @param creditInfo - includes:
	 * 						credits - The number of credits the user has earned.
	 * 						totalCredits - The total number of credits made (including multiplications) 
     *                      totalCreditsFlag - true if there are still credits that have not been credited 
     */
    void OfferwallAdCreditedEvent(Dictionary<string, object> dict)
	{
        Debug.Log("I got OfferwallAdCreditedEvent, current credits = " + dict["credits"] + "totalCredits = " + dict["totalCredits"]);
        if (offerRedeemedCallback != null) {
            // The credits value is cast to string before parsing, so a boxed number of another
            // type throws an InvalidCastException, and a non-numeric string throws
            // FormatException; a missing key throws KeyNotFoundException.
            offerRedeemedCallback(int.Parse((string)dict["credits"]));
        }
	}

    /**
     * Invoked when the getOfferwallCredits returns an error
     * @param IronSourceError - An object which represents the reason of getOfferwallCredits error
     */   
    void GetOfferwallCreditsFailedEvent(IronSourceError error)
	{
		if(verboseLogging) TLDebug.Log("Get offer wall credits error: " + error.getErrorCode() + " - " + error.getDescription());
	}


   /**
     * Invoked when the Offer Wall display closed
     */
	void OfferwallClosedEvent()
	{
        if(verboseLogging) TLDebug.Log("Offer wall closed");
        if (offersClosedCallback != null) {
            offersClosedCallback();
        }
	}


 
 	/** Rewarded Videos ***/

    /**
     * Used to check if a rewarded video is ready
     * @return Boolean - true if at least one premium video is available
     */
    public bool isVideoAdReady()
    {
	    return IronSource.Agent.isRewardedVideoAvailable();
	}

    /**
     * Used to check if a rewarded video placement is capped
     * @param placementName the name of the placement to check
     * @return Boolean - true if the placement is capped
     */
    public bool isVideoPlacementCapped(string placementName = null)
    {
        return IronSource.Agent.isRewardedVideoPlacementCapped(placementName);
    }

    /**
     * Used to check if we think we can show an ad
     * @param placementName placement name (optional)
     * @return bool whether we should think we can show an ad
     */
    public bool canShowVideoAd(string placementName = null)
    {
        // check if a premium ad is ready
        if (!isVideoAdReady()) {
            return false;
        }

        // check if the specified placement is capped
        if (placementName != null && isVideoPlacementCapped(placementName)) {
            return false;
        }

        return true;
    }

    /**
     * Used to show an ad
     * @param placementName placement name (optional)
     * return True or False dependent on if the ad is shown
     */
    public bool showVideoAd(string placementName = null)
    {
        TLDebug.Log("Attempting to show a video ad");
        // Readiness is checked without the placement, so a capped placement is not rejected here;
        // it is still passed to the show call below.
        if (canShowVideoAd(null)) {
            if (placementName == null) {
		        IronSource.Agent.showRewardedVideo();
            } else {
		        IronSource.Agent.showRewardedVideo(placementName);
            }
            return true;
        }

        // Only distinguishes ready from not ready for logging; when the ad is ready this branch is
        // not reached through a capped check, so the capped message is logged only if readiness
        // changed between the two calls.
        if (isVideoAdReady()) {
    	    TLDebug.Log("Video placement is capped");
        } else {
    	    TLDebug.Log("Video ad isn't ready");
        }

	   	return false;
    }	

    /**** Offers ***/
	
    /**
     * Used to check if an offer wall ad is ready
     * @return Boolean - true if at least one ad is available
     */   
    public bool isOfferwallReady()
    {
        return IronSource.Agent.isOfferwallAvailable();
    }

    /**
     * Used to check if we think we can show an offer
     * @return bool whether we think we can show the offer wall
     */
    public bool canShowOfferwall() {
        // check that the offer wall is ready
        if (!isOfferwallReady()) {
            return false;
        }

        return true;
    }

    /**
     * Used to show the offer wall
     * return True or False dependent on if the offer is shown
     */
    public bool showOfferwall()
    {
        TLDebug.Log("Attempting to show offer wall");
        if (canShowOfferwall()) {
            IronSource.Agent.showOfferwall();
            return true;
        }

        TLDebug.Log("Offer wall isn't ready");
		return false;
    }	

    /**
     * Manually check to see if offer wall credits are available
     */
    public void checkForOfferwallCredits()
    {
        IronSource.Agent.getOfferwallCredits();
    }	

    // Tapdaq starts here

    private bool CanShowInterstitial() {
        // Interstitials need the guide finished and an even launch count; the default of 1 means
        // an unset counter counts as odd, so nothing shows before the first config load is
        // recorded.
        return (
            Singleton<GuideManager>.instance.HasGuideFinished() &&
            PlayerPrefs.GetInt("tapdaq_launch_count", 1) % 2 == 0
        );
    }

    private void OnTapdaqConfigLoaded() {
        PlayerPrefs.SetInt("tapdaq_launch_count", PlayerPrefs.GetInt("tapdaq_launch_count", 0) + 1);
        // The counter is incremented first, so on the very first config load the stored count
        // becomes 1 and no interstitial is loaded; loading happens on launches 2, 4, 6 and so on.
        if (CanShowInterstitial()) {
            Tapdaq.AdManager.LoadInterstitialWithTag("main_menu");
        }
    }

    public void ShowTapDaqInterstitial()
    {
        if (CanShowInterstitial()) {
            if (Tapdaq.AdManager.IsInterstitialReadyWithTag("main_menu")) {
                Tapdaq.AdManager.ShowInterstitial("main_menu");
            }
        }
    }

    /// <summary>
    /// Lets availability listeners be driven without the SDK, using the same path as a real
    /// availability change.
    /// </summary>
    public void SimulateAdAvailablitity(bool available) {
        if (availabilityChangedCallback != null) {
            availabilityChangedCallback(available);
        }
    }
}
