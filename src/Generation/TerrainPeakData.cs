/*
 * Stores one segment's peak heights, sampled every BucketSize units starting at bucket
 * firstBucket, and reads them back as a Catmull-Rom curve at any x.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class TerrainPeakData
    {
        public List<Vector2> points;
        public int firstBucket;

        public TerrainPeakData(List<Vector2> points, int firstBucket)
        {
            this.points = points;
            this.firstBucket = firstBucket;
        }

        public void DebugDraw(int index)
        {
            for (int i = 1; i < points.Count; i++)
            {
                Debug.DrawLine(points[i - 1], points[i], Color.black);
            }
        }

        internal Vector2 GetInterpolatedPeakData(float p)
        {
            // For example, p=20 with BucketSize 8 gives bucket 2 and progress 0.5.
            float bucketF = p / TerrainPeakProvider.BucketSize;
            int bucket = Mathf.FloorToInt(bucketF);
            float progress = bucketF - bucket;

            Vector2 v;
            // An x before the stored range clamps to the first point, and one at or past the last
            // stored bucket clamps to the last point. Only buckets in between are evaluated on the
            // spline.
            if (bucket < firstBucket)
            {
                v = points[0];
            }
            else if (bucket >= firstBucket + points.Count - 1)
            {
                v = points[points.Count - 1];
            }
            else
            {
                v = MathUtils.EvaluateCatmullRomSplineAtIndex(points, bucket - firstBucket, progress);
            }
            return v;
        }
    }
}
