// Stand-in for the Unity engine (UnityEngine.SocialPlatforms): Social with a local platform that is never signed in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ShowAchievementsUI();

        // Nobody is signed in on these platforms, so nothing is reported.
        void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback?.Invoke(false);
        }
    }

    // The platform used when no other is active: nobody can sign in here.
    public class Local : ISocialPlatform
    {
        private class LocalUser : ILocalUser
        {
            public string userName => "";
            public string id => "0";
            public bool authenticated => false;

            public void Authenticate(Action<bool> callback)
            {
                callback?.Invoke(false);
            }
        }

        public ILocalUser localUser { get; } = new LocalUser();

        public void ShowAchievementsUI()
        {
        }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    public class GameCenterPlatform : Local
    {
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new Local();

        public static ILocalUser localUser => Active.localUser;

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }
    }
}
