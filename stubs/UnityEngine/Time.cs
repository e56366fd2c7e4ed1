// Stand-in for UnityEngine.Time (the engine is not available here): the clock of the engine loop, which advances by a fixed frame duration so that runs repeat exactly.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now, fixedNow, unscaledNow;
        internal static bool inFixedStep;
        private static float frameDelta, scaledDelta, scale = 1f, fixedStep = 0.02f;

        public static float deltaTime { get { return inFixedStep ? fixedStep : scaledDelta; } }
        public static float unscaledDeltaTime { get { return frameDelta; } }
        public static float time { get { return (float)(inFixedStep ? fixedNow : now); } }
        public static float unscaledTime { get { return (float)unscaledNow; } }
        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = Math.Max(0f, value); }
        }

        public static float fixedDeltaTime
        {
            get { return fixedStep; }
            set { fixedStep = Math.Max(0.0001f, value); }
        }

        internal static void BeginFrame(float duration)
        {
            frameCount++;
            frameDelta = duration;
            // The frame's duration is taken uncapped here, unlike Unity, which never lets
            // deltaTime exceed Time.maximumDeltaTime; this stub has no such member.
            scaledDelta = duration * scale;
            now += scaledDelta;
            unscaledNow += duration;
        }

        internal static void Reset()
        {
            now = fixedNow = unscaledNow = 0;
            inFixedStep = false;
            frameDelta = scaledDelta = 0f;
            scale = 1f;
            fixedStep = 0.02f;
            frameCount = 0;
        }
    }
}
