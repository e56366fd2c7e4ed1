// Stand-in for UnityEngine.Joint (the engine is not available here): the base of the joints the game names.
namespace UnityEngine
{
    public class Joint : Component
    {
        public Vector3 axis { get; set; } = Vector3.right;
    }
}
