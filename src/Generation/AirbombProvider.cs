/*
 * Overrides the hazard provider base with the air bomb choices: per-area parameters and spacing,
 * an x limit for valid points, new data per area and a shared empty instance. It also decides how
 * a chosen point becomes a formation. Generated formations are moved onto the nearest vertex of
 * the same segment's item paths. Hand-placed formations stay where they were placed.
 */
using UnityEngine;

namespace Generation
{
    // Air bomb formations, placed like the other hazards along the ground and island lanes, hanging on the
    // item path above the chosen surface point.
    public class AirbombProvider : AbstractHazardProvider<AirbombData>
    {
        readonly CollectiblePathProvider pathProvider;
        /// <summary>
        /// This shared instance is returned by EmptyData and is built from default parameters.
        /// </summary>
        readonly AirbombData empty = new AirbombData(new AirbombParameters());

        public AirbombProvider(CommonParameters commonParameters, GroundProvider groundProvider, IslandProvider islandProvider,
                               CollectiblePointProvider collectibleProvider, CollectiblePathProvider pathProvider,
                               CustomizationProvider customizationProvider)
            : base(commonParameters, groundProvider, islandProvider, collectibleProvider, customizationProvider)
        {
            this.pathProvider = pathProvider;
        }

        protected override float GetSize()
        {
            // The same size of 8 is used for every area.
            return 8;
        }

        protected override float MinimumDistance(Area area)
        {
            return area.AirbombParameters.minimumDistance;
        }

        protected override IProviderParameters ParametersFor(Area area)
        {
            return area.AirbombParameters;
        }

        protected override bool IsValidPoint(Vector2 point, Area area)
        {
            // Example: an area starting at x 100 with firstBombAt 30 accepts points from x 130 on.
            return point.x >= area.areaStart.x + area.AirbombParameters.firstBombAt;
        }

        protected override AirbombData NewData(Area area)
        {
            return new AirbombData(area.AirbombParameters);
        }

        protected override AirbombData EmptyData()
        {
            return empty;
        }

        protected override void AddHazard(Area area, int segmentIndex, AirbombData data, SurfaceVertex vertex)
        {
            // Generated formations are marked as not custom. Hand-placed ones below pass true.
            data.AddFormation(PathPointAbove(segmentIndex, vertex), false);
        }

        protected override void AddHazard(AirbombData data, Area area, int segmentIndex, CustomizedPoint point)
        {
            data.AddFormation(point.AbsolutePoint(), true);
        }

        protected override bool ReservesCollectibleSpace(Area area)
        {
            // Returns true for every area.
            return true;
        }

        // The item path point nearest to the surface point's spot on the path.
        Vector2 PathPointAbove(int segmentIndex, SurfaceVertex vertex)
        {
            // The target is the surface point lifted heightAboveGround along its normal, the same
            // lift the ground item path uses before any cave clamp. Under a low ceiling the path
            // can sit lower than this, so the nearest path vertex is searched.
            var target = vertex.PointAtHeight(levelParameters.collectibleParameters.heightAboveGround);
            // If the segment has no path vertices, the unclamped target itself is returned.
            var nearest = target;
            var nearestDistance = float.MaxValue;
            // Both the ground and island paths are searched, so a formation can snap to an island
            // path if a vertex there is closer.
            foreach (var path in pathProvider.DataFor(segmentIndex).paths)
            {
                foreach (var pathVertex in path.vertices)
                {
                    // Squared distance gives the same ordering as distance, without a square root.
                    var distance = (pathVertex.point - target).sqrMagnitude;
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearest = pathVertex.point;
                    }
                }
            }
            return nearest;
        }
    }
}
