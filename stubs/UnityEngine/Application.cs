// Stand-in for the Unity engine's services around the game: Debug (log to stdout), Application (data folder,
// Quit, OpenURL), Social (the platform sign-in, scores and achievements), the inspector attributes
// (Header, RequireComponent) and FontStyle.
using System;
using System.IO;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message ?? "Null"); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogError(object message) { Console.WriteLine("ERROR: " + (message ?? "Null")); }
        public static void LogException(Exception exception) { LogError(exception); }
    }

    public static class Application
    {
        // The PERSISTENT_DATA_PATH environment variable if set, else a folder under the user's local data
        // folder; created when missing.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-stand-in", "persistent");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // Set by Quit: the host ends its loop when it sees it.
        public static bool QuitRequested { get; internal set; }

        public static void Quit()
        {
            QuitRequested = true;
            Debug.Log("Application.Quit");
        }

        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
    }

    // The platform's social service. Sign-in succeeds unless the host or a test sets StandInDeclinesSignIn;
    // reports succeed only for a signed-in user.
    public static class Social
    {
        sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get; internal set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = !StandInDeclinesSignIn;
                Debug.Log(authenticated ? "Social: signed in" : "Social: sign-in declined");
                callback?.Invoke(authenticated);
            }
        }

        static LocalUser s_LocalUser = new LocalUser();

        public static bool StandInDeclinesSignIn { get; set; }

        public static ILocalUser localUser => s_LocalUser;

        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.LogFormat("Social: ReportScore {0} to {1}", score, board);
            callback?.Invoke(s_LocalUser.authenticated);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.LogFormat("Social: ReportProgress {0} {1}", achievementID, progress);
            callback?.Invoke(s_LocalUser.authenticated);
        }

        public static void ShowLeaderboardUI() { Debug.Log("Social: ShowLeaderboardUI"); }
        public static void ShowAchievementsUI() { Debug.Log("Social: ShowAchievementsUI"); }

        internal static void Reset()
        {
            s_LocalUser = new LocalUser();
            StandInDeclinesSignIn = false;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type;
        public RequireComponent(Type requiredComponent) { m_Type = requiredComponent; }
    }

    public enum FontStyle
    {
        Normal,
        Bold,
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}
