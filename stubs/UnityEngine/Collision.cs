// Stand-in for UnityEngine.Collision (the engine is not available here): what OnCollisionEnter receives about the other
// side of a new contact. As in Unity, gameObject and transform are those of the other collider's rigidbody if it has
// one, else of the collider; the contact normal points from the other side towards the receiver; relativeVelocity is
// the other side's velocity minus the receiver's, before the contact changed them.
namespace UnityEngine
{
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject != null ? gameObject.transform : null; } }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
        public Vector3 relativeVelocity { get; internal set; }
    }
}
