using System;
using System.Collections.Generic;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

namespace IdleEngine.Modules
{
    /// <summary>
    /// Facebook sign-in for the friends screen: logging in links the Facebook account to the
    /// player's server account, and the player's Facebook name is read; sharing posts to the feed.
    /// </summary>
    public class FacebookManager : Singleton<FacebookManager>
    {
        private static readonly List<string> kReadPermissions = new List<string> { "public_profile", "user_friends" };

        private string _fullName;

        public bool IsLoggedInToFacebook()
        {
            return FB.IsInitialized && FB.IsLoggedIn;
        }

        public string PlayerFullName()
        {
            return IsLoggedInToFacebook() ? _fullName : null;
        }

        /// <summary>
        /// Profile pictures are not downloaded, so cells show none.
        /// </summary>
        public Sprite PlayerProfilePhoto()
        {
            return null;
        }

        /// <summary>
        /// The callback gets whether it worked, the server's error when linking failed, and the
        /// Facebook access token when there is one.
        /// </summary>
        public void LoginToFacebook(Action<bool, PlayFabError, string> callback)
        {
            if (!FB.IsInitialized)
            {
                FB.Init(() => LoginToFacebook(callback));
                return;
            }

            FB.LogInWithReadPermissions(kReadPermissions, result =>
            {
                if (!FB.IsLoggedIn || result.Cancelled || !string.IsNullOrEmpty(result.Error))
                {
                    callback(false, null, null);
                    return;
                }

                string token = result.AccessToken.TokenString;
                PlayFabClientAPI.LinkFacebookAccount(new LinkFacebookAccountRequest { AccessToken = token }, linked =>
                {
                    LoadProfile();
                    callback(true, null, token);
                }, error => callback(false, error, token));
            });
        }

        private void LoadProfile()
        {
            FB.API("/me?fields=name", HttpMethod.GET, result =>
            {
                if (string.IsNullOrEmpty(result.Error))
                {
                    _fullName = result.ResultDictionary["name"] as string;
                }
            });
        }

        public void ShareToFacebook(string url, string message, Action<bool> callback)
        {
            var post = new Dictionary<string, string> { { "link", url }, { "message", message } };
            FB.API("/me/feed", HttpMethod.POST, result =>
            {
                callback(string.IsNullOrEmpty(result.Error) && !result.Cancelled);
            }, post);
        }
    }
}
