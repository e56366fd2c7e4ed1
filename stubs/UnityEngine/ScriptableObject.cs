// Stand-in for UnityEngine.ScriptableObject (the engine is not available here): the base of a data object outside the scene.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
