// Stand-in for UnityEngine.Application: platform, version, data paths (a folder of this run),
// frame rate and the log callback; Quit ends the Player's loop.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, PS4 = 25, XboxOne = 27, Switch = 32 }
    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian = 18, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ThreadPriority { Low, BelowNormal, Normal, High = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        static string s_DataRoot;
        /// <summary>The folder that stands for the device's data folders: one folder per run.</summary>
        public static string DataRoot
        {
            get
            {
                if (s_DataRoot == null)
                {
                    s_DataRoot = Environment.GetEnvironmentVariable("STANDIN_DATA_PATH")
                                 ?? Path.Combine(Path.GetTempPath(), "standin-player-" + Environment.ProcessId);
                    Directory.CreateDirectory(s_DataRoot);
                }
                return s_DataRoot;
            }
            set { s_DataRoot = value; if (value != null) Directory.CreateDirectory(value); }
        }

        /// <summary>
        /// Settable here with a fixed default, unlike Unity, where platform is read-only and
        /// reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor => platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.LinuxEditor;
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
        public static bool isConsolePlatform => platform == RuntimePlatform.PS4 || platform == RuntimePlatform.XboxOne || platform == RuntimePlatform.Switch;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2019.4.0f1";
        public static string productName { get; set; } = "Game";
        public static string companyName { get; set; } = "Company";
        public static string identifier { get; set; } = "com.company.game";
        /// <summary>
        /// Lives under DataRoot, which by default is a new temporary folder for each process,
        /// unlike Unity's persistentDataPath, which lasts across runs.
        /// </summary>
        public static string persistentDataPath => Dir(Path.Combine(DataRoot, "persistent"));
        public static string temporaryCachePath => Dir(Path.Combine(DataRoot, "cache"));
        public static string dataPath => Dir(Path.Combine(DataRoot, "data"));
        static string Dir(string p) { Directory.CreateDirectory(p); return p; }
        public static string streamingAssetsPath => Path.Combine(DataRoot, "data", "StreamingAssets");
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.ChineseSimplified;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.NotReachable;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static bool HasQuit { get; private set; }
        public static void Quit() => Quit(0);
        /// <summary>
        /// Ignores exitCode and only sets HasQuit and raises quitting, unlike Unity, which ends the
        /// Player; a wantsToQuit answer of false still cancels it.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null && !wantsToQuit()) return;
            HasQuit = true;
            quitting?.Invoke();
        }
        /// <summary>
        /// Only logs the address, unlike Unity, which opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        internal static void ResetQuit() => HasQuit = false;
    }
}
