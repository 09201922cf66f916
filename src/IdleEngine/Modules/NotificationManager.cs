using System;
using System.Collections.Generic;
using IdleEngine.Models;
using UnityEngine;

namespace IdleEngine.Modules
{
    /// <summary>
    /// Local notifications. There is no device here: permission is the player's answer kept in
    /// PlayerPrefs, and scheduling keeps records of what would be shown when. The game schedules
    /// them when it goes to the background and cancels them when it comes back.
    /// </summary>
    public class NotificationManager : Singleton<NotificationManager>
    {
        public enum NotificationId
        {
            Spinner,
            StarterPack,
            StarterPackEnding,
            LiveEventStarting,
            LiveEventSignupClosing,
            LiveEventEnding,
            LiveEventEnded,
            FreePacksAvailable,
            BundleAvailable,
            BundleExpiring,
            PerkPointsFull,
        }

        public struct ScheduledNotification
        {
            public NotificationId id;
            public DateTime fireTimeUtc;
        }

        private const string kEnabledPref = "NotificationsEnabled";

        public List<ScheduledNotification> Scheduled { get; } = new List<ScheduledNotification>();

        /// <summary>
        /// True once it is known which notification, if any, opened the app.
        /// </summary>
        public bool isClickedNotificationIdValid { get; protected set; }

        private NotificationId? clickedNotification;

        protected override void Awake()
        {
            base.Awake();
            // No device launched the app from a notification, so this is settled at once.
            isClickedNotificationIdValid = true;
        }

        /// <summary>
        /// The notification that opened the app, once; null when none did.
        /// </summary>
        public NotificationId? GetClickedNotification()
        {
            NotificationId? id = clickedNotification;
            clickedNotification = null;
            return id;
        }

        public bool NotificationsEnabled()
        {
            return PlayerPrefs.GetInt(kEnabledPref, 0) == 1;
        }

        public void RegisterForNotifications()
        {
            PlayerPrefs.SetInt(kEnabledPref, 1);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Records a notification, moved into the allowed local hours (NotificationMinHour to
        /// NotificationMaxHour).
        /// </summary>
        public void ScheduleNotification(NotificationId id, DateTime fireTimeUtc)
        {
            DateTime local = fireTimeUtc.ToLocalTime();
            int minHour = Singleton<ConfigManager>.instance.NotificationMinHour;
            int maxHour = Singleton<ConfigManager>.instance.NotificationMaxHour;
            if (local.Hour < minHour)
            {
                local = local.Date.AddHours(minHour);
            }
            else if (local.Hour >= maxHour)
            {
                local = local.Date.AddDays(1).AddHours(minHour);
            }
            Scheduled.Add(new ScheduledNotification { id = id, fireTimeUtc = local.ToUniversalTime() });
        }

        public void CancelAllNotifications()
        {
            Scheduled.Clear();
        }

        private void OnApplicationPause(bool paused)
        {
            CancelAllNotifications();
            if (paused && NotificationsEnabled())
            {
                ScheduleGameNotifications();
            }
        }

        /// <summary>
        /// When the next free pack recharges, and when the TV (jeritron) cash boost runs out.
        /// </summary>
        private void ScheduleGameNotifications()
        {
            DateTime now = Singleton<BackendManager>.instance.GetTime();

            List<DateTime> unlockTimes = Singleton<RechargingCardManager>.instance.UnlockTimes();
            DateTime? nextPack = null;
            for (int i = 0; i < unlockTimes.Count; i++)
            {
                if (unlockTimes[i] > now && (!nextPack.HasValue || unlockTimes[i] < nextPack.Value))
                {
                    nextPack = unlockTimes[i];
                }
            }
            if (nextPack.HasValue)
            {
                ScheduleNotification(NotificationId.FreePacksAvailable, nextPack.Value);
            }

            Boost jeritron = Singleton<BoostManager>.instance.GetRunningBoost(JeritronDialog.BoostCategory, JeritronDialog.BoostId, "bonus_knockout_cash");
            if (jeritron != null && jeritron.TimeRemaining() > 0)
            {
                ScheduleNotification(NotificationId.Spinner, now.AddSeconds(jeritron.TimeRemaining()));
            }
        }
    }
}
