/*
 * Places teleport collectibles through the shared AbstractCollectibleProvider logic, taking
 * spacing and parameters from each area's TeleportParameters. It accepts every point and every
 * segment, and no offset from the area start applies. Generated points are merged with custom
 * points, and an empty result reuses one shared instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class TeleportProvider : AbstractCollectibleProvider<TeleportData>
    {
        readonly TeleportData empty = new TeleportData(new List<ProviderPoint>());

        public TeleportProvider(CommonParameters commonParameters,
                                CollectiblePointProvider collectibleProvider,
                                CustomizationProvider customizationProvider) :
            base(commonParameters, collectibleProvider, customizationProvider, AbstractCollectible.Type.Teleport)
        { }

        protected override float MinimumDistanceFromOthers(Area area)
        {
            return area.TeleportParameters.minimumDistance;
        }

        protected override float MinimumDistanceFromAreaStart(Area area)
        {
            return 0;
        }

        protected override IProviderParameters ParametersFor(Area area)
        {
            return area.TeleportParameters;
        }

        protected override bool IsValidPoint(Vector2 point, Area area, bool isGroundPoint)
        {
            return true;
        }

        protected override bool IsValidSegment(Area area, int segmentIndex)
        {
            // Places no condition on neighbouring areas, so any segment may receive a teleport.
            return true;
        }

        protected override void PointAdded(Vector2 point, bool isGroundPoint)
        {
        }

        protected override TeleportData NewDataWithPoints(List<ProviderPoint> points, IList<CustomizedPoint> customPoints, List<int> pathIndices)
        {
            return new TeleportData(Merged(points, customPoints));
        }

        protected override TeleportData EmptyData()
        {
            return empty;
        }
    }
}
