/*
 * Places slow-motion collectibles through the shared AbstractCollectibleProvider logic, taking
 * spacing and parameters from each area's SlowMotionParameters. Every candidate point is accepted
 * and no offset from the area start applies. A segment qualifies only when airbombs are enabled in
 * its own area or in the next segment's area. Generated points are merged with custom points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class SlowMotionProvider : AbstractCollectibleProvider<SlowMotionData>
    {
        /// <summary>
        /// Shared empty instance returned by EmptyData, so no new object is allocated for each
        /// segment without pickups.
        /// </summary>
        readonly SlowMotionData empty = new SlowMotionData(new List<ProviderPoint>());

        public SlowMotionProvider(CommonParameters commonParameters,
                                  CollectiblePointProvider collectibleProvider,
                                  CustomizationProvider customizationProvider) :
            base(commonParameters, collectibleProvider, customizationProvider, AbstractCollectible.Type.SlowMotion)
        { }

        protected override float MinimumDistanceFromOthers(Area area)
        {
            return area.SlowMotionParameters.minimumDistance;
        }

        protected override float MinimumDistanceFromAreaStart(Area area)
        {
            return 0;
        }

        protected override IProviderParameters ParametersFor(Area area)
        {
            return area.SlowMotionParameters;
        }

        protected override bool IsValidPoint(Vector2 point, Area area, bool isGroundPoint)
        {
            return true;
        }

        protected override bool IsValidSegment(Area area, int segmentIndex)
        {
            // Also checks the next segment's area, so a segment directly before an area with
            // airbombs enabled qualifies too.
            return area.AirbombParameters.enabled || Area(segmentIndex+1).AirbombParameters.enabled;
        }

        protected override void PointAdded(Vector2 point, bool isGroundPoint)
        {
        }

        protected override SlowMotionData NewDataWithPoints(List<ProviderPoint> points, IList<CustomizedPoint> customPoints, List<int> pathIndices)
        {
            return new SlowMotionData(Merged(points, customPoints));
        }

        protected override SlowMotionData EmptyData()
        {
            return empty;
        }
    }
}
