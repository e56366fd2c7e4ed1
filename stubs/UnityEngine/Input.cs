// Stand-in for UnityEngine.Input and KeyCode (the engine is not available here): there is no touch screen, mouse, keyboard or gamepad
// here; the host sets what the player does (touches, mouse, keys) before a frame, and the game reads it as Unity's Input.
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
        private static Touch[] current = new Touch[0];
        private static bool mouseHeld, mouseWasHeld;
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), wasHeld = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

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
            return button == 0 && mouseHeld && !mouseWasHeld;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && !mouseHeld && mouseWasHeld;
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static string[] GetJoystickNames()
        {
            return new string[0];
        }

        public static float GetAxis(string axisName)
        {
            return 0f;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return held.Contains(key) && !wasHeld.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !held.Contains(key) && wasHeld.Contains(key);
        }

        // Host side (no counterpart in Unity): the fingers on the screen for the next frame.
        public static void SetTouches(params Touch[] touches)
        {
            current = touches;
        }

        // Host side: the mouse (the first button) for the next frame.
        public static void SetMouse(Vector3 position, bool buttonHeld)
        {
            mousePosition = position;
            mouseHeld = buttonHeld;
        }

        // Host side: a key held or released from the next frame on.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
                held.Add(key);
            else
                held.Remove(key);
        }

        // The end of a frame: what was pressed or released in it is no longer new.
        internal static void EndFrame()
        {
            mouseWasHeld = mouseHeld;
            wasHeld.Clear();
            wasHeld.UnionWith(held);
        }

        internal static void Reset()
        {
            current = new Touch[0];
            mouseHeld = mouseWasHeld = false;
            mousePosition = Vector3.zero;
            held.Clear();
            wasHeld.Clear();
        }
    }
}
