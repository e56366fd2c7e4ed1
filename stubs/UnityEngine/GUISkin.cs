// Stand-in for UnityEngine.GUISkin (the engine is not available here): holds the box style the game changes.
namespace UnityEngine
{
    public class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }
}
