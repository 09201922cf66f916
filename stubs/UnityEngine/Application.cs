// Stand-in for the Unity engine (UnityEngine): Application, Screen, SystemInfo and QualitySettings of a plain Android-like device.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Portuguese = 28,
        Russian = 30,
        Spanish = 34,
        ChineseSimplified = 40,
        Unknown = 42
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Application
    {
        private static string _persistentDataPath = Path.Combine(Environment.CurrentDirectory, "playerdata");

        // The host sets this folder; saves and PlayerPrefs live there.
        public static string persistentDataPath
        {
            get { return _persistentDataPath; }
            set { _persistentDataPath = value; }
        }

        /// <summary>
        /// Fixed platform, editor flag and language here; Unity reports those of the running
        /// player.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage => SystemLanguage.English;

        public static event Action<string, string, LogType> logMessageReceived;

        // No browser here.
        public static void OpenURL(string url)
        {
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed size and dpi here; Unity gives those of the actual display.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static float dpi => 420f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
    }

    // A plain description of this machine as a device.
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
        public static string deviceModel => Environment.MachineName;
        public static string operatingSystem => "Android OS 10 / API-29 (" + Environment.OSVersion + ")";
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency => 2000;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static int graphicsShaderLevel => 50;
    }

    public static class QualitySettings
    {
        private static int _level = 2;

        public static string[] names => new[] { "Low", "Medium", "High" };
        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel()
        {
            return _level;
        }

        public static void SetQualityLevel(int index)
        {
            _level = Math.Max(0, Math.Min(index, names.Length - 1));
        }
    }
}
