/*
 * Mesh provider for ground meshes. The generic MeshProvider base does the work, given a shape
 * provider and the ground point provider.
 */
namespace Generation
{
    internal class GroundMeshProvider : MeshProvider<GroundMeshData>
    {
        public GroundMeshProvider(CommonParameters commonParameters, IShapeProvider shapeProvider, GroundPointProvider groundPointProvider)
            : base(commonParameters, shapeProvider, groundPointProvider)
        {
        }
    }
}
