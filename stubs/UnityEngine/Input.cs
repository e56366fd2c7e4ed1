// Stand-in for UnityEngine.Input and KeyCode (the engine is not available here): the touches, mouse, keys, gamepads and axes that the host sets between frames (SetTouches, mousePosition, SetMouseButton, SetKey, SetJoystickNames, SetAxis). A press or release set before a frame is seen as Down/Up during that frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        P = 112,
        JoystickButton0 = 330,
        JoystickButton1 = 331,
        JoystickButton4 = 334,
        JoystickButton5 = 335,
        JoystickButton7 = 337
    }

    public static class Input
    {
        private const int Mouse0 = 323;
        private static Touch[] current = new Touch[0];
        private static readonly HashSet<int> held = new HashSet<int>();
        private static readonly Dictionary<int, int> downFrame = new Dictionary<int, int>();
        private static readonly Dictionary<int, int> upFrame = new Dictionary<int, int>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static string[] joystickNames = new string[0];

        public static Vector3 mousePosition { get; set; }

        public static Touch[] touches
        {
            get { return (Touch[])current.Clone(); }
        }

        public static int touchCount
        {
            get { return current.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return current[index];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return InThisFrame(downFrame, Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return InThisFrame(upFrame, Mouse0 + button);
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains((int)key);
        }

        public static string[] GetJoystickNames()
        {
            return (string[])joystickNames.Clone();
        }

        public static float GetAxis(string axisName)
        {
            float value;
            return axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return InThisFrame(downFrame, (int)key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return InThisFrame(upFrame, (int)key);
        }

        // Host side: the touches of the next frames, until set again.
        public static void SetTouches(params Touch[] touches)
        {
            current = touches != null ? (Touch[])touches.Clone() : new Touch[0];
        }

        public static void SetJoystickNames(params string[] names)
        {
            joystickNames = names != null ? (string[])names.Clone() : new string[0];
        }

        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        public static void SetMouseButton(int button, bool pressed)
        {
            Set(Mouse0 + button, pressed);
        }

        public static void SetKey(KeyCode key, bool pressed)
        {
            Set((int)key, pressed);
        }

        private static void Set(int code, bool pressed)
        {
            if (pressed ? held.Add(code) : held.Remove(code))
            {
                (pressed ? downFrame : upFrame)[code] = Time.frameCount + 1;
            }
        }

        private static bool InThisFrame(Dictionary<int, int> frames, int code)
        {
            int frame;
            return frames.TryGetValue(code, out frame) && frame == Time.frameCount;
        }
    }
}
