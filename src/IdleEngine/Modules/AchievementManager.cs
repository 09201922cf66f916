/*
 * Keeps numeric records by id and the achievements read from the achievements data file, and
 * attains an achievement once its record reaches the amount. A save loads in two stages:
 * LoadFromSaveState restores records, attained flags, play time, install date and launch count,
 * then LoadFinished checks every achievement. SetRecord and UpdateRecord raise OnRecordChanged and
 * then check the achievements on that record, a check skipped while a save is loading. Update adds
 * unscaled frame time to the play time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using IdleEngine.Models;
using UnityEngine;

namespace IdleEngine.Modules
{
    /// <summary>
    /// Keeps the player's records (counts the game reports: stages, prestiges, purchases, ...),
    /// the install date, launches and play time, and attains each achievement once its record
    /// reaches the target, paying its reward once.
    /// </summary>
    public class AchievementManager : Singleton<AchievementManager>, ICSVLoadingManager
    {
        /// <summary>
        /// Keys in the save's general bucket; renaming one makes values already saved under it read
        /// back as their defaults.
        /// </summary>
        private const string kRecords = "records";
        private const string kAttained = "achievements_attained";
        private const string kSecondsPlayed = "seconds_played";
        private const string kInstallDate = "install_date";
        private const string kLaunchCount = "launch_count";

        public event Action<Achievement> OnAchievementAttained;
        public event Action<string, double> OnRecordChanged;

        public DateTime installDate { get; protected set; }
        public int launchCount { get; protected set; }

        /// <summary>
        /// A record that was never set reads as 0 through GetRecord.
        /// </summary>
        private Dictionary<string, double> records = new Dictionary<string, double>();
        private List<Achievement> achievements = new List<Achievement>();
        private double secondsPlayed;

        protected override void Awake()
        {
            base.Awake();
            // Now serves as the install date until a save load replaces it.
            installDate = DateTime.UtcNow;
        }

        public IEnumerator LoadData()
        {
            // The list is rebuilt so reading the data again does not add every achievement twice.
            achievements = new List<Achievement>();
            yield return CSVLoader.ReadCSVFromFileRoutine("achievements", lineDict =>
            {
                // Amounts are parsed with the invariant culture; an empty reward_amount means no
                // reward, while an empty record_amount throws.
                achievements.Add(new Achievement(lineDict["identifier"], lineDict["type"], lineDict["record_id"],
                    double.Parse(lineDict["record_amount"], CultureInfo.InvariantCulture),
                    lineDict["reward_currency"],
                    string.IsNullOrEmpty(lineDict["reward_amount"]) ? 0d : double.Parse(lineDict["reward_amount"], CultureInfo.InvariantCulture),
                    lineDict["ios_id"], lineDict["gp_id"]));
            });
        }

        public void AttachSaveListeners()
        {
            Singleton<SaveManager>.instance.OnSaveStateLoadStarted += LoadFromSaveState;
            Singleton<SaveManager>.instance.OnSaveStateLoadFinished += LoadFinished;
            Singleton<SaveManager>.instance.OnSaveStateSaveStarted += SaveToSaveState;
        }

        public void LoadFromSaveState(ISaveState saveState)
        {
            Dictionary<string, double> saved = saveState.ValueOrDefault<Dictionary<string, double>>(kRecords, null, "general");
            // Copied into a new dictionary, so later SetRecord calls do not write into the
            // dictionary the save state handed back.
            records = saved != null ? new Dictionary<string, double>(saved) : new Dictionary<string, double>();

            List<object> attained = saveState.ValueOrDefault<List<object>>(kAttained, null, "general");
            for (int i = 0; i < achievements.Count; i++)
            {
                // Every flag is overwritten: achievements missing from the saved list, or all of
                // them when there is no list, become unattained.
                achievements[i].Attained = attained != null && attained.Contains(achievements[i].Identifier);
            }

            secondsPlayed = saveState.ValueOrDefault<double>(kSecondsPlayed, 0d, "general");

            // A save without an install date is a first launch.
            string install = saveState.ValueOrDefault<string>(kInstallDate, null, "general");
            // The date is saved as a round-trip "O" string; it is parsed keeping its kind and
            // converted to UTC, and with no saved date the backend's current time is used.
            installDate = string.IsNullOrEmpty(install) ? Singleton<BackendManager>.instance.GetTime() : DateTime.Parse(install, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();

            // Each load counts as one launch: a saved count of 4 becomes 5.
            launchCount = saveState.ValueOrDefault<int>(kLaunchCount, 0, "general") + 1;
        }

        public void LoadFinished(ISaveState saveState)
        {
            // Pays any achievement whose record was reached but not yet paid (e.g. one added to
            // the data after the record was made).
            CheckAchievements(null, true);
        }

        public void SaveToSaveState(ISaveState saveState)
        {
            saveState.SetValue(kRecords, records, "general");
            List<string> attained = new List<string>();
            for (int i = 0; i < achievements.Count; i++)
            {
                if (achievements[i].Attained)
                {
                    attained.Add(achievements[i].Identifier);
                }
            }
            saveState.SetValue(kAttained, attained, "general");
            saveState.SetValue(kSecondsPlayed, secondsPlayed, "general");
            // The "O" format keeps the full date, time and kind, so the parse on load gives back
            // the same moment.
            saveState.SetValue(kInstallDate, installDate.ToString("O", CultureInfo.InvariantCulture), "general");
            saveState.SetValue(kLaunchCount, launchCount, "general");
        }

        private void Update()
        {
            // Unscaled time, so play time still grows while the game's time scale is slowed or set
            // to 0.
            secondsPlayed += Time.unscaledDeltaTime;
        }

        public double GetSecondsPlayed()
        {
            return secondsPlayed;
        }

        public double GetRecord(string recordId)
        {
            double value;
            // TryGetValue leaves value at 0 when the record is missing.
            records.TryGetValue(recordId, out value);
            return value;
        }

        public void SetRecord(string recordId, double value)
        {
            records[recordId] = value;
            // Listeners hear the new value before achievements are checked.
            if (OnRecordChanged != null)
            {
                OnRecordChanged(recordId, value);
            }
            CheckAchievements(recordId);
        }

        /// <summary>
        /// Adds delta to the record and returns its new value.
        /// </summary>
        public double UpdateRecord(string recordId, double delta)
        {
            // Record 7 with delta 3 is stored and returned as 10.
            double value = GetRecord(recordId) + delta;
            SetRecord(recordId, value);
            return value;
        }

        public List<Achievement> GetAchievementsByType(string type)
        {
            // A new list each call, matching the type exactly.
            return achievements.FindAll(a => a.Type == type);
        }

        /// <summary>
        /// Sends every attained achievement to the signed-in platform (Game Center / Google Play).
        /// </summary>
        public void ReportAllPlatformAchievements()
        {
            // Without a signed-in platform user nothing is reported.
            if (!Social.localUser.authenticated)
            {
                return;
            }

            for (int i = 0; i < achievements.Count; i++)
            {
                Achievement achievement = achievements[i];
                // Android uses the Google Play id and every other platform the iOS id; an empty id
                // skips the achievement.
                string platformId = Application.platform == RuntimePlatform.Android ? achievement.GooglePlayId : achievement.IosId;
                if (achievement.Attained && !string.IsNullOrEmpty(platformId))
                {
                    // 100 reports the achievement as complete; the callback ignores the result, so
                    // a failed report is not retried here.
                    Social.ReportProgress(platformId, 100.0, success => { });
                }
            }
        }

        /// <summary>
        /// Attains the achievements on recordId (all of them when null) that reached their target.
        /// </summary>
        private void CheckAchievements(string recordId, bool loadFinished = false)
        {
            // While a save loads, attained flags are not known yet; LoadFinished checks them all.
            if (!loadFinished && Singleton<SaveManager>.instance.IsLoading)
            {
                return;
            }

            for (int i = 0; i < achievements.Count; i++)
            {
                Achievement achievement = achievements[i];
                // Achievements already attained are skipped, so each reward is paid once; with a
                // record id only that record's achievements are looked at.
                if (achievement.Attained || (recordId != null && achievement.RecordId != recordId))
                {
                    continue;
                }
                // Reaching the amount counts: an amount of 10 is attained at a record of exactly
                // 10.
                if (GetRecord(achievement.RecordId) >= achievement.RecordAmount)
                {
                    achievement.Attained = true;
                    // A reward is paid only with a currency and an amount above 0.
                    if (!string.IsNullOrEmpty(achievement.RewardCurrency) && achievement.RewardAmount > 0)
                    {
                        Singleton<InventoryManager>.instance.ChangeInventory(achievement.RewardCurrency, achievement.RewardAmount);
                    }
                    if (OnAchievementAttained != null)
                    {
                        OnAchievementAttained(achievement);
                    }
                }
            }
        }
    }
}
