// Stand-in for UnityEngine.Collider (the engine is not available here): a shape that Physics finds while it is enabled and
// its object active; bounds is the world box of the shape, empty while disabled, as in Unity. Its rigidbody is the
// nearest Rigidbody on its object or above it, as Unity's attached rigidbody.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Bounds bounds
        {
            get { return enabled && gameObject.activeInHierarchy ? Renderer.WorldBounds(transform, LocalBounds()) : new Bounds(); }
        }

        internal virtual Bounds LocalBounds()
        {
            return new Bounds();
        }

        // Only the shapes below have one; a bare Collider takes no part in physics.
        internal virtual bool HasShape
        {
            get { return false; }
        }

        private PhysicsBox box;
        private Bounds boxFrom;
        private long boxPose = -1;

        // Kept while the transform and the shape stay as they were.
        internal PhysicsBox WorldBox()
        {
            Bounds local = LocalBounds();
            long pose = transform.PoseChanged;
            if (pose != boxPose || !local.center.Equals(boxFrom.center) || !local.extents.Equals(boxFrom.extents))
            {
                box = new PhysicsBox(transform, local.center, local.size);
                boxFrom = local;
                boxPose = pose;
            }
            return box;
        }

        // Enabled, with a shape, on an active object of the scene.
        internal bool InScene
        {
            get { return !destroyed && enabled && HasShape && !go.destroyed && !go.isAsset && go.activeInHierarchy; }
        }

        internal Rigidbody AttachedRigidbody()
        {
            for (Transform t = transform; t != null; t = t.parentTransform)
            {
                Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
                if (body != null)
                    return body;
            }
            return null;
        }
    }
}
