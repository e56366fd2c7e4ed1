/*
 * Mesh provider that produces IslandMeshData through the same MeshProvider base; IslandProvider
 * implements IShapeProvider and can supply the island outlines.
 */
namespace Generation
{
    internal class IslandMeshProvider : MeshProvider<IslandMeshData>
    {
        public IslandMeshProvider(CommonParameters commonParameters, IShapeProvider shapeProvider, GroundPointProvider groundPointProvider)
            : base(commonParameters, shapeProvider, groundPointProvider)
        {
        }
    }
}
