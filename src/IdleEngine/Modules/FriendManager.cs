/*
 * Keeps the player's friend rows in allFriends and changes them through cloud-script calls, all of
 * which go through CallServer. CallServer fails at once with "Not logged in" when the backend is
 * not logged in; otherwise it turns script errors and transport errors into the onError string.
 * Changes to one row raise OnFriendInfoUpdated with that id, and changes to the whole list raise
 * OnFriendListUpdated. Gift cooldowns are settled only in UpdateGiftStatuses, which runs after a
 * load and after each refresh and turns "a" rows back into "f".
 */
using System;
using System.Collections.Generic;
using IdleEngine.Models;
using PlayFab;
using PlayFab.ClientModels;

namespace IdleEngine.Modules
{
    /// <summary>
    /// The player's friends as kept on the server (cloud-script calls), friend requests and the
    /// daily gift: a friend can be sent one gift per cooldown, and a received gift runs the gift
    /// boost.
    /// </summary>
    public class FriendManager : Singleton<FriendManager>
    {
        private const string kGetFriends = "getFriends";
        private const string kAddFriendByCode = "addFriendByCode";
        private const string kAddFriend = "addFriend";
        private const string kAcceptFriend = "acceptFriend";
        private const string kRemoveFriend = "removeFriend";
        private const string kSendGift = "sendFriendGift";
        private const string kAcceptGift = "acceptFriendGift";
        private const string kGiftBoostCategory = "friend_gift";

        /// <summary>
        /// In seconds, as added to giftSentTime in UpdateGiftStatuses; with 86400, a gift sent at
        /// 10:00 can be sent again from 10:00 the next day, but only once a load or refresh has
        /// run.
        /// </summary>
        public float friendGiftCooldown;
        /// <summary>
        /// Template copied for each accepted gift; the copy gets its own category and identifier,
        /// and the template itself is never run.
        /// </summary>
        public Boost friendGiftBoost;

        /// <summary>
        /// Keyed by friendId and replaced by a new dictionary on each refresh, so a reference held
        /// from before a refresh keeps the old rows.
        /// </summary>
        public Dictionary<string, FriendData> allFriends = new Dictionary<string, FriendData>();

        public event Action<bool> OnFriendListUpdated;
        public event Action<string> OnFriendInfoUpdated;

        /// <summary>
        /// The code other players type to add this player: the player's server id.
        /// </summary>
        public string friendCode
        {
            get { return Singleton<BackendManager>.instance.playfabID; }
        }

        /// <summary>
        /// Called once the save has loaded; gifts whose cooldown ran out while away can be sent
        /// again.
        /// </summary>
        public void GameLoaded()
        {
            // Cooldowns are settled before listeners hear of the list, so they see rows already
            // back at "f".
            UpdateGiftStatuses();
            ListUpdated(true);
        }

        public void Refresh()
        {
            GetFriendData(null);
        }

        public void GetFriendData(Action<bool> callback)
        {
            CallServer(kGetFriends, null, result =>
            {
                // A new dictionary rather than a cleared one, so rows missing from the answer drop
                // out; when two rows share an id, the later one wins.
                allFriends = new Dictionary<string, FriendData>();
                // The function result is read as a list of row dictionaries, each built into a
                // FriendData.
                var list = result as IList<object>;
                for (int i = 0; i < list.Count; i++)
                {
                    var data = new FriendData(list[i] as IDictionary<string, object>);
                    allFriends[data.friendId] = data;
                }
                UpdateGiftStatuses();
                ListUpdated(true);
                if (callback != null) callback(true);
            }, error =>
            {
                // On failure allFriends keeps its previous rows; only the listeners and the
                // callback hear of it.
                ListUpdated(false);
                if (callback != null) callback(false);
            });
        }

        public int FriendCount()
        {
            int count = 0;
            foreach (FriendData data in allFriends.Values)
            {
                // Counts friends whether or not their gift is on cooldown; requests ("t", "y") and
                // suggestions ("s") are not counted.
                if (data.status == "f" || data.status == "a") count++;
            }
            return count;
        }

        /// <summary>
        /// onError gets null when the request was sent, or the reason it failed.
        /// </summary>
        public void AddFriendByFriendCode(string code, Action<string> onError)
        {
            // The code is trimmed before it is sent; onError is called directly, so callers must
            // pass one.
            CallServer(kAddFriendByCode, new Dictionary<string, string> { { "code", code.Trim() } }, result =>
            {
                Refresh();
                // Success is reported as soon as the server accepts the code, before the Refresh
                // it starts has answered.
                onError(null);
            }, onError);
        }

        /// <summary>
        /// Sends a request to a suggested player; the row shows as waiting until the server
        /// answers, and goes back to suggested if it fails.
        /// </summary>
        public void QueueAddFriend(FriendData friend)
        {
            // The row shows as waiting before the server answers; on success it stays "y" and no
            // refresh is made.
            friend.status = "y";
            InfoUpdated(friend.friendId);
            CallServer(kAddFriend, IdParameter(friend.friendId), result => { }, error =>
            {
                friend.status = "s";
                InfoUpdated(friend.friendId);
            });
        }

        public void AcceptFriend(string friendId, Action<bool> callback)
        {
            CallServer(kAcceptFriend, IdParameter(friendId), result =>
            {
                FriendData friend;
                // When the id is not among the rows, nothing local changes, but the callback still
                // gets true.
                if (allFriends.TryGetValue(friendId, out friend))
                {
                    friend.status = "f";
                    InfoUpdated(friendId);
                }
                if (callback != null) callback(true);
            }, error =>
            {
                if (callback != null) callback(false);
            });
        }

        public void RemoveFriend(string friendId, Action<bool> callback)
        {
            CallServer(kRemoveFriend, IdParameter(friendId), result =>
            {
                // The row is removed locally without a refresh.
                allFriends.Remove(friendId);
                ListUpdated(true);
                if (callback != null) callback(true);
            }, error =>
            {
                if (callback != null) callback(false);
            });
        }

        public bool BoostAvailable(string friendId)
        {
            FriendData friend;
            return allFriends.TryGetValue(friendId, out friend) && friend.giftReceived;
        }

        public void SendBoostToFriend(string friendId)
        {
            FriendData friend;
            if (!allFriends.TryGetValue(friendId, out friend) || friend.status != "f")
            {
                return;
            }

            // The row turns "a" only on success; on error it stays "f" and can be tried again.
            CallServer(kSendGift, IdParameter(friendId), result =>
            {
                friend.status = "a";
                // Stamped with the backend clock, the same clock UpdateGiftStatuses compares
                // against.
                friend.giftSentTime = Singleton<BackendManager>.instance.GetTime();
                InfoUpdated(friendId);
            }, error => { });
        }

        /// <summary>
        /// Runs the gift boost for this friend's gift (one boost per friend, kept across saves)
        /// once the server has taken the gift.
        /// </summary>
        public void AcceptBoost(string friendId)
        {
            if (!BoostAvailable(friendId))
            {
                return;
            }

            CallServer(kAcceptGift, IdParameter(friendId), result =>
            {
                // Looks the row up again instead of using a captured one, so a refresh in between
                // clears the flag on the new row.
                allFriends[friendId].giftReceived = false;
                // Category and Identifier (the friend's id) tell this friend's boost apart from
                // those of other friends; SafeAddSavableBoost keeps it in the save.
                Boost boost = new Boost(friendGiftBoost);
                boost.Category = kGiftBoostCategory;
                boost.Identifier = friendId;
                Singleton<BoostManager>.instance.RunBoost(boost);
                Singleton<GameManager>.instance.SafeAddSavableBoost(boost);
                InfoUpdated(friendId);
            }, error => { });
        }

        private void UpdateGiftStatuses()
        {
            DateTime now = Singleton<BackendManager>.instance.GetTime();
            foreach (FriendData friend in allFriends.Values)
            {
                // With a cooldown of 3600, a gift sent at 12:00 is settled back to "f" by any call
                // at 13:00 or later.
                if (friend.status == "a" && now >= friend.giftSentTime.AddSeconds(friendGiftCooldown))
                {
                    friend.status = "f";
                }
            }
        }

        private static Dictionary<string, string> IdParameter(string friendId)
        {
            return new Dictionary<string, string> { { "id", friendId } };
        }

        private void CallServer(string function, Dictionary<string, string> parameters, Action<object> onSuccess, Action<string> onError)
        {
            BackendManager backend = Singleton<BackendManager>.instance;
            // onError runs synchronously here, before the method returns.
            if (!backend.loggedIn)
            {
                onError("Not logged in");
                return;
            }

            PlayFabClientAPI.ExecuteCloudScript(new ExecuteCloudScriptRequest
            {
                FunctionName = function,
                FunctionParameter = parameters,
            }, result =>
            {
                // A true answer from CheckCloudscriptError means the script failed, and the caller
                // gets only "<function> failed".
                if (backend.CheckCloudscriptError(function, result))
                {
                    onError(function + " failed");
                }
                else
                {
                    onSuccess(result.FunctionResult);
                }
            }, error =>
            {
                TLDebug.Log("ERROR in " + function + ": " + error.ErrorMessage);
                onError(error.ErrorMessage);
            });
        }

        private void ListUpdated(bool success)
        {
            if (OnFriendListUpdated != null) OnFriendListUpdated(success);
        }

        private void InfoUpdated(string friendId)
        {
            if (OnFriendInfoUpdated != null) OnFriendInfoUpdated(friendId);
        }
    }
}
