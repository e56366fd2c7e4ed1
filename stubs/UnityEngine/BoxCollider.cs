// Stand-in for UnityEngine.BoxCollider (the engine is not available here): a box shape in local space, written from the game's calls.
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
    }
}
