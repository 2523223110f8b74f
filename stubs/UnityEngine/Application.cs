// Stand-in for Unity's Application, Screen, SystemInfo and QualitySettings (engine not available here): an Android phone.
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13,
        WebGLPlayer = 17
    }

    public static class Application
    {
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
        public static string loadedLevelName { get { return EnginePlayer.loadedLevelName; } }
        public static bool isLoadingLevel { get { return EnginePlayer.IsLoading; } }

        public static string persistentDataPath
        {
            // This is a folder under the system temp directory, created on every read, whereas
            // Unity gives the app's own storage folder on the device.
            get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Fenvizo")).FullName; }
        }

        // The level is loaded at the end of the frame.
        public static void LoadLevel(string name) { EnginePlayer.LoadLevel(name); }

        // Loaded at the end of a frame in which allowSceneActivation is true.
        public static AsyncOperation LoadLevelAsync(string levelName) { return EnginePlayer.LoadLevelAsync(levelName); }

        /// <summary>
        /// Only logs; Unity hands the URL to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EnginePlayer.QuitRequested = true;
        }

        /// <summary>
        /// Only logs and writes no file; Unity saves a PNG image at that path.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize) { Debug.Log("Application.CaptureScreenshot: no screen here to save to " + filename); }

        internal static void Reset()
        {
            targetFrameRate = -1;
            backgroundLoadingPriority = ThreadPriority.BelowNormal;
            QualitySettings.level = 2;
        }
    }

    public static class Screen
    {
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static float dpi { get { return 320f; } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
    }

    public static class SystemInfo
    {
        public static string operatingSystem { get { return "Android OS 6.0.1 / API-23 (MMB29M)"; } }
    }

    public static class QualitySettings
    {
        internal static int level = 2;

        public static int GetQualityLevel() { return level; }
        public static void DecreaseLevel(bool applyExpensiveChanges) { if (level > 0) level--; }
    }
}
