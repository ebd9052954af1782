// Stand-in for the Unity engine: Application (paths under a settable folder, Quit ends the loop, OpenURL logs), Screen and a few settings.
using System;
using System.IO;

namespace UnityEngine {
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage { English = 10, Unknown = 42 }

    public static class Application {
        static string root;
        /// <summary>Stand-in only: the folder that dataPath, persistentDataPath and PlayerPrefs live under.</summary>
        public static string RootFolder {
            get { return root ?? (root = Path.Combine(Path.GetTempPath(), "ardi-ve")); }
            set { root = value; PlayerPrefs.Reload(); }
        }
        static string Ensure(string p) { Directory.CreateDirectory(p); return p; }

        /// <summary>
        /// Created on each read under RootFolder, unlike Unity, which gives a path fixed by the
        /// platform and install location.
        /// </summary>
        public static string dataPath { get { return Ensure(Path.Combine(RootFolder, "Data")); } }
        public static string persistentDataPath { get { return Ensure(Path.Combine(RootFolder, "persistent")); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        /// <summary>
        /// A fixed value here, unlike Unity, which reports the running engine's version.
        /// </summary>
        public static string unityVersion { get { return "2019.4.0f1"; } }
        public static string version { get { return "1.0"; } }
        /// <summary>Settable by the host (stand-in only), to run as on another platform; EngineLoop.Reset sets it back.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Always true here, whereas in the Unity editor it is false outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        /// <summary>
        /// Always true here, whereas Unity reports whether the player window has focus.
        /// </summary>
        public static bool isFocused { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        internal static void RaiseLog(string message, string stack, LogType type) {
            logMessageReceived?.Invoke(message, stack, type);
            logMessageReceivedThreaded?.Invoke(message, stack, type);
        }
        public static event Action quitting;

        public static void Quit() { quitting?.Invoke(); EngineLoop.Quit(); }
        /// <summary>
        /// The exit code is ignored here; Unity passes it to the process on exit.
        /// </summary>
        public static void Quit(int exitCode) { Quit(); }
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        [Obsolete] public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
        [Obsolete] public static void LoadLevel(int index) { SceneManagement.SceneManager.LoadScene(index); }
        [Obsolete] public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }
        [Obsolete] public static int loadedLevel { get { return SceneManagement.SceneManager.GetActiveScene().buildIndex; } }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen {
        /// <summary>Width and height are set by the host (no window here).</summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        /// <summary>
        /// The refresh rate is fixed at 60 here, and resolutions lists only this entry; Unity reads
        /// both from the display.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; fullScreen = mode != FullScreenMode.Windowed; }
        public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) { SetResolution(w, h, full); }
    }

    public static class ScreenCapture {
        /// <summary>Writes the screen (never drawn here: opaque black, as ReadPixels) as a PNG of Screen size times superSize.</summary>
        public static void CaptureScreenshot(string filename) { CaptureScreenshot(filename, 1); }
        public static void CaptureScreenshot(string filename, int superSize) {
            int s = Math.Max(1, superSize);
            var tex = new Texture2D(Screen.width * s, Screen.height * s, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
            System.IO.File.WriteAllBytes(filename, tex.EncodeToPNG());
        }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public static class Cursor {
        public static bool visible { get; set; } = true;
        /// <summary>
        /// Does nothing here; Unity swaps the cursor image.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class QualitySettings {
        public static int vSyncCount { get; set; }
        public static string[] names { get { return new[] { "Low", "Medium", "High" }; } }
        static int level = 2;
        public static void SetQualityLevel(int index) { level = index; }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
    }

    public static class SystemInfo {
        public static string deviceName { get { return Environment.MachineName; } }
    }
}
