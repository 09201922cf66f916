/*
 * Reads one reward tier's name, rank range and currency amounts. The data may use short keys with
 * a nested reward object, or long keys flattened under a prefix such as "reward_tier0.".
 */
using UnityEngine;
using System.Collections.Generic;
using PlayFab.Json;
using System;

namespace IdleEngine.Models
{
	public class LiveEventRewardTier
	{
		public string name;
		public int minRank;
		public int maxRank;
		public Dictionary<string, double> rewards;

		public const string kName = "n";
		public const string kMinRank = "m";
		public const string kMaxRank = "x";
		public const string kRewards = "r";

		public LiveEventRewardTier(IDictionary<string, object> rewardTierDict, string prefix = "")
		{
			object obj;
            // The short key is tried first, and the prefix applies only to the long names.
            if (rewardTierDict.TryGetValue(kName, out obj) || rewardTierDict.TryGetValue(prefix + "name", out obj)) {
				name = obj as string;
            }
			if (rewardTierDict.TryGetValue(kMinRank, out obj) || rewardTierDict.TryGetValue(prefix + "min_rank", out obj)) {
				minRank = Convert.ToInt32(obj);
            }
			if (rewardTierDict.TryGetValue(kMaxRank, out obj) || rewardTierDict.TryGetValue(prefix + "max_rank", out obj)) {
				maxRank = Convert.ToInt32(obj);
            }

			rewards = new Dictionary<string, double>();
            // The nested "r" object maps each currency name directly to its amount.
            if (rewardTierDict.TryGetValue(kRewards, out obj)) {
				var rewardDict = obj as JsonObject;
				var keys = new List<string>(rewardDict.Keys);
				for (int i = 0; i < keys.Count; ++i) {
					var key = keys[i];
					rewards[key] = Convert.ToDouble(rewardDict[key]);
				}
			}
            else {
				int rewardIndex = 0;
                // In flattened form, "{prefix}rewards0.currency" pairs with
                // "{prefix}rewards0.amount", and reading stops at the first missing or empty
                // currency. The amount key must exist whenever its currency does, or the indexer
                // throws. A repeated currency overwrites the earlier amount.
                while (rewardTierDict.TryGetValue(string.Format("{0}rewards{1}.currency", prefix, rewardIndex), out obj) && !String.IsNullOrEmpty(obj as string)) {
					var amount = rewardTierDict[String.Format("{0}rewards{1}.amount", prefix, rewardIndex)];
					rewards[obj as string] = Convert.ToDouble(amount);
					++rewardIndex;
				}
			}
		}
	}
}
