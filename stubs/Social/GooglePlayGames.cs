// Stand-in for the Google Play Games plugin: the player is never signed in, so no server auth code is given.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public enum CommonStatusCodes
    {
        Success = 0,
        SignInRequired = 4,
        NetworkError = 7,
        Error = 13
    }

    public class PlayGamesClientConfiguration
    {
        public IEnumerable<string> Scopes { get; private set; }

        private PlayGamesClientConfiguration(IEnumerable<string> scopes)
        {
            Scopes = scopes;
        }

        public class Builder
        {
            private readonly List<string> _scopes = new List<string>();

            public Builder AddOauthScope(string scope)
            {
                _scopes.Add(scope);
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration(_scopes.ToArray());
            }
        }
    }
}

namespace GooglePlayGames
{
    // A social platform on which nobody is signed in (as the engine's local one).
    public class PlayGamesPlatform : Local
    {
        private static PlayGamesPlatform _instance;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => _instance ?? (_instance = new PlayGamesPlatform());

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            _instance = new PlayGamesPlatform();
        }

        // Makes this the platform behind UnityEngine.Social.
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        // The plugin's id when no player is signed in.
        public string GetUserId()
        {
            return "0";
        }

        public void GetServerAuthCode(Action<CommonStatusCodes, string> callback)
        {
            callback(CommonStatusCodes.SignInRequired, null);
        }
    }
}
