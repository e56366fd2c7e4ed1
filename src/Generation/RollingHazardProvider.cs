/*
 * Places rolling hazards through the shared hazard placement base, supplying per-area spacing, a
 * start offset and the parameter set, and reserving no collectible space. A generated hazard sits
 * on its ground vertex pushed 3 units along the normal; a customized one uses its absolute point.
 * Both get a randomised scale plus the area's overtake, speed and direction settings.
 */
using UnityEngine;
using Random = System.Random;

namespace Generation
{
    public class RollingHazardProvider : AbstractHazardProvider<RollingHazardData>
    {
        /// <summary>
        /// Shared instance returned by EmptyData, whereas NewData creates a fresh instance on every
        /// call.
        /// </summary>
        private RollingHazardData empty = new RollingHazardData();
        public RollingHazardProvider(CommonParameters commonParameters, GroundProvider groundProvider, IslandProvider islandProvider, CollectiblePointProvider collectibleProvider, CustomizationProvider customizationProvider) 
            : base(commonParameters, groundProvider, islandProvider, collectibleProvider, customizationProvider){}

        protected override float GetSize()
        {
            return 3;
        }

        protected override float MinimumDistance(Area area)
        {
            return area.RollingHazardParameters.minimumDistance;
        }

        protected override IProviderParameters ParametersFor(Area area)
        {
            return area.RollingHazardParameters;
        }

        protected override bool IsValidPoint(Vector2 point, Area area)
        {
            // Example: area start x 100 and firstBushAt 20 reject a point at x 110 and accept one
            // at x 120.
            return point.x >= area.areaStart.x + area.RollingHazardParameters.firstBushAt;
        }

        protected override RollingHazardData NewData(Area area)
        {
            return new RollingHazardData();
        }
        protected override RollingHazardData EmptyData()
        {
            return empty;
        }

        protected override void AddHazard(Area area, int segmentIndex, RollingHazardData data, SurfaceVertex vertex)
        {
            // Pushing along the normal by GetSize lifts the hazard off the surface: a vertex at
            // (10,0) with normal (0,1) gives (10,3).
            AddRollingHazard(data, area, new ProviderPoint(vertex.point + vertex.normal * GetSize(), false));
        }

        protected override void AddHazard(RollingHazardData data, Area area, int segmentIndex, CustomizedPoint point)
        {
            AddRollingHazard(data, area, new ProviderPoint(point.AbsolutePoint(), true));
        }

        private void AddRollingHazard(RollingHazardData data, Area area, ProviderPoint position)
        {

            // Draws one random value per hazard, so hazards in the same area can differ in size.
            float scale = area.RollingHazardParameters.scale * area.RollingHazardParameters.randomScaleMultiplier.Lerp(randomizer.Float());

            data.AddRollingHazard(position, area.RollingHazardParameters.enableOvertake, area.RollingHazardParameters.overtakeDistance, area.RollingHazardParameters.absoluteOvertakeMeters,
              area.RollingHazardParameters.speedMultiplier, area.RollingHazardParameters.ReverseDirection, scale);

        }
        protected override bool ReservesCollectibleSpace(Area area)
        {
            return false;
        }
    }
}
