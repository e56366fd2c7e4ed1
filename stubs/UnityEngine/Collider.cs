// Stand-in for UnityEngine.Collider (the engine is not available here): a holder written from the game's calls; bounds is the world box of the shape, empty while disabled, as in Unity.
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
    }
}
