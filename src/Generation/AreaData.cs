using UnityEngine;

namespace Generation
{
    // The area of one segment; in an area's last segment also the next area, which the ground blends into.
    public class AreaData
    {
        public readonly Area current;
        public readonly Area upcoming;

        public AreaData(Area current) : this(current, null)
        {
        }

        public AreaData(Area current, Area upcoming)
        {
            this.current = current;
            this.upcoming = upcoming;
        }

        public bool blended
        {
            get { return upcoming != null; }
        }

        public Vector2 startPoint
        {
            get { return current.segmentStart; }
        }

        // Where the next segment starts: on the slope of the area the segment ends in.
        public Vector2 endPoint
        {
            get { return (upcoming ?? current).segmentEnd; }
        }

        public void DebugDraw(int index, bool invalid)
        {
            var color = index % 2 == 0 ? current.definition.debugColor : current.definition.debugColor2;
            Debug.DrawLine(startPoint, endPoint, invalid ? Color.red : color);
            if (blended)
            {
                Debug.DrawLine(upcoming.areaStartForGenerators, upcoming.areaStartForGenerators + Vector2.up * 10, upcoming.definition.debugColor);
            }
        }
    }
}
