/*
 * Holds a live event's settings, read from a dictionary that may use either one-letter keys or
 * long descriptive keys. UpdateInfo can run again to refresh the object. A scalar field changes
 * only when its key is present, but rewardTiers is rebuilt on every call. Reward tiers come either
 * from a nested array under "r" or from flattened "reward_tierN." keys. The term methods turn the
 * identifier into localization paths.
 */
using UnityEngine;
using System.Collections.Generic;
using PlayFab.Json;
using System;

namespace IdleEngine.Models
{
	public class LiveEventConfig
	{
		public double duration;
		public string identifier;
		public string name;
		public string description;
		public string eventPrefix;
		public string metric;
		public string cellIcon;
		public string icon;
		public int maxBotScore;
		public List<LiveEventRewardTier> rewardTiers;
		public List<string> opponentTypes;
		public List<string> bossRoster;

		/// <summary>
		/// Each short key is tried first, and the long name is checked only when the short key is
		/// absent.
		/// </summary>
		public const string kIdentifier = "i";
		public const string kName = "n";
		public const string kDescription = "d";
		public const string kEventPrefix = "p";
		public const string kMetric = "m";
		public const string kIcon = "c";
		public const string kCellIcon = "l";
		public const string kDuration = "u";
		public const string kRewardTiers = "r";
		public const string kMaxBotScore = "b";

		public LiveEventConfig(IDictionary<string, object> eventDict)
		{
			UpdateInfo(eventDict);
		}

		public void UpdateInfo(IDictionary<string, object> eventDict)
		{
			object obj;
			if (eventDict.TryGetValue(kIdentifier, out obj) || eventDict.TryGetValue("identifier", out obj)) {
				// Using "as string" leaves the field null when the stored value is not a string.
				identifier = obj as string;
			}
			if (eventDict.TryGetValue(kName, out obj) || eventDict.TryGetValue("name", out obj)) {
				name = obj as string;
			}
			if (eventDict.TryGetValue(kDescription, out obj) || eventDict.TryGetValue("description", out obj)) {
				description = obj as string;
			}
			if (eventDict.TryGetValue(kMetric, out obj) || eventDict.TryGetValue("metric", out obj)) {
				metric = obj as string;
			}
			if (eventDict.TryGetValue(kIcon, out obj) || eventDict.TryGetValue("icon", out obj)) {
				icon = obj as string;
			}
			if (eventDict.TryGetValue(kCellIcon, out obj) || eventDict.TryGetValue("cell_icon", out obj)) {
				cellIcon = obj as string;
			}
			if (eventDict.TryGetValue(kEventPrefix, out obj) || eventDict.TryGetValue("prefix", out obj)) {
				eventPrefix = obj as string;
			}
			if (eventDict.TryGetValue(kDuration, out obj) || eventDict.TryGetValue("duration", out obj)) {
				duration = Convert.ToDouble(obj);
			}
			if (eventDict.TryGetValue(kMaxBotScore, out obj) || eventDict.TryGetValue("max_bot_score", out obj)) {
				maxBotScore = Convert.ToInt32(obj);
			}

			// A new list on every call keeps tiers from an earlier update from lingering.
			rewardTiers = new List<LiveEventRewardTier>();
            if (eventDict.TryGetValue(kRewardTiers, out obj)) {
				var rewardTierList = obj as JsonArray;
				// Each array element is its own object, so its tier is built with an empty prefix
				// and reads unprefixed keys.
				for (int i = 0; i < rewardTierList.Count; ++i)
					rewardTiers.Add(new LiveEventRewardTier(rewardTierList[i] as JsonObject, String.Empty));
			}
            else {
				int tierIndex = 0;
                // Reading stops at the first missing or empty tier name. If reward_tier0.name and
                // reward_tier1.name exist but reward_tier2.name does not, there are two tiers.
                // Tier 1 then reads keys such as "reward_tier1.min_rank".
                while (eventDict.TryGetValue(String.Format("reward_tier{0}.name", tierIndex), out obj) && !String.IsNullOrEmpty(obj as string)) {
					rewardTiers.Add(new LiveEventRewardTier(eventDict, String.Format("reward_tier{0}.", tierIndex)));
					++tierIndex;
				}
			}

			// The value is split on commas with no trimming, so "a,b" gives ["a", "b"]. When the
			// key is absent, the field keeps its earlier value.
			if (eventDict.TryGetValue("opponent_types", out obj) && !String.IsNullOrEmpty(obj as string))
				opponentTypes = new List<string>((obj as string).Split(new char[]{','}));

			if (eventDict.TryGetValue("boss_roster", out obj) && !String.IsNullOrEmpty(obj as string))
				bossRoster = new List<string>((obj as string).Split(new char[]{','}));
		}

		public string GetNameTerm()
		{
			return "Config/LiveEvents/Name/" + identifier;
		}

		public string GetDescriptionTerm()
		{
			return "Config/LiveEvents/Description/" + identifier;
		}

		public string GetLongDescriptionTerm()
		{
			return "Config/LiveEvents/LongDescription/" + identifier;
		}
	}
}
