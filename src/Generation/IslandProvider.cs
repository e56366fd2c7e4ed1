/*
 * Generate picks a segment's islands, either by scanning x in one-unit steps or by taking the
 * level's custom outlines. It then builds the segment's path base from those islands and from the
 * islands of up to two earlier segments. The generation state, nextIslandX and the probability
 * tracker, outlives each call, so the gap after an island can push the next start into a later
 * segment. As an IShapeProvider the class also hands each island's optimised outline and the
 * combined bounds to mesh building.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    // Floating islands: started along the ground with the chance per unit of the area's island parameters (or,
    // if the area has none enabled, the level's), each a rounded slab at a random height above the highest
    // ground under it; or the level's custom island outlines. An island belongs to the segment it starts in;
    // a segment's path base is the upward-facing outline of all islands over it.
    public class IslandProvider : AbstractProvider<IslandData>, IShapeProvider
    {
        /// <summary>
        /// The x step of the scan and the width of one outline column, in units.
        /// </summary>
        const float Step = 1f;
        const float MaxLength = 60f;
        const int SegmentsBack = 2;

        readonly GroundProvider groundProvider;
        readonly ProbabilityTracker probabilityTracker = new ProbabilityTracker();
        /// <summary>
        /// The earliest x at which the next generated island may start; it carries over from one
        /// segment to the next.
        /// </summary>
        float nextIslandX;

        public IslandProvider(CommonParameters commonParameters, GroundProvider groundProvider) : base(commonParameters)
        {
            this.groundProvider = groundProvider;
        }

        protected override IslandData Generate(int segmentIndex)
        {
            // The islands are passed to PathBase directly because they are not yet stored as this
            // segment's data when it runs.
            var islands = levelParameters.useCustomIslands ? CustomIslands(segmentIndex) : GeneratedIslands(segmentIndex);
            var data = new IslandData(islands);
            data.InitSurfaceData(PathBase(segmentIndex, islands));
            return data;
        }

        List<SingleIslandData> GeneratedIslands(int segmentIndex)
        {
            var islands = new List<SingleIslandData>();
            var areaParameters = Area(segmentIndex).definition.islandParameters;
            // The area's settings apply only when they are enabled; otherwise the level's apply,
            // and if those are disabled too, every x below is only marked as disallowed.
            var parameters = areaParameters.enabled ? areaParameters : levelParameters.islandParameters;
            probabilityTracker.SetProbabilityPerUnit(parameters.probability);
            var start = LevelParameters.FirstXAtSegment(segmentIndex);
            for (var x = start; x < start + LevelParameters.SegmentWidth; x += Step)
            {
                if (!parameters.enabled || x < nextIslandX)
                {
                    probabilityTracker.UpdateProbabilityDisallowed(x);
                }
                else if (randomizer.Float() < probabilityTracker.UpdateProbabilityAllowed(x))
                {
                    var length = Mathf.Min(randomizer.Float(parameters.length), MaxLength);
                    islands.Add(CreateIsland(x, length, parameters));
                    // The next island may start only after this one ends plus a random gap; for
                    // example, a start of 120, a length of 30 and a gap of 10 give a nextIslandX
                    // of 160.
                    nextIslandX = x + length + randomizer.Float(parameters.distanceBetween);
                }
            }
            return islands;
        }

        SingleIslandData CreateIsland(float startX, float length, IslandParameters parameters)
        {
            var thickness = randomizer.Float(parameters.thickness);
            var height = randomizer.Float(parameters.heightAboveGround);
            // baseY becomes the highest ground-plus-height found over the island's span, sampled
            // every unit, so the flat baseline lies at least height above the ground at each
            // sampled x.
            var baseY = float.MinValue;
            for (var x = startX; x <= startX + length; x += Step)
            {
                baseY = Mathf.Max(baseY, groundProvider.GroundVertexAtX(x).point.y + height);
            }

            // There are at least 3 columns: a length of 30 gives 30 columns, and a length of 1.5
            // rounds to 2 and is raised to 3.
            var columns = Mathf.Max(3, Mathf.RoundToInt(length / Step));
            var outline = new List<Vector2>(columns * 2);
            // The top edge runs left to right over columns + 1 points and rises at most a quarter
            // of the thickness in the middle; the square root makes it climb steeply near the
            // ends.
            for (var i = 0; i <= columns; i++)
            {
                outline.Add(new Vector2(startX + length * i / columns, baseY + 0.25f * thickness * Mathf.Sqrt(Bulge(i, columns))));
            }
            // The bottom edge runs back from right to left over the inner points only, sinking up
            // to the full thickness. It shares its end points with the top edge, so the outline
            // closes clockwise with no duplicates.
            for (var i = columns - 1; i > 0; i--)
            {
                outline.Add(new Vector2(startX + length * i / columns, baseY - thickness * Mathf.Pow(Bulge(i, columns), 0.6f)));
            }
            return new SingleIslandData(SurfaceVertexUtils.VectorToSurfaceVertex(outline));
        }

        static float Bulge(int i, int columns)
        {
            // A sine hump from 0 at the ends to 1 in the middle. Mathf.Sin(Mathf.PI) comes out as
            // a tiny negative float, and the Max stops Sqrt and Pow from turning that into NaN.
            return Mathf.Max(0, Mathf.Sin(Mathf.PI * i / columns));
        }

        List<SingleIslandData> CustomIslands(int segmentIndex)
        {
            var islands = new List<SingleIslandData>();
            foreach (var custom in levelParameters.customIslands)
            {
                var outline = new List<Vector2>(custom.points);
                // An outline with fewer than three points has no area and is dropped.
                if (outline.Count < 3)
                {
                    continue;
                }
                var minX = float.MaxValue;
                float area = 0;
                // The shoelace sum gives twice the signed area, which is positive when the points
                // run counter-clockwise with y pointing up.
                for (var i = 0; i < outline.Count; i++)
                {
                    var a = outline[i];
                    var b = outline[(i + 1) % outline.Count];
                    minX = Mathf.Min(minX, a.x);
                    area += a.x * b.y - b.x * a.y;
                }
                // A custom island belongs to the segment that holds its leftmost point.
                if (Mathf.FloorToInt(minX / LevelParameters.SegmentWidth) != segmentIndex)
                {
                    continue;
                }
                // Counter-clockwise outlines are reversed, so every island outline is clockwise
                // like the generated ones.
                if (area > 0)
                {
                    outline.Reverse();
                }
                islands.Add(new SingleIslandData(SurfaceVertexUtils.VectorToSurfaceVertex(outline)));
            }
            return islands;
        }

        List<SurfaceVertex> PathBase(int segmentIndex, List<SingleIslandData> islands)
        {
            var start = LevelParameters.FirstXAtSegment(segmentIndex);
            var end = LevelParameters.LastXAtSegment(segmentIndex);
            var result = new List<SurfaceVertex>();
            for (var back = 0; back <= SegmentsBack; back++)
            {
                // An island is stored only in the segment where it starts but can reach forward,
                // so the islands of up to SegmentsBack earlier segments are checked too; segments
                // that are not available are skipped.
                var owner = back == 0 ? islands : IsSegmentAvailable(segmentIndex - back) ? DataFor(segmentIndex - back).islands : null;
                if (owner == null)
                {
                    continue;
                }
                foreach (var island in owner)
                {
                    foreach (var vertex in island.vertices)
                    {
                        // Only vertices whose normal lies within 60 degrees of straight up, and
                        // whose x lies in this segment, count as walkable tops.
                        if (vertex.normal.y > 0.5f && vertex.point.x >= start && vertex.point.x < end)
                        {
                            result.Add(vertex);
                        }
                    }
                }
            }
            // Sorting by x merges the tops of several islands into one left-to-right sequence.
            result.Sort((a, b) => a.point.x.CompareTo(b.point.x));
            return result;
        }

        public List<IList<SurfaceVertex>> GetOptimisedVertexData(int segmentIndex)
        {
            var result = new List<IList<SurfaceVertex>>();
            foreach (var island in DataFor(segmentIndex).islands)
            {
                result.Add(MeshHelpers.OptimizeShape(island.vertices));
            }
            return result;
        }

        public MeshHelpers.ShapeType GetShapeType()
        {
            return MeshHelpers.ShapeType.Island;
        }

        public Bounds GetShapeBounds(int segmentIndex)
        {
            var islands = DataFor(segmentIndex).islands;
            var bounds = new Bounds();
            for (var i = 0; i < islands.Count; i++)
            {
                var islandBounds = MeshHelpers.CalculateBounds(islands[i].vertices);
                // Starting from the first island's bounds keeps the origin out of the result; with
                // no islands, the default zero-size bounds at the origin is returned.
                if (i == 0)
                {
                    bounds = islandBounds;
                }
                else
                {
                    bounds.Encapsulate(islandBounds);
                }
            }
            return bounds;
        }

        public override void DebugDraw(int index)
        {
            DataFor(index).DebugDraw(index);
        }
    }
}
