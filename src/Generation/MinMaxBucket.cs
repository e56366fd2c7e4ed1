using UnityEngine;

namespace Generation
{
    // The lowest and highest y seen in each size-wide bucket of x between minX and maxX.
    public class MinMaxBucket
    {
        readonly float size;
        readonly float minX;
        readonly float[] min;
        readonly float[] max;

        public MinMaxBucket(float size, float minX, float maxX)
        {
            this.size = size;
            this.minX = minX;
            var count = Mathf.Max(1, Mathf.CeilToInt((maxX - minX) / size) + 1);
            min = new float[count];
            max = new float[count];
            for (var i = 0; i < count; i++)
            {
                min[i] = float.MaxValue;
                max[i] = float.MinValue;
            }
        }

        public void AddEntry(float x, float y)
        {
            var bucket = Mathf.Clamp(Mathf.FloorToInt((x - minX) / size), 0, min.Length - 1);
            min[bucket] = Mathf.Min(min[bucket], y);
            max[bucket] = Mathf.Max(max[bucket], y);
        }
    }
}
