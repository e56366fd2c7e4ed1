/*
 * Builds each segment's two item paths from that segment's ground and island data, using the
 * ceiling provider to tell whether the segment is a cave. Ground vertices, except the last, are
 * lifted along their normals and then clamped under the ceiling. Island path base vertices are
 * lifted the same way, by their own height. The returned array always holds the ground path first,
 * then the island path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    // Lays the item paths of a segment: the ground raised along its normals (kept under a cave ceiling, or
    // halfway up a cave too low for that) and the islands' path base raised the same way.
    public class CollectiblePathProvider : AbstractProvider<CollectiblePathData>
    {
        readonly GroundProvider groundProvider;
        readonly IslandProvider islandProvider;
        readonly CeilingProvider ceilingProvider;

        public CollectiblePathProvider(CommonParameters commonParameters, GroundProvider groundProvider, IslandProvider islandProvider,
                                       CeilingProvider ceilingProvider) : base(commonParameters)
        {
            this.groundProvider = groundProvider;
            this.islandProvider = islandProvider;
            this.ceilingProvider = ceilingProvider;
        }

        protected override CollectiblePathData Generate(int segmentIndex)
        {
            var parameters = levelParameters.collectibleParameters;
            var caved = ceilingProvider.DataFor(segmentIndex).IsActive;
            var ground = new List<SurfaceVertex>();
            var groundVertices = groundProvider.DataFor(segmentIndex).vertices;
            // The last ground vertex starts the next segment.
            for (var i = 0; i < groundVertices.Count - 1; i++)
            {
                var vertex = groundVertices[i];
                var point = vertex.PointAtHeight(parameters.heightAboveGround);
                if (caved)
                {
                    var ceiling = ceilingProvider.CeilingVertexAtX(vertex.point.x).point.y;
                    // Example: ground y 0, ceiling 10, lift 4 gives max(6, 5) = 6, and min(4, 6)
                    // keeps 4. With ceiling 6, max(2, 3) = 3, so the point drops to 3, halfway up.
                    point.y = Mathf.Min(point.y, Mathf.Max(ceiling - parameters.distanceBelowCeiling, (vertex.point.y + ceiling) / 2));
                }
                // The raised point keeps the ground vertex's normal, so later lifts go the same
                // way.
                ground.Add(new SurfaceVertex(point, vertex.normal));
            }
            var islands = new List<SurfaceVertex>();
            foreach (var vertex in islandProvider.DataFor(segmentIndex).PathBaseVertices)
            {
                islands.Add(new SurfaceVertex(vertex.PointAtHeight(parameters.heightAboveIslands), vertex.normal));
            }
            // The island path is included even when it has no vertices.
            return new CollectiblePathData(new[] { new CollectiblePathData.Path(PathType.Ground, ground), new CollectiblePathData.Path(PathType.Island, islands) });
        }

        public override void DebugDraw(int index)
        {
            DataFor(index).DebugDraw();
        }
    }
}
