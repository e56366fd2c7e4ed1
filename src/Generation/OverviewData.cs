/*
 * Reduces each segment's ground points to the turning points where the terrain switches between
 * rising and falling, plus the segment's lowest point. OverviewProvider walks a segment's points
 * and flips its ascending flag whenever a point moves against the current direction, recording
 * that point. It then scans the next segment only far enough to append the first turning point
 * beyond this one. The ascending flag and previous point are fields, so they carry from one
 * Generate call to the next, and results depend on the order segments are generated in. AscendsAt
 * and LowestGroundPointInRange read these summaries back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation {
    public class OverviewData {
        private const float MinimumAscension = 10;

        private readonly List<Vector2> phaseShifts;

        public OverviewData(List<Vector2> phaseShifts, Vector2 lowestPoint) {
            this.phaseShifts = phaseShifts;
            this.lowestPoint = lowestPoint;
        }

        public Vector2 lowestPoint { get; private set; }

        public bool AscendsAt(Vector2 point) {
            // Find returns Vector2.zero when no turning point lies to the right, and that case
            // counts as not ascending.
            Vector2 phaseShift = phaseShifts.Find(match => match.x > point.x);
            if (phaseShift == Vector2.zero) return false;
            
            // The climb must exceed MinimumAscension: a turning point at y 30 seen from y 15 rises
            // 15 and returns true, while one at y 22 rises 12 and returns false.
            return phaseShift.y - point.y > MinimumAscension;
        }
        public void DebugDraw(int index) {
            foreach (Vector2 shift in phaseShifts)
                DebugUtils.VerticalMarker(shift, Color.grey, 2);
            // Even and odd indices get different colours so neighbouring segments' lowest-point
            // rays can be told apart.
            Color end = index % 2 == 0 ? Color.red : Color.green;
            DebugUtils.DrawRay(new Vector3(lowestPoint.x, lowestPoint.y, 0), Vector3.down, end);
        }
    }

    public class OverviewProvider : AbstractProvider<OverviewData> {
        private readonly GroundPointProvider groundPointProvider;

        private bool ascending;
        /// <summary>
        /// With ascending false and this start height, the first point of the first segment always
        /// counts as a rise, so it flips the flag and is recorded.
        /// </summary>
        private Vector2 previousPoint = new Vector2(0, float.MinValue);

        public OverviewProvider(CommonParameters commonParameters, GroundPointProvider groundPointProvider) : base(commonParameters) {
            this.groundPointProvider = groundPointProvider;
        }

        protected override OverviewData Generate(int segmentIndex) {
            var groundPointData  = groundPointProvider.DataFor(segmentIndex);
            var list = new List<Vector2>();
            // Starting at float.MaxValue lets the first point always replace it; a segment with no
            // points keeps this value.
            var lowestPoint = new Vector2(float.MaxValue, float.MaxValue);
            foreach (Vector2 point in groundPointData.points) {
                if (PhaseShifted(point, previousPoint)) {
                    ascending = !ascending;
                    list.Add(point);
                }
                previousPoint = point;
                if (point.y < lowestPoint.y) lowestPoint = point;
            }
            // A local copy is used, and ascending is not flipped here, so the lookahead leaves the
            // state for the next segment's Generate untouched.
            var lastPoint = previousPoint;
            GroundPointData nextGroundPointData = groundPointProvider.DataFor(segmentIndex + 1);
            foreach (Vector2 point in nextGroundPointData.points) {
                if (PhaseShifted(point, lastPoint)) {
                    list.Add(point);
                    break;
                }
                lastPoint = point;
            }
            return new OverviewData(list, lowestPoint);
        }

        private bool PhaseShifted(Vector2 point, Vector2 comparisonPoint) {
            return (ascending && point.y < comparisonPoint.y) ||  
                     (!ascending && point.y > comparisonPoint.y);
        }

        internal Vector2 LowestGroundPointInRange(float minX, float maxX) {
            // Covers every segment from the one holding minX to the one holding maxX; for example,
            // with lowest y values of 4, -2 and 1 in those segments, the point with y -2 is
            // returned.
            var startIndex = SegmentForX(minX);
            var endIndex = SegmentForX(maxX);
            var lowestPoint = DataFor(startIndex).lowestPoint;
            for (var segmentIndex = startIndex + 1; segmentIndex <= endIndex; segmentIndex++) {
                var point = DataFor(segmentIndex).lowestPoint;
                if (point.y < lowestPoint.y)
                    lowestPoint = point;
            }
            return lowestPoint;
        }

        public override void DebugDraw(int index) { }
    }


}
