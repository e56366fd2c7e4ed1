/*
 * Places energy pickups through AbstractCollectibleProvider and supplies only the area's energy
 * parameters, which give the spacing and the first allowed distance. Every point and every segment
 * is accepted, and nothing is tracked when a point is added. Generated points are merged with the
 * hand-placed energy items. Every segment with nothing returns the same empty instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class EnergyProvider : AbstractCollectibleProvider<EnergyData>
    {
        /// <summary>
        /// EmptyData returns this same object on every call, so its point list is shared by all
        /// empty segments.
        /// </summary>
        readonly EnergyData empty = new EnergyData(new List<ProviderPoint>());

        public EnergyProvider(CommonParameters commonParameters, CollectiblePointProvider collectibleProvider, CustomizationProvider customizationProvider)
            : base(commonParameters, collectibleProvider, customizationProvider, AbstractCollectible.Type.Energy)
        {
        }

        protected override float MinimumDistanceFromOthers(Area area)
        {
            return area.EnergyParameters.minimumDistance;
        }

        protected override float MinimumDistanceFromAreaStart(Area area)
        {
            return area.EnergyParameters.firstEnergyAt;
        }

        protected override bool IsValidPoint(Vector2 point, Area area, bool isGroundPoint)
        {
            return true;
        }

        protected override bool IsValidSegment(Area area, int segmentIndex)
        {
            return true;
        }

        protected override void PointAdded(Vector2 point, bool isGroundPoint)
        {
        }

        protected override IProviderParameters ParametersFor(Area area)
        {
            return area.EnergyParameters;
        }

        protected override EnergyData NewDataWithPoints(List<ProviderPoint> points, IList<CustomizedPoint> customPoints, List<int> pathIndices)
        {
            // pathIndices is not used here; only the positions are kept.
            return new EnergyData(Merged(points, customPoints));
        }

        protected override EnergyData EmptyData()
        {
            return empty;
        }
    }
}
