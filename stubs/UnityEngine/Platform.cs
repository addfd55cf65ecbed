// Stand-in for UnityEngine's Android bridge, Social (GameCenter), Analytics and Purchasing (no phone or store here): they log what they are asked.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly string className;
        readonly bool isActivity;
        internal AndroidJavaObject(string className, bool isActivity) { this.className = className; this.isActivity = isActivity; }

        /// <summary>
        /// Only prints the call in this stub; Unity runs the named Java method on the device.
        /// </summary>
        public void Call(string methodName, params object[] args)
        {
            Engine.Print("[Android] " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
            // An activity asked to exit (or finish) ends the app.
            if (isActivity && (methodName.Contains("exit", StringComparison.OrdinalIgnoreCase) || methodName.StartsWith("finish")))
                Engine.RequestExit();
        }

        /// <summary>
        /// Unity reads the Java static field's value; here any type other than AndroidJavaObject
        /// comes back as its default, such as 0 or null.
        /// </summary>
        public T GetStatic<T>(string fieldName)
        {
            Engine.Print("[Android] " + className + "." + fieldName);
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(className + "." + fieldName, fieldName == "currentActivity");
            return default;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, false) { }
    }

    public static class Social
    {
        static readonly SocialPlatforms.GameCenter.GameCenterPlatform platform = new SocialPlatforms.GameCenter.GameCenterPlatform();
        public static SocialPlatforms.ILocalUser localUser => platform.localUser;
        public static void ReportScore(long score, string board, Action<bool> callback) => platform.ReportScore(score, board, callback);
        public static void ShowLeaderboardUI() => platform.ShowLeaderboardUI();
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);
        string userName { get; }
        string id { get; }
        bool underage { get; }
        bool authenticated { get; }
    }
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
    // A phone with no game account: sign-in fails, so nothing can be posted.
    public class GameCenterPlatform
    {
        class LocalUser : ILocalUser
        {
            public string userName => "";
            public string id => "";
            public bool underage => false;
            public bool authenticated => false;
            public void Authenticate(Action<bool> callback)
            {
                Engine.Print("[Social] sign-in failed: no account on this device");
                callback?.Invoke(false);
            }
        }

        readonly LocalUser user = new LocalUser();
        public ILocalUser localUser => user;

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Engine.Print("[Social] report score " + score + " on " + board + (user.authenticated ? "" : ": not signed in"));
            callback?.Invoke(user.authenticated);
        }

        public void ShowLeaderboardUI() => Engine.Print("[Social] leaderboard" + (user.authenticated ? " shown" : ": not signed in"));
    }
}

namespace UnityEngine.Analytics
{
    public static class AnalyticsEvent
    {
        public static void LevelStart(string levelName) => Engine.Print("[Analytics] level_start " + levelName);
        public static void LevelComplete(string levelName) => Engine.Print("[Analytics] level_complete " + levelName);
        public static void LevelFail(string levelName) => Engine.Print("[Analytics] level_fail " + levelName);
    }
}

namespace UnityEngine.Purchasing
{
    public enum InitializationFailureReason { PurchasingUnavailable }

    public enum PurchaseFailureReason { PurchasingUnavailable }
}
