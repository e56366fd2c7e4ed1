// Stand-in for UnityEngine.Application, LogCallback, LogType, SystemLanguage and ThreadPriority (the engine is not available here): the player's settings and services, written from the game's calls; paths and language can be set by the host.
using System;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum SystemLanguage
    {
        /// <summary>
        /// Numbered from 0 here, so these values differ from Unity's longer list, where Arabic is
        /// 1.
        /// </summary>
        Arabic, ChineseSimplified, Dutch, English, Finnish, French, German, Italian, Japanese, Korean, Polish, Portuguese, Russian, Spanish, Turkish
    }

    public enum ThreadPriority
    {
        /// <summary>
        /// Only Normal is defined here; Unity's enum also has Low, BelowNormal and High.
        /// </summary>
        Normal = 2
    }

    public static class Application
    {
        private static string dataPath = Path.Combine(Path.GetTempPath(), "UnityEngineStandIn");
        private static LogCallback mainThreadCallback;
        [ThreadStatic] private static bool logging;
        internal static int mainThread = Thread.CurrentThread.ManagedThreadId;

        // Play mode unless a test sets edit mode, where the game's editor tools (level preview, mesh export) run.
        public static bool isPlaying { get; set; } = true;
        /// <summary>
        /// Always false here; Unity gives true when the game runs inside the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static string loadedLevelName { get; internal set; } = "";

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            // Unity's property is read-only; here the host may set it.
            set { dataPath = value; }
        }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            return EngineHost.LoadLevel(levelName, false);
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            return EngineHost.LoadLevel(levelName, true);
        }

        public static void Quit()
        {
            EngineHost.Quit();
        }

        public static void RegisterLogCallback(LogCallback handler)
        {
            mainThreadCallback = handler;
        }

        internal static void Log(object message, string stackTrace, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            if (type == LogType.Log)
                Console.WriteLine(text);
            else
                Console.Error.WriteLine(type + ": " + text);
            if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
                Console.Error.WriteLine(stackTrace);
            if (logging)
                return;
            logging = true;
            try
            {
                if (mainThreadCallback != null && Thread.CurrentThread.ManagedThreadId == mainThread)
                    mainThreadCallback(text, stackTrace ?? "", type);
            }
            finally
            {
                logging = false;
            }
        }

        internal static void Reset()
        {
            mainThreadCallback = null;
            isPlaying = true;
            systemLanguage = SystemLanguage.English;
            targetFrameRate = -1;
            backgroundLoadingPriority = ThreadPriority.Normal;
            loadedLevelName = "";
            mainThread = Thread.CurrentThread.ManagedThreadId;
        }
    }
}
