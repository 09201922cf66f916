using System;
using System.Collections.Generic;
using PlayFab.ClientModels;
using UnityEngine;

namespace IdleEngine.Modules
{
    /// <summary>
    /// One row of the friend list as the server gives it. Status codes: "t" a request to the
    /// player, "y" the player's request waiting, "f" a friend who can be sent a gift, "a" a friend
    /// already sent one within the cooldown, "s" a suggested player.
    /// </summary>
    public class FriendData
    {
        public const string kId = "id";
        public const string kStatus = "status";
        public const string kTags = "tags";
        public const string kGiftSent = "gift_sent";
        public const string kGiftReceived = "gift_received";

        public string friendId;
        public string status;
        // The friend's public info (name, combatant_type, stage, signature_move).
        public Dictionary<string, string> tags;
        public FriendInfo friendInfo;
        public Sprite profilePhoto;
        public DateTime giftSentTime;
        public bool giftReceived;

        public FriendData(IDictionary<string, object> data)
        {
            friendId = data[kId] as string;
            status = data[kStatus] as string;

            object obj;
            tags = new Dictionary<string, string>();
            if (data.TryGetValue(kTags, out obj) && obj is IDictionary<string, object>)
            {
                foreach (var pair in (IDictionary<string, object>)obj)
                {
                    tags[pair.Key] = Convert.ToString(pair.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            if (data.TryGetValue(kGiftSent, out obj) && obj is string)
            {
                giftSentTime = IdleEngine.Models.LiveEvent.ParseTime(obj);
            }
            giftReceived = data.TryGetValue(kGiftReceived, out obj) && Convert.ToBoolean(obj);
        }
    }
}
