/*
 * Places black holes as hazards through the generic hazard provider, using each area's
 * BlackHoleParameters for spacing, enabling and a start offset. Surface-generated black holes are
 * lifted along the vertex normal, while customized ones use their absolute positions. They also
 * reserve space against collectibles.
 */
using UnityEngine;

namespace Generation
{
    public class BlackHoleProvider : AbstractHazardProvider<BlackHoleData>
    {
        /// <summary>
        /// Shared empty result built from default parameters and returned for every segment without
        /// black holes.
        /// </summary>
        private BlackHoleData empty = new BlackHoleData(new BlackHoleParameters());

        public BlackHoleProvider(CommonParameters commonParameters, GroundProvider groundProvider,
            IslandProvider islandProvider, CollectiblePointProvider collectibleProvider, CustomizationProvider customizationProvider)
                : base(commonParameters, groundProvider, islandProvider, collectibleProvider, customizationProvider) { }

        protected override float GetSize()
        {
            // This size also sets how far a generated black hole is lifted off the surface.
            return 20;
        }

        protected override float MinimumDistance(Area area)
        {
            return area.BlackHoleParameters.minimumDistance;
        }

        protected override IProviderParameters ParametersFor(Area area)
        {
            return area.BlackHoleParameters;
        }

        protected override bool IsValidPoint(Vector2 point, Area area)
        {
            // Points closer to the area start than firstBlackHoleAt are rejected, so 0 allows them
            // right from the start.
            return point.x >= area.areaStart.x + area.BlackHoleParameters.firstBlackHoleAt;
        }

        protected override BlackHoleData NewData(Area area)
        {
            return new BlackHoleData(area.BlackHoleParameters);
        }

        protected override BlackHoleData EmptyData()
        {
            return empty;
        }
        protected override void AddHazard(Area area, int segmentIndex, BlackHoleData data, SurfaceVertex vertex)
        {
            // Example: vertex (100, 0) with normal (0, 1) and heightOffset 5 gives a black hole at
            // (100, 25).
            data.AddBlackHole(new ProviderPoint(vertex.point + vertex.normal * (GetSize() + area.BlackHoleParameters.heightOffset), false));
        }

        protected override void AddHazard(BlackHoleData data, Area area, int segmentIndex, CustomizedPoint point)
        {
            // Customized points are placed at their absolute position without lift, and the true
            // flag separates them from generated ones.
            data.AddBlackHole(new ProviderPoint(point.AbsolutePoint(), true));
        }

        protected override bool ReservesCollectibleSpace(Area area)
        {
            return true;
        }

    }
}
