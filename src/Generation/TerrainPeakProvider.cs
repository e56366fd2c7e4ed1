/*
 * Builds, for each segment, a coarse line of the highest terrain in each 8-unit bucket. It
 * combines ground height with the tops of nearby islands, then widens each peak across
 * neighbouring buckets. A rolling buffer of ground samples is filled up to three segments ahead
 * and trimmed behind. Because of that trimming, segments must be requested in increasing index
 * order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class TerrainPeakProvider : AbstractProvider<TerrainPeakData>
    {
        public const float BucketSize = 8f;
        const int BucketsPerSegment = 4;

        private readonly GroundProvider groundProvider;
        private readonly IslandProvider islandProvider;

        /// <summary>
        /// Holds one ground sample per bucket, from currentBucketStart up to but excluding
        /// currentBucketEnd, indexed by bucket minus currentBucketStart. Island tops are raised
        /// into these samples in place.
        /// </summary>
        private CyclicList<Vector2> heightData = new CyclicList<Vector2>(Mathf.CeilToInt(64f), usesObjectPool: false);
        private int currentBucketEnd;
        private int currentBucketStart;

        public TerrainPeakProvider(CommonParameters commonParameters, GroundProvider groundProvider, IslandProvider islandProvider) :
            base(commonParameters)
        {
            this.groundProvider = groundProvider;
            this.islandProvider = islandProvider;
        }

        protected override TerrainPeakData Generate(int segmentIndex)
        {
            // Fills the buffer up to the start of segment index+3, for example x=160 for segment
            // 2, so the island pass and the smoothing window have data ahead.
            float currentX = (segmentIndex + 3) * 32;

            while (heightData.Count == 0 || heightData.Last().x < currentX)
            {
                var vertex = groundProvider.GroundVertexAtX(currentBucketEnd * BucketSize);
                heightData.AddLast(vertex.point);
                currentBucketEnd++;
            }

            // Visits the previous, current and next two segments' islands, skipping negative
            // indices, because their vertices can fall into buffered buckets.
            for (int s = -1; s < 3; s++)
            {
                if (segmentIndex + s < 0)
                {
                    continue;
                }
                IslandData islandData = islandProvider.DataFor(segmentIndex + s);
                var islands = islandData.islands;
                foreach (var island in islands)
                {
                    var islandVertices = island.vertices;
                    // Uses every fourth island vertex, raising a bucket only when that vertex is
                    // higher and the bucket is buffered.
                    for (int i = 0; i < islandVertices.Count; i += 4)
                    {
                        var vertex = islandVertices[i];
                        int bucket = Mathf.FloorToInt(vertex.point.x / BucketSize);
                        if (bucket >= currentBucketStart && bucket < currentBucketEnd)
                        {
                            var data = heightData[bucket - currentBucketStart];
                            data.y = Mathf.Max(data.y, vertex.point.y);
                            // Vector2 is a struct, so the changed copy must be written back into
                            // the buffer.
                            heightData[bucket - currentBucketStart] = data;
                        }
                    }
                }
            }

            // Adds one bucket of overlap on each side, so segment 2 covers buckets 7 to 12. The
            // lower bound is clamped to 0 for segment 0.
            int firstBucket = Mathf.Max(0, segmentIndex * BucketsPerSegment - 1);
            int lastBucket = (segmentIndex + 1) * BucketsPerSegment + 1;

            List<Vector2> result = new List<Vector2>(BucketsPerSegment);
            for (int b = firstBucket; b < lastBucket; b++)
            {
                var fromHighestPoint = heightData[b - currentBucketStart];
                float averageHeight = 0;
                int maxPointRange = 4;
                float maxPoint = fromHighestPoint.y;
                // Takes the highest of the neighbours within ±4 buckets, each pulled toward the
                // centre by a weight that falls from 1 to 0.2. For example, a neighbour 2 buckets
                // away at height 10 beside a centre at 0 gives Lerp(0,10,0.6)=6.
                for (int i = -maxPointRange; i <= maxPointRange; i++)
                {
                    float weight = 1 - Mathf.Abs(i / (maxPointRange + 1f));
                    int bucket = b + i;
                    if (bucket >= currentBucketStart && bucket < currentBucketEnd)
                    {
                        float height = heightData[bucket - currentBucketStart].y;
                        float weightedPoint = Mathf.Lerp(fromHighestPoint.y, height, weight);
                        maxPoint = Mathf.Max(maxPoint, weightedPoint);
                        averageHeight += height;
                    }
                    else
                    {
                        averageHeight += fromHighestPoint.y;
                    }
                }
                averageHeight /= 9;
                averageHeight = maxPoint;

                fromHighestPoint.y = averageHeight;
                result.Add(fromHighestPoint);
            }

            // Drops samples older than firstBucket - 1, keeping one bucket behind this segment's
            // range.
            while (currentBucketStart < firstBucket - 1)
            {
                heightData.RemoveFirst();
                currentBucketStart++;
            }

            return new TerrainPeakData(result, firstBucket);
        }
        public override void DebugDraw(int index)
        {
        }
    }
}
