/*
 * Remembers where the last object was placed and tests whether a candidate point is more than a
 * minimum distance away from it. The test compares squared lengths, so no square root is taken.
 */
using UnityEngine;

namespace Generation
{
    public class PlacementTracker
    {
        Vector2 previousPoint;
        private float minimumDistanceSqr;

        public PlacementTracker() { }

        public void UpdateMinimumDistance(float minimumDistance)
        {
            // Stored squared to match SqrMagnitude in IsFarEnough, so 5 becomes 25.
            minimumDistanceSqr = minimumDistance * minimumDistance;
        }

        public void ObjectPlacedAt(Vector2 point)
        {
            previousPoint = point;
        }

        public bool IsFarEnough(Vector2 potentialPoint)
        {
            return (potentialPoint - previousPoint).SqrMagnitude() > minimumDistanceSqr;
        }

        public bool IsFarEnough(Vector2 potentialPoint, float distance)
        {
            return (potentialPoint - previousPoint).SqrMagnitude() > distance * distance;
        }
    }
}
