/*
 * Holds one player's score and tags in a live event. Server data gives tags as an array of
 * "name=value" strings. The save form round-trips through ToSaveDict and UpdateFromSaveDict,
 * storing tags as a nested dictionary and the player id under "playerId".
 */
using UnityEngine;
using System.Collections.Generic;
using PlayFab.Json;
using System;
using IdleEngine.Modules;

namespace IdleEngine.Models
{
	public class LiveEventEntry
	{
		public string playerId;

		public Dictionary<string, string> tags;
		public double score;

#region Tags
		public const string kTags = "t";
		public string GetTag(string tagName)
		{
			// Returns null when there are no tags or the tag is absent.
			string tag = null;
			if (tags != null)
			{
				tags.TryGetValue(tagName, out tag);
			}

			return tag;
		}
#endregion

#region Initialization
		public const string kScore = "s";
		public const string kIdentifier = "i";

		public LiveEventEntry(){}

		public LiveEventEntry(string playerId, IDictionary<string, object> entryData)
		{
			this.playerId = playerId;
            UpdateEntry(entryData);
		}

		public void UpdateEntry(IDictionary<string, object> entryData)
		{
			// The score key is required, and the indexer throws when it is missing.
			score = Convert.ToDouble(entryData[kScore]);

			object tagsValue;
			// Tags are replaced only when the key is present; otherwise the earlier tags stay.
			if (entryData.TryGetValue(kTags, out tagsValue))
			{
				var tagList = tagsValue as JsonArray;
				tags = new Dictionary<string, string>();
				for (int i = 0; i < tagList.Count; ++i)
				{
					// The string is split at the first '=' only, so "team=a=b" gives "team" and
					// "a=b". Strings with no '=' are skipped, and a repeated name overwrites the
					// earlier one.
					var tagPair = (tagList[i] as string).Split(new char[] { '=' }, 2);
					if (tagPair.Length == 2)
						tags[tagPair[0]] = tagPair[1];
				}
			}
		}

        public Dictionary<string, object> ToSaveDict () {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict[kScore] = score;
            // An empty tag dictionary is written even when tags is null, so the kTags key is
            // always present for UpdateFromSaveDict.
            Dictionary<string, object> tagsDict = new Dictionary<string, object>();
            if (tags != null) {
                var tagKeys = new List<string>(tags.Keys);
                for (int i = 0; i < tagKeys.Count; ++i) {
                    string key = tagKeys[i];
                    tagsDict[key] = tags[key];
                }
            }
            dict[kTags] = tagsDict;
            dict["playerId"] = playerId;
            return dict;
        }
        public void UpdateFromSaveDict (IDictionary<string, object> entryDict) {
            playerId = entryDict["playerId"] as string;
            score = Convert.ToDouble(entryDict[kScore]);
            // Tags are always reset here, so a saved entry with no usable tag dictionary loads
            // with empty tags rather than null.
            tags = new Dictionary<string, string>();
            var tagsDict = entryDict[kTags] as IDictionary<string, object>;
            if (tagsDict != null) {
                var tagKeys = new List<string>(tagsDict.Keys);
                for (int i = 0; i < tagKeys.Count; ++i) {
                    string key = tagKeys[i];
                    tags[key] = tagsDict[key] as string;
                }
            }
        }
#endregion
	}
}
