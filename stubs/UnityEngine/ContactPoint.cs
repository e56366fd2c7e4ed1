// Stand-in for UnityEngine.ContactPoint (the engine is not available here): one contact of a collision, written from the game's calls.
namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }
}
