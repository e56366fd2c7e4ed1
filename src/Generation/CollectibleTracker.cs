/*
 * Caches the nearest collectible positions of the given types behind and ahead of the caller's
 * position. It asks the CollectiblePointProvider again only when the caller passes the cached next
 * position or a segment is refreshed. Update is the cheap per-point check, and RefreshSegment
 * forces a lookup from the segment's first point.
 */
using UnityEngine;

namespace Generation
{
    public class CollectibleTracker
    {
        private AbstractCollectible.Type[] types;
        readonly CollectiblePointProvider collectibleProvider;

        public CollectibleTracker(CollectiblePointProvider collectibleProvider, params AbstractCollectible.Type[] type)
        {
            this.collectibleProvider = collectibleProvider;
            types = type;
            // The negative x start makes the first Update call do a lookup, because the early
            // return requires lastPosition.x >= 0.
            lastPosition = new Vector2(-10000, 0);
            nextPosition = Vector2.zero;
        }

        public Vector2 lastPosition { get; private set; }
        public Vector2 nextPosition { get; private set; }

        internal void Update(int segmentIndex, int pointIndex, float x)
        {
            // Keeps the cached pair while x is still before the next position, or while no next
            // position is known (zero vector), but only once a last position with x >= 0 exists.
            if ((x < nextPosition.x || nextPosition == Vector2.zero) && lastPosition.x >= 0)
            {
                return;
            }

            UpdateInternal(segmentIndex, pointIndex);
        }

        internal void RefreshSegment(int segmentIndex)
        {
            UpdateInternal(segmentIndex, 0);
        }

        private void UpdateInternal(int segmentIndex, int pointIndex)
        {
            lastPosition = collectibleProvider.GetLastPosition(segmentIndex, pointIndex, types);
            nextPosition = collectibleProvider.GetNextPosition(segmentIndex, pointIndex, types);
        }
    }

}
