// Stand-in for the ironSource ads SDK: no ad or offer wall is ever available; showing one reports a failure through its event.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IronSourceError
{
    private readonly int _code;
    private readonly string _description;

    public IronSourceError(int errorCode, string errorDescription)
    {
        _code = errorCode;
        _description = errorDescription;
    }

    public int getErrorCode()
    {
        return _code;
    }

    public string getDescription()
    {
        return _description;
    }

    public override string ToString()
    {
        return _code + " : " + _description;
    }
}

public class IronSourcePlacement
{
    private readonly string _placementName;
    private readonly string _rewardName;
    private readonly int _rewardAmount;

    public IronSourcePlacement(string placementName, string rewardName, int rewardAmount)
    {
        _placementName = placementName;
        _rewardName = rewardName;
        _rewardAmount = rewardAmount;
    }

    public string getPlacementName()
    {
        return _placementName;
    }

    public string getRewardName()
    {
        return _rewardName;
    }

    public int getRewardAmount()
    {
        return _rewardAmount;
    }
}

public static class IronSourceEvents
{
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static event Action onRewardedVideoAdStartedEvent;
    public static event Action onRewardedVideoAdEndedEvent;
    public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

    public static event Action onOfferwallOpenedEvent;
    public static event Action onOfferwallClosedEvent;
    public static event Action<IronSourceError> onOfferwallShowFailedEvent;
    public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
    public static event Action<IronSourceError> onGetOfferwallCreditsFailedEvent;

    internal static void RewardedVideoAdShowFailed(IronSourceError error)
    {
        onRewardedVideoAdShowFailedEvent?.Invoke(error);
    }

    internal static void OfferwallShowFailed(IronSourceError error)
    {
        onOfferwallShowFailedEvent?.Invoke(error);
    }

    internal static void GetOfferwallCreditsFailed(IronSourceError error)
    {
        onGetOfferwallCreditsFailedEvent?.Invoke(error);
    }
}

public class IronSourceConfig
{
    public static IronSourceConfig Instance { get; } = new IronSourceConfig();

    public void setClientSideCallbacks(bool status)
    {
    }
}

public class IronSource
{
    // The SDK's codes for "no ads to show" and "offer wall not available".
    private const int NoAdsToShow = 509;
    private const int OfferwallNotAvailable = 1020;

    public static IronSource Agent { get; } = new IronSource();

    /// <summary>
    /// Only logs a line, and the app key is ignored. Nothing loads, so this stub raises only the
    /// three failure events, never the availability, opened, closed or rewarded ones.
    /// </summary>
    public void init(string appKey)
    {
        Debug.Log("ironSource: initialised; no ads are available here.");
    }

    public void setUserId(string userId)
    {
    }

    public void shouldTrackNetworkState(bool track)
    {
    }

    public void onApplicationPause(bool isPaused)
    {
    }

    public bool isRewardedVideoAvailable()
    {
        return false;
    }

    /// <summary>
    /// Always false here; the SDK answers true once a placement has reached its cap.
    /// </summary>
    public bool isRewardedVideoPlacementCapped(string placementName)
    {
        return false;
    }

    public void showRewardedVideo()
    {
        IronSourceEvents.RewardedVideoAdShowFailed(new IronSourceError(NoAdsToShow, "No ads to show"));
    }

    /// <summary>
    /// The placement name is ignored; the SDK would show the ad set up for that placement.
    /// </summary>
    public void showRewardedVideo(string placementName)
    {
        showRewardedVideo();
    }

    public bool isOfferwallAvailable()
    {
        return false;
    }

    public void showOfferwall()
    {
        IronSourceEvents.OfferwallShowFailed(new IronSourceError(OfferwallNotAvailable, "Offerwall is not available"));
    }

    public void getOfferwallCredits()
    {
        IronSourceEvents.GetOfferwallCreditsFailed(new IronSourceError(OfferwallNotAvailable, "Offerwall is not available"));
    }
}
