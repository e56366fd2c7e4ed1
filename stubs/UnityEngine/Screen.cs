// Stand-in for UnityEngine.Screen and SleepTimeout (the engine is not available here): the screen size, which the host sets.
namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed here; Unity reports the display's.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; } = 160f;
        public static int sleepTimeout { get; set; }
    }
}
