// Stand-in for UnityEngine.Renderer (the engine is not available here): a holder written from the game's calls; material makes an instance of the shared material on first use, as in Unity.
namespace UnityEngine
{
    /// <summary>
    /// Bounds comes from the MeshFilter mesh's local box, or an empty one without it: its
    /// half-sizes are scaled and rotated by the transform and their absolute parts summed per axis.
    /// </summary>
    public class Renderer : Component
    {
        private Material shared;
        private bool instanced;

        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get { return shared; }
            set { shared = value; instanced = false; }
        }

        public Material material
        {
            get
            {
                if (!instanced && shared != null)
                {
                    shared = new Material(shared) { name = shared.name + " (Instance)" };
                    instanced = true;
                }
                return shared;
            }
            set { shared = value; instanced = true; }
        }

        public Bounds bounds
        {
            get { return WorldBounds(transform, LocalBounds()); }
        }

        internal virtual Bounds LocalBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter != null && filter.mesh != null ? filter.mesh.bounds : new Bounds();
        }

        // The world-space box around a local box.
        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            Vector3 s = t.lossyScale;
            Quaternion r = t.rotation;
            Vector3 e = local.extents;
            Vector3 x = r * new Vector3(e.x * s.x, 0f, 0f);
            Vector3 y = r * new Vector3(0f, e.y * s.y, 0f);
            Vector3 z = r * new Vector3(0f, 0f, e.z * s.z);
            Vector3 extents = new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
            return new Bounds(t.position + r * Vector3.Scale(s, local.center), extents * 2f);
        }
    }
}
