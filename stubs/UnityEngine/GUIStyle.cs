// Stand-in for UnityEngine.GUIStyle (the engine is not available here): holds the normal state the game changes.
namespace UnityEngine
{
    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }
}
