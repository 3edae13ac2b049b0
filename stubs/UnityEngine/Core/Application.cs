// Stand-in for UnityEngine.Application: paths (RIFT_DATA_PATH overrides persistentDataPath), platform, quit/URL as state, log callbacks.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, Switch = 32, GameCoreXboxSeries = 36, PS5 = 38 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23, Portuguese = 28, Russian = 30, Spanish = 34, Chinese = 6, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 43 }

    public static class Application
    {
        public delegate void LogCallback(string _sCondition, string _sStackTrace, LogType _eType);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;
        public static event Action<bool> focusChanged;

        public static string persistentDataPath
        {
            get
            {
                string l_sPath = Environment.GetEnvironmentVariable("RIFT_DATA_PATH");
                if (string.IsNullOrEmpty(l_sPath))
                {
                    l_sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), companyName, productName);
                }
                Directory.CreateDirectory(l_sPath);
                return l_sPath;
            }
        }

        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string temporaryCachePath => Path.Combine(Path.GetTempPath(), companyName, productName);
        public static string consoleLogPath => "";
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "6000.0.0f1";
        public static string productName { get; set; } = "Rift";
        public static string companyName { get; set; } = "Rift";
        public static string identifier => "com." + companyName + "." + productName;
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool isBatchMode => true;
        public static bool isFocused { get; set; } = true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.NotReachable;
        public static string lastOpenedURL { get; private set; }
        public static bool isQuitting { get; private set; }
        public static int quitExitCode { get; private set; }

        public static void Quit() => Quit(0);

        public static void Quit(int _iExitCode)
        {
            if (wantsToQuit != null && !wantsToQuit())
            {
                return;
            }
            quitExitCode = _iExitCode;
            isQuitting = true;
            EngineLoop.quit();
            quitting?.Invoke();
        }

        internal static void reset()
        {
            isQuitting = false;
            quitExitCode = 0;
            lastOpenedURL = null;
            targetFrameRate = -1;
        }

        public static void OpenURL(string _sUrl)
        {
            lastOpenedURL = _sUrl;
        }

        internal static void raiseLog(string _sCondition, string _sStackTrace, LogType _eType)
        {
            logMessageReceived?.Invoke(_sCondition, _sStackTrace, _eType);
            logMessageReceivedThreaded?.Invoke(_sCondition, _sStackTrace, _eType);
        }
    }
}
