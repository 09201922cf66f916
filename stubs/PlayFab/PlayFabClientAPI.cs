// Stand-in for the PlayFab client SDK (PlayFab): an in-process server keeping its state in files in the persistent folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using PlayFab.ClientModels;
using PlayFab.Json;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId;
    }

    public enum PlayFabErrorCode
    {
        Unknown,
        ServiceUnavailable,
        NotAuthenticated,
        AccountNotFound,
        InvalidGoogleToken,
        InvalidFacebookToken,
        LinkedAccountAlreadyClaimed,
        CloudScriptNotFound
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
    }

    /// <summary>
    /// Each call finishes synchronously and runs its callback before it returns. The SDK sends an
    /// HTTP request and runs the callback later.
    /// </summary>
    public static class PlayFabClientAPI
    {
        // Files in the persistent folder: the local player's id, its user data, the title data and the friend rows.
        private const string PlayerFile = "playfab-player.txt";
        private const string UserDataFile = "playfab-userdata.json";
        private const string TitleDataFile = "playfab-titledata.json";
        private const string FriendsFile = "playfab-friends.json";

        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions { IncludeFields = true };

        private static string _playFabId;

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // The request's CustomId and TitleId are ignored. The one id file in the persistent
            // folder is the only account, where PlayFab keys the account on the custom id.
            string path = FilePath(PlayerFile);
            if (!File.Exists(path))
            {
                if (request.CreateAccount != true)
                {
                    Fail(errorCallback, PlayFabErrorCode.AccountNotFound, "User not found");
                    return;
                }
                File.WriteAllText(path, Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant());
            }
            _playFabId = File.ReadAllText(path).Trim();

            GetPlayerCombinedInfoRequestParams info = request.InfoRequestParameters;
            LoginResult result = new LoginResult { PlayFabId = _playFabId };
            if (info != null)
            {
                result.InfoResultPayload = new GetPlayerCombinedInfoResultPayload
                {
                    AccountInfo = info.GetUserAccountInfo ? new UserAccountInfo() : null,
                    TitleData = info.GetTitleData ? ReadFile<Dictionary<string, string>>(TitleDataFile) : null,
                    UserData = info.GetUserData ? ReadFile<Dictionary<string, UserDataRecord>>(UserDataFile) : null,
                    // No virtual currencies are defined on this server.
                    UserVirtualCurrency = info.GetUserVirtualCurrency ? new Dictionary<string, int>() : null,
                    PlayerProfile = info.GetPlayerProfile ? NewProfile() : null
                };
            }
            resultCallback?.Invoke(result);
        }

        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Fail(errorCallback, PlayFabErrorCode.InvalidGoogleToken, "Google sign-in is not available");
        }

        public static void LinkCustomID(LinkCustomIDRequest request, Action<LinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // The custom id is neither stored nor checked against other accounts. The SDK can
            // answer LinkedAccountAlreadyClaimed here.
            if (CheckLoggedIn(errorCallback))
            {
                resultCallback?.Invoke(new LinkCustomIDResult());
            }
        }

        public static void LinkGoogleAccount(LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Fail(errorCallback, PlayFabErrorCode.InvalidGoogleToken, "Google sign-in is not available");
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Fail(errorCallback, PlayFabErrorCode.InvalidFacebookToken, "Facebook sign-in is not available");
        }

        public static void GetPlayerProfile(GetPlayerProfileRequest request, Action<GetPlayerProfileResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (!CheckLoggedIn(errorCallback))
            {
                return;
            }
            // Only the local player exists on this server.
            if (request.PlayFabId != null && request.PlayFabId != _playFabId)
            {
                Fail(errorCallback, PlayFabErrorCode.AccountNotFound, "User not found");
                return;
            }
            resultCallback?.Invoke(new GetPlayerProfileResult { PlayerProfile = NewProfile() });
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (!CheckLoggedIn(errorCallback))
            {
                return;
            }
            Dictionary<string, UserDataRecord> data = ReadFile<Dictionary<string, UserDataRecord>>(UserDataFile);
            if (request.Data != null)
            {
                foreach (KeyValuePair<string, string> pair in request.Data)
                {
                    data[pair.Key] = new UserDataRecord
                    {
                        Value = pair.Value,
                        LastUpdated = DateTime.UtcNow,
                        Permission = request.Permission ?? UserDataPermission.Private
                    };
                }
            }
            if (request.KeysToRemove != null)
            {
                foreach (string key in request.KeysToRemove)
                {
                    data.Remove(key);
                }
            }
            File.WriteAllText(FilePath(UserDataFile), JsonSerializer.Serialize(data, _jsonOptions));
            resultCallback?.Invoke(new UpdateUserDataResult());
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            if (!CheckLoggedIn(errorCallback))
            {
                return;
            }
            // No other player signs in here: no other event players, and the friend rows are the
            // ones kept in the friends file (none unless it was written).
            switch (request.FunctionName)
            {
                case "getFriends":
                    resultCallback?.Invoke(new ExecuteCloudScriptResult { FunctionResult = ReadFriends() });
                    break;
                case "getLiveEventLeaderboard":
                    resultCallback?.Invoke(new ExecuteCloudScriptResult { FunctionResult = new JsonObject() });
                    break;
                case "acceptFriend":
                case "removeFriend":
                case "sendFriendGift":
                case "acceptFriendGift":
                    ChangeFriend(request, resultCallback, errorCallback);
                    break;
                case "addFriendByCode":
                case "addFriend":
                    Fail(errorCallback, PlayFabErrorCode.AccountNotFound, "User not found");
                    break;
                case "sendPushNotif":
                    Fail(errorCallback, PlayFabErrorCode.ServiceUnavailable, "Push notifications are not available");
                    break;
                // An unknown name fails through errorCallback. PlayFab reports a missing function,
                // and errors thrown by a script, as a successful call whose result has Error set.
                default:
                    Fail(errorCallback, PlayFabErrorCode.CloudScriptNotFound, "No function named " + request.FunctionName + " was found to execute");
                    break;
            }
        }

        // A friend row: id, status ("t" asks the player, "f" friend, "a" gift sent), tags, gift_sent
        // (time), gift_received. A call about a row that is not there, or not in the state the call
        // needs, fails; otherwise it answers with the row.
        private static void ChangeFriend(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            JsonArray friends = ReadFriends();
            string id = null;
            (request.FunctionParameter as IDictionary<string, string>)?.TryGetValue("id", out id);
            JsonObject row = friends.Find(f => (f as JsonObject)?["id"] as string == id) as JsonObject;
            object status = row == null ? null : row.GetValueOrDefault("status");
            switch (request.FunctionName)
            {
                case "acceptFriend" when "t".Equals(status):
                    row["status"] = "f";
                    break;
                case "removeFriend" when row != null:
                    friends.Remove(row);
                    break;
                case "sendFriendGift" when "f".Equals(status) || "a".Equals(status):
                    row["status"] = "a";
                    row["gift_sent"] = DateTime.UtcNow.ToString("o");
                    break;
                case "acceptFriendGift" when true.Equals(row?.GetValueOrDefault("gift_received")):
                    row["gift_received"] = false;
                    break;
                default:
                    Fail(errorCallback, PlayFabErrorCode.AccountNotFound, "User not found");
                    return;
            }
            File.WriteAllText(FilePath(FriendsFile), PlayFabSimpleJson.SerializeObject(friends));
            resultCallback?.Invoke(new ExecuteCloudScriptResult { FunctionResult = row });
        }

        private static JsonArray ReadFriends()
        {
            string path = FilePath(FriendsFile);
            return File.Exists(path) ? PlayFabSimpleJson.DeserializeObject(File.ReadAllText(path)) as JsonArray : new JsonArray();
        }

        private static PlayerProfileModel NewProfile()
        {
            // No location is known for the local player.
            return new PlayerProfileModel { Locations = new List<LocationModel>() };
        }

        private static bool CheckLoggedIn(Action<PlayFabError> errorCallback)
        {
            // The SDK throws an exception when a client call is made before login. This stub
            // reports NotAuthenticated through errorCallback instead.
            if (_playFabId == null)
            {
                Fail(errorCallback, PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                return false;
            }
            return true;
        }

        private static void Fail(Action<PlayFabError> errorCallback, PlayFabErrorCode code, string message)
        {
            errorCallback?.Invoke(new PlayFabError { Error = code, ErrorMessage = message });
        }

        private static string FilePath(string name)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            return Path.Combine(Application.persistentDataPath, name);
        }

        private static T ReadFile<T>(string name) where T : new()
        {
            string path = FilePath(name);
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), _jsonOptions) : new T();
        }
    }
}
