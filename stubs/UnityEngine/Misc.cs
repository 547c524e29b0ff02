// Stand-in for Unity's device and platform services: UnityEngine Screen (a 1920x1080 60 Hz desktop
// window that SetResolution resizes), QualitySettings, SystemInfo (this machine's cores and memory;
// no graphics device), ColorUtility, GUIUtility (a clipboard kept in memory), TouchScreenKeyboard
// (not supported), TextAsset, and Social with UnityEngine.SocialPlatforms (no social platform:
// the local user is never authenticated and every request reports failure).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    /// <summary>
    /// Fixed platform answers: a screen whose size only SetResolution changes, a quality level held
    /// in a field, hardware figures from the .NET runtime, and social calls that report failure at
    /// once through their callbacks.
    /// </summary>
    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value { get { return denominator == 0 ? 0.0 : (double)numerator / denominator; } }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public RefreshRate refreshRateRatio;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;

        /// <summary>
        /// Stays 1920x1080 at 60 Hz; SetResolution does not change it.
        /// </summary>
        public static Resolution currentResolution { get; } = new Resolution
        {
            width = 1920,
            height = 1080,
            refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 }
        };

        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    // Levels are indices into the project's quality list; the standalone build starts on level 2.
    public static class QualitySettings
    {
        private static int _level = 2;

        public static int GetQualityLevel() { return _level; }
        /// <summary>
        /// applyExpensiveChanges is ignored, and the index is stored without a range check.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { _level = index; }
    }

    public static class SystemInfo
    {
        // Megabytes.
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        // Megahertz; not known here.
        public static int processorFrequency { get { return 0; } }
    }

    public static class ColorUtility
    {
        // "RRGGBB", each channel clamped to 0..1 and rounded to 0..255.
        public static string ToHtmlStringRGB(Color color)
        {
            return string.Format("{0:X2}{1:X2}{2:X2}", Channel(color.r), Channel(color.g), Channel(color.b));
        }

        private static int Channel(float v) { return (int)Math.Round(Mathf.Clamp01(v) * 255f, MidpointRounding.AwayFromZero); }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public static class TouchScreenKeyboard
    {
        public static bool isSupported { get { return false; } }
        public static bool visible { get { return false; } }
        public static Rect area { get { return new Rect(0f, 0f, 0f, 0f); } }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; }
    }

    public static class Social
    {
        private static readonly ILocalUser _localUser = new LocalUser();

        public static ILocalUser localUser { get { return _localUser; } }

        public static void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }

        public static void LoadAchievements(Action<IAchievement[]> callback) { callback?.Invoke(new IAchievement[0]); }

        private class LocalUser : ILocalUser
        {
            public string id { get { return ""; } }
            public string userName { get { return ""; } }
            public bool authenticated { get { return false; } }
            public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        double percentCompleted { get; set; }
        bool completed { get; }
    }
}
