/*
 * Builds each segment's big-coin points only from hand-placed customization, with no procedural
 * placement. It asks the customization provider for the segment's data and takes the points filed
 * under this provider's data type. Each point becomes an absolute position marked true, the same
 * flag customized points get elsewhere. The points are wrapped in BigCoinData with a fixed colour
 * and 10 passed to the base.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class BigCoinData : PointData
    {
        public static readonly Color color = new Color(0.8f, 0.6f, 0.1f);
        public BigCoinData(List<ProviderPoint> points)
            : base(points, color, 10) { }
    }

    public class BigCoinProvider : AbstractProvider<BigCoinData>
    {
        private readonly CustomizationProvider customizationProvider;

        public BigCoinProvider(CommonParameters commonParameters, CustomizationProvider customizationProvider) 
            : base(commonParameters)
        {
            this.customizationProvider = customizationProvider;
        }

        protected override BigCoinData Generate(int segmentIndex)
        {
            List<ProviderPoint> points = new List<ProviderPoint>();
            // Customized points are stored per data type, so GetDataType picks out this provider's
            // share of the segment's customization.
            CustomizationData customizationData = customizationProvider.DataFor(segmentIndex);
            IList<CustomizedPoint> collectiblePoints = customizationData.PointsFor(GetDataType());
            foreach (CustomizedPoint cp in collectiblePoints)
            {
                points.Add(new ProviderPoint(cp.AbsolutePoint(), true));
            }

            return new BigCoinData(points);
        }

        public override void DebugDraw(int index)
        {
            DataFor(index).DebugDraw();
        }
    }
}
