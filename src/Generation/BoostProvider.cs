/*
 * Places boosts through the shared collectible placement base, which gets the area's boost
 * settings from this class. These settings are the spacing between boosts, the distance from the
 * area start to the first boost, and a validity rule. Ground points are kept only where the
 * terrain ahead rises, unless the area turns that check off. Generated points are merged with
 * customized points into BoostData, and EmptyData hands back one shared empty instance.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Generation
{
    public class BoostProvider : AbstractCollectibleProvider<BoostData>
    {
        private readonly GroundProvider groundProvider;
        private readonly BoostData empty = new BoostData(new List<ProviderPoint>());
        public BoostProvider(CommonParameters commonParameters, CollectiblePointProvider collectibleProvider, GroundProvider groundProvider, CustomizationProvider customizationProvider) :
            base(commonParameters, collectibleProvider, customizationProvider, AbstractCollectible.Type.Boost)
        {
            this.groundProvider = groundProvider;
        }

        protected override float MinimumDistanceFromOthers(Area area)
        {
            return area.BoostParameters.minimumDistance;
        }

        protected override float MinimumDistanceFromAreaStart(Area area)
        {
            return area.BoostParameters.firstBoostAt;
        }

        protected override IProviderParameters ParametersFor(Area area)
        {
            return area.BoostParameters;
        }

        protected override bool IsValidPoint(Vector2 point, Area area, bool isGroundPoint)
        {
            // Non-ground points always pass; a ground point passes if the area ignores ground
            // angle or AscendsAt finds a steep enough rise ahead.
            return !isGroundPoint || area.BoostParameters.ignoreGroundAngle || AscendsAt(point, area.BoostParameters.slopeThreshold);
        }

        protected override bool IsValidSegment(Area area, int segmentIndex)
        {
            return true;
        }

        protected override void PointAdded(Vector2 point, bool isGroundPoint)
        {

        }

        protected override BoostData NewDataWithPoints(List<ProviderPoint> points, IList<CustomizedPoint> customPoints, List<int> pathIndices)
        {
            return new BoostData(Merged(points, customPoints));
        }

        protected override BoostData EmptyData()
        {
            return empty;
        }
        /// <summary>
        /// Samples the ground at x offsets 5, 7, ..., 19 ahead of the position (eight samples) and
        /// returns true at the first whose slope from the position reaches the threshold. Example:
        /// position (0,0), threshold 0.1, sample at (5,0.6) gives 0.12, so it returns true.
        /// </summary>
        private bool AscendsAt(Vector2 position, float slopeThreshold)
        {
            for (float i = 5; i < 20; i += 2)
            {
                SurfaceVertex vertex = groundProvider.GroundVertexAtX(position.x + i);
                if ((vertex.point.y - position.y) / (vertex.point.x - position.x) < slopeThreshold)
                    continue;
                return true;
            }
            return false;
        }
    }
}
