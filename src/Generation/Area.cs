/*
 * Describes an area's straight slope and, in each copy, one segment of it. The public constructor
 * draws the area's length in segments from the randomizer and derives the area and first segment
 * end points along the slope. DuplicateAt makes a copy that shares every area-wide value but has a
 * new segment start. The parameter properties ask the definition again on every access. GetBounds
 * gives a box for the segment, widened by the generator amplitudes. GetDecorations picks a
 * decoration list by stage.
 */
using System.Collections.Generic;
using Generation.Decorations;
using Generation.Randomness;
using UnityEngine;

namespace Generation
{
    // A stretch of level built from one AreaDefinition: a straight slope plus the definition's generators over
    // a random number (lengthInSegments) of segments, the last of which blends into the next area.
    // AreaProvider copies it for each of its segments (DuplicateAt).
    public class Area
    {
        public readonly AreaDefinitionData definition;
        public readonly Vector2 areaStart;
        public readonly Vector2 areaEnd;
        public readonly Vector2 areaStartForGenerators;
        public readonly Vector2 segmentStart;
        public readonly Vector2 segmentEnd;
        public readonly Vector2 surfaceNormal;
        public readonly float ascension;
        readonly LevelParameters levelParameters;
        readonly LevelAssets levelAssets;

        public Area(Vector2 start, AreaDefinitionData definition, AreaDefinitionData previous, LevelParameters levelParameters,
                    LevelAssets levelAssets, IRandomizer randomizer, int segmentIndex)
        {
            this.definition = definition;
            this.levelParameters = levelParameters;
            this.levelAssets = levelAssets;
            // The slope, as y change per unit of x, comes from ascensionWithDelta evaluated at the
            // start x with the definition's maxDeltaAt.
            ascension = definition.ascensionWithDelta.GetValue(start.x, definition.maxDeltaAt);
            // (-a, 1) is perpendicular to the slope direction (1, a). Ascension 0 gives (0, 1);
            // ascension 1 gives about (-0.71, 0.71).
            surfaceNormal = new Vector2(-ascension, 1).normalized;
            areaStart = start;
            // A following area starts in the segment that blends into it and then has its own segments.
            var segments = Mathf.Max(1, randomizer.Int(definition.lengthInSegments, true)) + (previous == null ? 0 : 1);
            // Example: 3 drawn segments after a previous area make 4, so areaEnd lies 4 segment
            // widths along the slope from start.
            areaEnd = AlongSlope(start, segments * LevelParameters.SegmentWidth);
            // It takes over in the middle of the blended segment (see AreaProvider.CalculateBlendedStartPoint).
            areaStartForGenerators = previous == null ? start : AlongSlope(start, LevelParameters.SegmentWidth / 2);
            segmentStart = start;
            // The first copy's segment is the first segment width of the area.
            segmentEnd = AlongSlope(start, LevelParameters.SegmentWidth);
        }

        /// <summary>
        /// Copies every area-wide value and recomputes only the segment end from the new start.
        /// </summary>
        Area(Area area, Vector2 segmentStart)
        {
            definition = area.definition;
            levelParameters = area.levelParameters;
            levelAssets = area.levelAssets;
            ascension = area.ascension;
            surfaceNormal = area.surfaceNormal;
            areaStart = area.areaStart;
            areaEnd = area.areaEnd;
            areaStartForGenerators = area.areaStartForGenerators;
            this.segmentStart = segmentStart;
            segmentEnd = AlongSlope(segmentStart, LevelParameters.SegmentWidth);
        }

        public Area DuplicateAt(Vector2 segmentStart)
        {
            return new Area(this, segmentStart);
        }

        public bool IsLastSegment
        {
            // Example with width W and areaEnd at 4W: the segment ending at 4W gives 4.5W > 4W and
            // is last. The one ending at 3W gives 3.5W, which is not greater, so it is not last.
            get { return segmentEnd.x + LevelParameters.SegmentWidth / 2 > areaEnd.x; }
        }

        Vector2 AlongSlope(Vector2 from, float distance)
        {
            // The distance is taken in x, not along the slope's length. y rises by distance times
            // ascension.
            return new Vector2(from.x + distance, from.y + distance * ascension);
        }

        public float AscensionAt(float x)
        {
            // Returns the slope's height at x relative to the segment start's y, not an absolute
            // y.
            return (x - segmentStart.x) * ascension;
        }

        // The segment's slope widened by the generators' amplitudes.
        public Bounds GetBounds()
        {
            float margin = 0;
            foreach (var generator in definition.generators)
            {
                if (generator.enabled)
                {
                    // The amplitude is evaluated at the segment's x offset from where the
                    // generators start, not from the area start.
                    var amplitude = Mathf.Abs(generator.amplitude.GetValue(segmentStart.x - areaStartForGenerators.x, definition.maxDeltaAt));
                    // A boosted amplitude counts twice and Perlin noise counts 2.5 times. Example:
                    // a boosted Perlin generator with amplitude 2 adds 2 * 2 * 2.5 = 10 to the
                    // margin. Disabled generators add nothing.
                    margin += amplitude * (generator.amplitudeBoost ? 2 : 1) * (generator.type == GeneratorDefinition.Type.PerlinNoise ? 2.5f : 1);
                }
            }
            var bounds = new Bounds();
            // The box spans the segment in x. In y it spans the lower to the higher slope end,
            // plus the margin on both sides. z stays 0.
            bounds.SetMinMax(new Vector3(segmentStart.x, Mathf.Min(segmentStart.y, segmentEnd.y) - margin, 0),
                             new Vector3(segmentEnd.x, Mathf.Max(segmentStart.y, segmentEnd.y) + margin, 0));
            return bounds;
        }

        // Stage 0: the level's decorations (or the area's own), 1: the front pool, 2: the back pool.
        public IList<DecorationAsset> GetDecorations(int stage)
        {
            switch (stage)
            {
                case 1:
                    return levelAssets.frontPoolDecorations;
                case 2:
                    return levelAssets.backPoolDecorations;
                default:
                    // Any stage other than 1 or 2, negatives included, gets this list.
                    return definition.overrideDecorations ? definition.decorations : levelAssets.decorations;
            }
        }

        public bool HasHazards()
        {
            // Only these six parameter sets are checked. Balloons, ceiling and wind do not count.
            return AirbombParameters.enabled || BlackHoleParameters.enabled || IceCubeParameters.enabled || PillarParameters.enabled
                || PoisonSprayerParameters.enabled || RollingHazardParameters.enabled;
        }

        /// <summary>
        /// Each access calls the definition's getter again with the level parameters. Nothing is
        /// stored on the area.
        /// </summary>
        public AirbombParameters AirbombParameters { get { return definition.GetAirbombParameters(levelParameters); } }
        public BalloonParameters BalloonParameters { get { return definition.GetBalloonParameters(levelParameters); } }
        public BlackHoleParameters BlackHoleParameters { get { return definition.GetBlackHoleParameters(levelParameters); } }
        public BoostParameters BoostParameters { get { return definition.GetBoostParameters(levelParameters); } }
        public CoinParameters CoinParameters { get { return definition.GetCoinParameters(levelParameters); } }
        public EnergyParameters EnergyParameters { get { return definition.GetEnergyParameters(levelParameters); } }
        public IceCubeParameters IceCubeParameters { get { return definition.GetIceCubeObstacleParameters(levelParameters); } }
        public CoinParameters IslandCoinParameters { get { return definition.GetIslandCoinParameters(levelParameters); } }
        public KeyParameters KeyParameters { get { return definition.GetKeyParameters(levelParameters); } }
        public PillarParameters PillarParameters { get { return definition.GetPillarParameters(levelParameters); } }
        public PoisonSprayerParameters PoisonSprayerParameters { get { return definition.GetPoisonSprayerParameters(levelParameters); } }
        public RollingHazardParameters RollingHazardParameters { get { return definition.GetRollingHazardParameters(levelParameters); } }
        public ShieldParameters ShieldParameters { get { return definition.GetShieldParameters(levelParameters); } }
        public SlowMotionParameters SlowMotionParameters { get { return definition.GetSlowMotionParameters(levelParameters); } }
        public SuperMagnetParameters SuperMagnetParameters { get { return definition.GetSuperMagnetParameters(levelParameters); } }
        public TeleportParameters TeleportParameters { get { return definition.GetTeleportParameters(levelParameters); } }
        /// <summary>
        /// Ceiling and wind settings are read from the definition fields directly, without the
        /// level parameters.
        /// </summary>
        public CeilingParameters CeilingParameters { get { return definition.ceilingParameters; } }
        public WindParameters WindParameters { get { return definition.windParameters; } }
    }
}
