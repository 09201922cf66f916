using System;
using System.Collections.Generic;
using System.Globalization;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	/// <summary>
	/// One scheduled live event: it can be joined between start and end, and a joined player then
	/// has config.duration seconds to score. The leaderboard holds the player's entry and the
	/// other entries of the player's bucket, ranked by score.
	/// </summary>
	public class LiveEvent
	{
		public const string kEventId = "id";
		public const string kStart = "start";
		public const string kEnd = "end";

		public string eventIdentifier;
		public LiveEventConfig config;
		public DateTime start;
		public DateTime end;

		public DateTime joinTime;
		public string skillPrefix;
		public bool collected;

		public LiveEventEntry playerEntry;
		public int playerRank;
		public List<LiveEventEntry> leaderboard = new List<LiveEventEntry>();

		public LiveEvent(IDictionary<string, object> eventDict)
		{
			UpdateInfo(eventDict);
		}

		public void UpdateInfo(IDictionary<string, object> eventDict)
		{
			if (config == null)
			{
				config = new LiveEventConfig(eventDict);
			}
			else
			{
				config.UpdateInfo(eventDict);
			}
			// The id names this run of the event; config.identifier names its kind (terms, art).
			eventIdentifier = eventDict[kEventId] as string;
			start = ParseTime(eventDict[kStart]);
			end = ParseTime(eventDict[kEnd]);
		}

		public static DateTime ParseTime(object value)
		{
			return DateTime.Parse(value as string, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
		}

		public bool HasJoined()
		{
			return playerEntry != null;
		}

		/// <summary>
		/// Joinable window: from start up to (not including) end.
		/// </summary>
		public bool IsActive()
		{
			DateTime now = BackendManager.instance.GetTime();
			return start <= now && now < end;
		}

		/// <summary>
		/// Seconds of play left once joined (join time plus duration); before joining, the seconds
		/// left to join.
		/// </summary>
		public double TimeLeft()
		{
			DateTime now = BackendManager.instance.GetTime();
			if (HasJoined())
			{
				return joinTime.AddSeconds(config.duration).Subtract(now).TotalSeconds;
			}
			return end.Subtract(now).TotalSeconds;
		}

		/// <summary>
		/// Sorts the leaderboard by score, highest first (the player ahead of equal scores), and
		/// sets the player's rank from it.
		/// </summary>
		public void UpdateRanks()
		{
			leaderboard.Sort((a, b) =>
			{
				int result = b.score.CompareTo(a.score);
				if (result != 0) return result;
				if (a == playerEntry) return -1;
				if (b == playerEntry) return 1;
				return 0;
			});
			playerRank = leaderboard.IndexOf(playerEntry) + 1;
		}

		/// <summary>
		/// The tier whose rank range holds the player's rank, or null when none does.
		/// </summary>
		public LiveEventRewardTier GetCurrentRewardTier()
		{
			if (!HasJoined())
			{
				return null;
			}
			for (int i = 0; i < config.rewardTiers.Count; i++)
			{
				LiveEventRewardTier tier = config.rewardTiers[i];
				if (playerRank >= tier.minRank && playerRank <= tier.maxRank)
				{
					return tier;
				}
			}
			return null;
		}

		/// <summary>
		/// The bucket holds as many entries as the lowest rank any tier pays.
		/// </summary>
		public int BucketSize()
		{
			int size = 1;
			for (int i = 0; i < config.rewardTiers.Count; i++)
			{
				size = Math.Max(size, config.rewardTiers[i].maxRank);
			}
			return size;
		}
	}
}
