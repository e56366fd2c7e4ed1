// Stand-in for UnityEngine.Collision (the engine is not available here): what OnCollisionEnter receives, written from the game's calls.
namespace UnityEngine
{
    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
        public Vector3 relativeVelocity { get; internal set; }
    }
}
