// Stand-in for UnityEngine.GUILayout and GUILayoutOption (the engine is not available here): immediate-mode debug layout; nothing is shown, a toggle keeps its value.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        /// <summary>
        /// Unlike Unity, nothing here checks that the call comes from inside OnGUI.
        /// </summary>
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            return value;
        }

        public static void Space(float pixels)
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }
    }
}
