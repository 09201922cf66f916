using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using IdleEngine.Models;
using IdleEngine.Modules;

/// <summary>
/// Daily check-in: the first check-in of a calendar day grants the next day of the reward
/// calendar ("daily_rewards" data). Missed days don't break the run; a run lasts at most
/// MaxDaysPassedForDailyReward days from its first check-in and MaxCheckinsForDailyReward
/// check-ins, then the next check-in starts again at day 1.
/// </summary>
public class DailyRewardManager : Singleton<DailyRewardManager>
{
    private const string kCheckins = "daily_reward_checkins";
    private const string kRunStart = "daily_reward_run_start";
    private const string kLastCheckin = "daily_reward_last_checkin";
    // The server's check-in currency; when the server reports it, a check-in needs
    // DailyCheckinCurrencyRequired of it.
    public const string CHECKIN_CURRENCY = "DC";

    public event Action<Boost, bool> OnAcceptBoost;

    private DailyRewardInformation rewards = new DailyRewardInformation();
    private int checkins;
    private DateTime? runStart;
    private DateTime? lastCheckin;
    private int? serverCheckinCurrency;
    private bool rewardsLoaded;
    private bool stateLoaded;

    protected override void Awake()
    {
        base.Awake();
        Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
    }

    /// <summary>
    /// Called once a save has loaded: reads the reward calendar (first time) and the check-in
    /// state of that save.
    /// </summary>
    public void LoadDailyRewards()
    {
        if (!rewardsLoaded)
        {
            CSVLoader.ReadCSVFromFile("daily_rewards", lineDict =>
            {
                int day = int.Parse(lineDict["day"], CultureInfo.InvariantCulture);
                DailyReward reward = new DailyReward(day, lineDict["major"] == "1" || lineDict["major"].ToLowerInvariant() == "true", Boost.FromCSVDict(lineDict, "boost."));
                if (rewards.Count == 0 || rewards[rewards.Count - 1][0].day != day)
                {
                    rewards.Add(new List<DailyReward>());
                }
                rewards[rewards.Count - 1].Add(reward);
            });
            rewardsLoaded = true;
        }

        if (Singleton<SaveManager>.instance.SaveState != null)
        {
            LoadFromSaveState(Singleton<SaveManager>.instance.SaveState);
        }
    }

    public void LoadFromSaveState(ISaveState saveState)
    {
        checkins = saveState.ValueOrDefault<int>(kCheckins, 0, "general");
        runStart = ParseDate(saveState.ValueOrDefault<string>(kRunStart, null, "general"));
        lastCheckin = ParseDate(saveState.ValueOrDefault<string>(kLastCheckin, null, "general"));
        stateLoaded = true;
    }

    public void SaveToSaveState(ISaveState saveState)
    {
        // Until a save's check-ins are read, there is nothing of ours to write over it.
        if (!stateLoaded)
        {
            return;
        }
        saveState.SetValue(kCheckins, checkins, "general");
        saveState.SetValue(kRunStart, FormatDate(runStart), "general");
        saveState.SetValue(kLastCheckin, FormatDate(lastCheckin), "general");
    }

    public void ServerInventoryLoaded(Dictionary<string, int> virtualCurrency)
    {
        int amount;
        serverCheckinCurrency = virtualCurrency.TryGetValue(CHECKIN_CURRENCY, out amount) ? amount : (int?)null;
    }

    public DailyRewardInformation Rewards()
    {
        return rewards;
    }

    public DailyRewardInformation MajorRewards()
    {
        DailyRewardInformation major = new DailyRewardInformation();
        for (int i = 0; i < rewards.Count; i++)
        {
            if (rewards[i][0].majorReward)
            {
                major.Add(rewards[i]);
            }
        }
        return major;
    }

    public bool CanShowDailyRewards()
    {
        return rewards.Count > 0;
    }

    public bool CanAcceptReward()
    {
        StartNewRunIfOver();
        if (CheckedInToday() || checkins >= MaxCheckins())
        {
            return false;
        }
        return !serverCheckinCurrency.HasValue || serverCheckinCurrency.Value >= Singleton<ConfigManager>.instance.DailyCheckinCurrencyRequired;
    }

    /// <summary>
    /// Checks in for today and hands each of the day's reward boosts to OnAcceptBoost on the next
    /// frame; the listener runs them. A second check-in the same day grants nothing.
    /// </summary>
    public void AcceptDailyReward()
    {
        if (!CanAcceptReward())
        {
            return;
        }

        List<DailyReward> todays = rewards[checkins];
        checkins++;
        lastCheckin = Today();
        if (!runStart.HasValue)
        {
            runStart = lastCheckin;
        }
        if (serverCheckinCurrency.HasValue)
        {
            serverCheckinCurrency -= Singleton<ConfigManager>.instance.DailyCheckinCurrencyRequired;
        }
        Singleton<SaveManager>.instance.Save(true);
        StartCoroutine(HandOutRewards(todays));
    }

    // The day's rewards go to OnAcceptBoost from the next frame on, as a server's answer to a
    // check-in comes after the call: the caller has opened its dialog by then, and stays
    // subscribed for every reward of the day.
    private IEnumerator HandOutRewards(List<DailyReward> todays)
    {
        yield return null;
        for (int i = 0; i < todays.Count; i++)
        {
            if (OnAcceptBoost != null)
            {
                OnAcceptBoost(new Boost(todays[i].boost), true);
            }
        }
    }

    /// <summary>
    /// Days of the run checked in before today; today's day number is this plus one.
    /// </summary>
    public int DaysCheckedIn()
    {
        StartNewRunIfOver();
        return CheckedInToday() ? checkins - 1 : checkins;
    }

    public List<DailyReward> RewardsForToday()
    {
        int index = DaysCheckedIn();
        return index < rewards.Count ? rewards[index] : new List<DailyReward>();
    }

    /// <summary>
    /// Days left before the current run ends.
    /// </summary>
    public int DaysUntilReset()
    {
        StartNewRunIfOver();
        int max = Singleton<ConfigManager>.instance.MaxDaysPassedForDailyReward;
        return runStart.HasValue ? Math.Max(0, max - (int)(Today() - runStart.Value).TotalDays) : max;
    }

    private int MaxCheckins()
    {
        return Math.Min(Singleton<ConfigManager>.instance.MaxCheckinsForDailyReward, rewards.Count);
    }

    private bool CheckedInToday()
    {
        return lastCheckin.HasValue && lastCheckin.Value == Today();
    }

    /// <summary>
    /// Once the run has lasted its maximum days or used all its check-ins (and today is not
    /// already collected), the next check-in starts a new run at day 1.
    /// </summary>
    private void StartNewRunIfOver()
    {
        if (!runStart.HasValue || CheckedInToday())
        {
            return;
        }
        if ((Today() - runStart.Value).TotalDays >= Singleton<ConfigManager>.instance.MaxDaysPassedForDailyReward || checkins >= MaxCheckins())
        {
            runStart = null;
            checkins = 0;
        }
    }

    private DateTime Today()
    {
        return Singleton<BackendManager>.instance.GetTime(false).Date;
    }

    private static string FormatDate(DateTime? date)
    {
        return date.HasValue ? date.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;
    }

    private static DateTime? ParseDate(string value)
    {
        return string.IsNullOrEmpty(value) ? (DateTime?)null : DateTime.ParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
