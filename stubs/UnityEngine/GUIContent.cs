// Stand-in for UnityEngine.GUIContent (the engine is not available here): only the empty content is used.
namespace UnityEngine
{
    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }
}
