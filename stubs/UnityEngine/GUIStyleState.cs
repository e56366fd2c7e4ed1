// Stand-in for UnityEngine.GUIStyleState (the engine is not available here): holds the background the game sets.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
    }
}
