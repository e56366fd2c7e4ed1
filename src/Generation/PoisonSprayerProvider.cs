/*
 * Gives the shared hazard placement base the poison-sprayer specifics: a fixed size of 5, spacing
 * and on/off settings read from each area's PoisonSprayerParameters, and a rule that sprayers
 * start a set distance into the area. Each chosen vertex becomes a PoisonSprayerPoint, flagged as
 * custom only when it comes from a customized point. Sprayers also reserve collectible space.
 */
using UnityEngine;

namespace Generation {
    public class PoisonSprayerProvider : AbstractHazardProvider<PoisonSprayerData> {
        /// <summary>
        /// One shared instance is returned for every empty segment, so callers all receive the same
        /// object.
        /// </summary>
        private PoisonSprayerData empty = new PoisonSprayerData();

        public PoisonSprayerProvider(CommonParameters commonParameters, GroundProvider groundProvider, IslandProvider islandProvider, CollectiblePointProvider collectibleProvider, CustomizationProvider customizationProvider) : base(commonParameters, groundProvider, islandProvider, collectibleProvider, customizationProvider) { }
        protected override float GetSize() {
            return 5;
        }
        protected override float MinimumDistance(Area area) {
            return area.PoisonSprayerParameters.minimumDistance;
        }

        protected override IProviderParameters ParametersFor(Area area) {
            return area.PoisonSprayerParameters;
        }

        protected override bool IsValidPoint(Vector2 point, Area area) {
            // For example, with an area starting at x 100 and firstSprayerAt 40, only points at x
            // 140 or beyond are accepted.
            return point.x >= area.areaStart.x + area.PoisonSprayerParameters.firstSprayerAt;
        }

        protected override PoisonSprayerData NewData(Area area) {
            return new PoisonSprayerData();
        }

        protected override PoisonSprayerData EmptyData() {
            return empty;
        }

        protected override void AddHazard(Area area, int segmentIndex, PoisonSprayerData data, SurfaceVertex vertex) {
            data.AddPoisonSprayer(new PoisonSprayerPoint(vertex, false));
        }

        protected override void AddHazard(PoisonSprayerData data, Area area, int segmentIndex, CustomizedPoint point) {
            data.AddPoisonSprayer(new PoisonSprayerPoint(point.baseVertex, true));
        }

        protected override bool ReservesCollectibleSpace(Area area) {
            return true;
        }

    }
}
