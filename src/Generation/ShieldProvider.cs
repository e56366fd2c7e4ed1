/*
 * Places shield collectibles through the shared AbstractCollectibleProvider logic, taking spacing
 * and parameters from each area's ShieldParameters. Every candidate point is accepted and no
 * offset from the area start applies. A segment qualifies only when its own area or the next
 * segment's area has hazards. Generated points are merged with custom points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class ShieldProvider : AbstractCollectibleProvider<ShieldData>
    {
        /// <summary>
        /// Shared empty instance returned by EmptyData, so no new object is allocated for each
        /// segment without shields.
        /// </summary>
        readonly ShieldData empty = new ShieldData(new List<ProviderPoint>());

        public ShieldProvider(CommonParameters commonParameters,
                              CollectiblePointProvider collectibleProvider,
                              CustomizationProvider customizationProvider) :
            base(commonParameters, collectibleProvider, customizationProvider, AbstractCollectible.Type.Shield)
        { }

        protected override float MinimumDistanceFromOthers(Area area)
        {
            return area.ShieldParameters.minimumDistance;
        }

        protected override float MinimumDistanceFromAreaStart(Area area)
        {
            return 0;
        }

        protected override IProviderParameters ParametersFor(Area area)
        {
            return area.ShieldParameters;
        }

        protected override bool IsValidPoint(Vector2 point, Area area, bool isGroundPoint)
        {
            return true;
        }

        protected override bool IsValidSegment(Area area, int segmentIndex)
        {
            // Also checks the next segment's area, so a segment directly before a hazard area
            // qualifies too.
            return area.HasHazards() || Area(segmentIndex + 1).HasHazards();
        }

        protected override void PointAdded(Vector2 point, bool isGroundPoint)
        {
        }

        protected override ShieldData NewDataWithPoints(List<ProviderPoint> points, IList<CustomizedPoint> customPoints, List<int> pathIndices)
        {
            return new ShieldData(Merged(points, customPoints));
        }

        protected override ShieldData EmptyData()
        {
            return empty;
        }
    }
}
