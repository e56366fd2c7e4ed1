// Stand-in for UnityEngine.Mesh (the engine is not available here): a holder of vertex data, written from the game's calls; bounds are computed from the vertices, as in Unity.
namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private int[] triangleArray = new int[0];

        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Bounds bounds { get; set; }

        // Unity 4's name for the second UV set.
        public Vector2[] uv1
        {
            get { return uv2; }
            set { uv2 = value; }
        }

        public Vector3[] vertices
        {
            get { return vertexArray; }
            set { vertexArray = value ?? new Vector3[0]; }
        }

        // Setting the triangles recalculates the bounds, as in Unity.
        public int[] triangles
        {
            get { return triangleArray; }
            set { triangleArray = value ?? new int[0]; RecalculateBounds(); }
        }

        public int vertexCount
        {
            get { return vertexArray.Length; }
        }

        public void RecalculateBounds()
        {
            Bounds b = new Bounds();
            if (vertexArray.Length > 0)
            {
                Vector3 min = vertexArray[0], max = vertexArray[0];
                foreach (Vector3 v in vertexArray)
                {
                    min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                    max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
                }
                b.SetMinMax(min, max);
            }
            bounds = b;
        }

        public void Optimize()
        {
        }
    }
}
