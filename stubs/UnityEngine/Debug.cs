// Stand-in for UnityEngine.Debug (the engine is not available here): logging to the console and to the callbacks registered with Application; line drawing does nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild { get; set; }

        public static void Log(object message)
        {
            Application.Log(message, null, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Application.Log(message, null, LogType.Warning);
        }

        /// <summary>
        /// The context is ignored here; Unity uses it to highlight that object when the message is
        /// selected in the editor.
        /// </summary>
        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Application.Log(message, Environment.StackTrace, LogType.Error);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 direction, Color color = default(Color), float duration = 0f)
        {
        }
    }
}
