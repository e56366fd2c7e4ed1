// Stand-in for UnityEngine.Input and KeyCode (the engine is not available here): there is no touch screen, mouse, keyboard or gamepad here, so nothing is ever touched, pressed or moved.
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
        private static readonly Touch[] none = new Touch[0];

        public static Vector3 mousePosition { get; }

        public static Touch[] touches
        {
            get { return none; }
        }

        public static int touchCount
        {
            get { return 0; }
        }

        public static Touch GetTouch(int index)
        {
            return none[index];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return false;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return false;
        }

        public static bool GetKey(KeyCode key)
        {
            return false;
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
            return false;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return false;
        }
    }
}
