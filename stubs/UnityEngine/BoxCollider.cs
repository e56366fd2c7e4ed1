// Stand-in for UnityEngine.BoxCollider (the engine is not available here): a box in local space (center and size, under
// the transform's position, rotation and scale), which Physics collides and queries as an oriented box.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalBounds()
        {
            return new Bounds(center, size);
        }

        internal override bool HasShape
        {
            get { return true; }
        }
    }
}
