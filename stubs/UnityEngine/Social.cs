// Stand-in for Unity's Social API (Game Center / Google Play Games): every sign-in fails, the user is never signed in.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        IUserProfile[] friends { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void LoadFriends(ILocalUser user, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    // The platform that Social.Active is until another one (PlayGamesPlatform.Activate) takes its place.
    public class Local : ISocialPlatform
    {
        class LocalUser : ILocalUser
        {
            public string id { get { return ""; } }
            public string userName { get { return ""; } }
            public IUserProfile[] friends { get { return new IUserProfile[0]; } }
            /// <summary>
            /// Always reports failure and leaves the user signed out, while Unity's own Local
            /// platform signs in a placeholder local user and reports success.
            /// </summary>
            public void Authenticate(Action<bool> callback) { if (callback != null) callback(false); }
        }

        LocalUser user = new LocalUser();
        public ILocalUser localUser { get { return user; } }
        public void LoadFriends(ILocalUser user, Action<bool> callback) { if (callback != null) callback(false); }
        public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        static ISocialPlatform active;

        public static ISocialPlatform Active { get { if (active == null) active = new Local(); return active; } set { active = value; } }
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
    }
}
