// Stand-in for UnityEngine.Application: data paths (RIFT_DATA_PATH overrides persistentDataPath), quit as state, the log callback.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string _sCondition, string _sStackTrace, LogType _eType);

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath
        {
            get
            {
                string l_sPath = Environment.GetEnvironmentVariable("RIFT_DATA_PATH");
                if (string.IsNullOrEmpty(l_sPath))
                {
                    l_sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Rift", "Rift");
                }
                Directory.CreateDirectory(l_sPath);
                return l_sPath;
            }
        }

        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        /// <summary>
        /// Always true here. In Unity it is false in the Editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isQuitting { get; private set; }

        public static void Quit()
        {
            isQuitting = true;
            EngineLoop.quit();
        }

        internal static void reset()
        {
            isQuitting = false;
        }

        internal static void raiseLog(string _sCondition, string _sStackTrace, LogType _eType)
        {
            logMessageReceived?.Invoke(_sCondition, _sStackTrace, _eType);
        }
    }
}
