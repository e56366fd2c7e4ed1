// Stand-in for UnityEngine.RaycastHit (the engine is not available here): what a Physics query found: the point on the
// collider, the surface normal there, the distance along the cast, the collider, its rigidbody (the attached one, if
// any) and the transform (the rigidbody's if there is one, else the collider's, as in Unity).
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }

        public Rigidbody rigidbody
        {
            get { return collider != null ? collider.AttachedRigidbody() : null; }
        }

        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                return body != null ? body.transform : collider != null ? collider.transform : null;
            }
        }
    }
}
