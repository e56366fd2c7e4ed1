/*
 * Places super-magnet collectibles through the shared AbstractCollectibleProvider logic, taking
 * spacing and parameters from each area's SuperMagnetParameters. Unlike the shield and slow-motion
 * providers, it accepts every point and every segment. Placement is therefore limited only by the
 * base class, the probability and the spacing settings. Generated points are merged with custom
 * points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class SuperMagnetProvider : AbstractCollectibleProvider<SuperMagnetData>
    {
        /// <summary>
        /// Shared empty instance returned by EmptyData, so no new object is allocated for each
        /// segment without magnets.
        /// </summary>
        readonly SuperMagnetData empty = new SuperMagnetData(new List<ProviderPoint>());

        public SuperMagnetProvider(CommonParameters commonParameters,
                                   CollectiblePointProvider collectibleProvider,
                                   CustomizationProvider customizationProvider) :
            base(commonParameters, collectibleProvider, customizationProvider, AbstractCollectible.Type.SuperMagnet)
        { }
        protected override float MinimumDistanceFromOthers(Area area)
        {
            return area.SuperMagnetParameters.minimumDistance;
        }

        protected override float MinimumDistanceFromAreaStart(Area area)
        {
            return 0;
        }

        protected override IProviderParameters ParametersFor(Area area)
        {
            return area.SuperMagnetParameters;
        }

        protected override bool IsValidPoint(Vector2 point, Area area, bool isGroundPoint)
        {
            return true;
        }

        /// <summary>
        /// Places no condition on neighbouring areas, so any segment may receive a magnet.
        /// </summary>
        protected override bool IsValidSegment(Area area, int segmentIndex)
        {
            return true;
        }

        protected override void PointAdded(Vector2 point, bool isGroundPoint)
        {
        }

        protected override SuperMagnetData NewDataWithPoints(List<ProviderPoint> points, IList<CustomizedPoint> customPoints, List<int> pathIndices)
        {
            return new SuperMagnetData(Merged(points, customPoints));
        }

        protected override SuperMagnetData EmptyData()
        {
            return empty;
        }
    }
}
