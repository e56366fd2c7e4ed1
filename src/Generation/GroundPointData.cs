/*
 * Carries the array of sampled ground points for one segment, as built by GroundPointProvider.
 */
using UnityEngine;

namespace Generation
{
    public class GroundPointData
    {
        public GroundPointData(Vector2[] points)
        {
            this.points = points;
        }

        public Vector2[] points { get; private set; }
    }
}
