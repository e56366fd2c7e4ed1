// Stand-in for UnityEngine.MeshFilter (the engine is not available here): holds the mesh a renderer draws.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }
}
