// Stand-in for the PlayFab SDK's client request/result models (PlayFab.ClientModels).
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public enum UserDataPermission
    {
        Private,
        Public
    }

    public class UserDataRecord
    {
        public DateTime LastUpdated;
        public UserDataPermission? Permission;
        public string Value;
    }

    public class UserGoogleInfo
    {
        public string GoogleId;
    }

    public class UserGameCenterInfo
    {
        public string GameCenterId;
    }

    public class UserAccountInfo
    {
        public UserGameCenterInfo GameCenterInfo;
        public UserGoogleInfo GoogleInfo;
    }

    public enum CountryCode
    {
        /// <summary>
        /// Only five country codes exist here, while the SDK's enum lists every ISO country, so a
        /// location outside these cannot be represented.
        /// </summary>
        CA, DE, FR, GB, US
    }

    public class LocationModel
    {
        public CountryCode? CountryCode;
    }

    public class PlayerProfileModel
    {
        public List<LocationModel> Locations;
    }

    public class PlayerProfileViewConstraints
    {
        public bool ShowLocations;
    }

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetUserAccountInfo;
        public bool GetTitleData;
        public bool GetUserData;
        public bool GetUserVirtualCurrency;
        public bool GetPlayerProfile;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public UserAccountInfo AccountInfo;
        public Dictionary<string, string> TitleData;
        public Dictionary<string, UserDataRecord> UserData;
        public Dictionary<string, int> UserVirtualCurrency;
        public PlayerProfileModel PlayerProfile;
    }

    public class LoginWithCustomIDRequest
    {
        public string TitleId;
        public bool? CreateAccount;
        public string CustomId;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class LoginWithGoogleAccountRequest
    {
        public string TitleId;
        public bool? CreateAccount;
        public string ServerAuthCode;
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    /// <summary>
    /// Carries just the id and the combined-info payload. The SDK's result also has fields such as
    /// SessionTicket and NewlyCreated, which are absent here.
    /// </summary>
    public class LoginResult
    {
        public string PlayFabId;
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class LinkCustomIDRequest
    {
        public string CustomId;
        public bool? ForceLink;
    }

    public class LinkCustomIDResult
    {
    }

    public class LinkGoogleAccountRequest
    {
        public string ServerAuthCode;
        public bool? ForceLink;
    }

    public class LinkGoogleAccountResult
    {
    }

    public class LinkFacebookAccountRequest
    {
        public string AccessToken;
    }

    public class LinkFacebookAccountResult
    {
    }

    public class UserFacebookInfo
    {
        public string FullName;
    }

    public class FriendInfo
    {
        public UserFacebookInfo FacebookInfo;
    }

    public class GetPlayerProfileRequest
    {
        public string PlayFabId;
        public PlayerProfileViewConstraints ProfileConstraints;
    }

    public class GetPlayerProfileResult
    {
        public PlayerProfileModel PlayerProfile;
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public List<string> KeysToRemove;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult
    {
    }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
    }

    public class ScriptExecutionError
    {
        public string Message;
        public string StackTrace;
    }

    public class LogStatement
    {
        public string Level;
        public string Message;
    }

    public class ExecuteCloudScriptResult
    {
        public object FunctionResult;
        public ScriptExecutionError Error;
        public List<LogStatement> Logs;
    }
}
