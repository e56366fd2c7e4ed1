// Stand-in for UnityEngine.RaycastHit (the engine is not available here): what a physics query found, written from the game's calls.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }
}
