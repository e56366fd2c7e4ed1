/*
 * A ceiling mesh provider that only passes its three dependencies to the generic mesh base.
 */
namespace Generation
{
    internal class CeilingMeshProvider : MeshProvider<CeilingMeshData>
    {
        public CeilingMeshProvider(CommonParameters commonParameters, IShapeProvider shapeProvider, GroundPointProvider groundPointProvider)
            : base(commonParameters, shapeProvider, groundPointProvider)
        {
        }
    }
}
