// Stand-in for UnityEngine.GUI (the engine is not available here): immediate-mode debug drawing, which does nothing here.
namespace UnityEngine
{
    public static class GUI
    {
        private static GUISkin current;

        public static GUISkin skin
        {
            get { return current ?? (current = new GUISkin()); }
            set { current = value; }
        }

        public static void Box(Rect position, GUIContent content)
        {
        }
    }
}
