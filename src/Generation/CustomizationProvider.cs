/*
 * Builds, for one segment, a map from a provider's data type to the hand-placed items that fall in
 * that segment. Each item is paired with a ground vertex interpolated from GroundProvider's
 * vertices at the item's x. Generate walks the whole level's customization list on every call, so
 * each segment costs one pass over all items. CustomizationData.PointsFor then gives each provider
 * its own list, or an empty one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    // Splits the level's hand-placed items (LevelParameters.customizationData) per segment and per provider,
    // each on the ground at exactly its x.
    public class CustomizationProvider : AbstractProvider<CustomizationData>
    {
        readonly GroundProvider groundProvider;

        public CustomizationProvider(CommonParameters commonParameters, GroundProvider groundProvider) : base(commonParameters)
        {
            this.groundProvider = groundProvider;
        }

        protected override CustomizationData Generate(int segmentIndex)
        {
            var points = new Dictionary<Type, List<CustomizedPoint>>();
            foreach (var bandAid in levelParameters.customizationData)
            {
                var dataType = DataTypeFor(bandAid.type);
                // Items whose type maps to no provider are dropped, and so are items outside this
                // segment; with a SegmentWidth of 100, say, an item at x 250 floors to segment 2
                // and is kept only there.
                if (dataType == null || Mathf.FloorToInt(bandAid.x / LevelParameters.SegmentWidth) != segmentIndex)
                {
                    continue;
                }
                List<CustomizedPoint> list;
                // Lists are created on first use, so a data type with no item in this segment has
                // no key, and PointsFor returns the shared empty array for it.
                if (!points.TryGetValue(dataType, out list))
                {
                    list = new List<CustomizedPoint>();
                    points.Add(dataType, list);
                }
                list.Add(new CustomizedPoint(GroundAt(segmentIndex, bandAid.x), bandAid));
            }
            return new CustomizationData(points);
        }

        SurfaceVertex GroundAt(int segmentIndex, float x)
        {
            var vertices = groundProvider.DataFor(segmentIndex).vertices;
            // This is the item's offset from the segment start, counted in ground steps; with a
            // Resolution of 0.5 and x 3.3 units past the start, position is 6.6, so index is 6 and
            // t is 0.6, which blends vertices 6 and 7.
            var position = (x - LevelParameters.FirstXAtSegment(segmentIndex)) / LevelParameters.Resolution;
            // The clamp keeps index + 1 inside the list, so at least two ground vertices are
            // needed. For an x past the last vertex t goes above 1, and Vector2.Lerp, which clamps
            // t, then returns the last vertex.
            var index = Mathf.Clamp(Mathf.FloorToInt(position), 0, vertices.Count - 2);
            var t = position - index;
            var a = vertices[index];
            var b = vertices[index + 1];
            // The blended normal is normalised again because a mix of two different unit vectors
            // is shorter than one unit.
            return new SurfaceVertex(Vector2.Lerp(a.point, b.point, t), Vector2.Lerp(a.normal, b.normal, t).normalized);
        }

        static Type DataTypeFor(BandAidType type)
        {
            // Bush and Rock both go to the rolling hazard provider. Any type not listed gives
            // null, and Generate skips that item.
            switch (type)
            {
                case BandAidType.Coin: return typeof(CoinData);
                case BandAidType.BigCoin: return typeof(BigCoinData);
                case BandAidType.Boost: return typeof(BoostData);
                case BandAidType.Shield: return typeof(ShieldData);
                case BandAidType.SlowMotion: return typeof(SlowMotionData);
                case BandAidType.SuperMagnet: return typeof(SuperMagnetData);
                case BandAidType.Teleport: return typeof(TeleportData);
                case BandAidType.Bombs: return typeof(AirbombData);
                case BandAidType.Energy: return typeof(EnergyData);
                case BandAidType.Key: return typeof(KeyData);
                case BandAidType.Balloon: return typeof(BalloonData);
                case BandAidType.Poison: return typeof(PoisonSprayerData);
                case BandAidType.Bush:
                case BandAidType.Rock: return typeof(RollingHazardData);
                case BandAidType.BlackHole: return typeof(BlackHoleData);
                case BandAidType.IceCubes: return typeof(IceCubeData);
                case BandAidType.Pillar: return typeof(PillarCubeData);
                case BandAidType.Wind: return typeof(WindData);
                default: return null;
            }
        }

        public override void DebugDraw(int index)
        {
        }
    }
}
