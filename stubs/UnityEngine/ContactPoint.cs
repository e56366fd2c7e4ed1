// Stand-in for UnityEngine.ContactPoint (the engine is not available here): one contact of a collision, its point in the
// world and its normal, as Physics reports it in a Collision.
namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }
}
