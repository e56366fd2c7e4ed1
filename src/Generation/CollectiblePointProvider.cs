using System;
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    // Turns a segment's item paths into lane groups of candidate points pointSpacing apart, leaving out points
    // too close to the ground. Item and hazard providers then take and reserve these points.
    public class CollectiblePointProvider : AbstractProvider<CollectibleData>
    {
        const float MinimumHeightAboveGround = 1;

        readonly GroundProvider groundProvider;
        readonly CollectiblePathProvider pathProvider;

        public CollectiblePointProvider(CommonParameters commonParameters, GroundProvider groundProvider, CollectiblePathProvider pathProvider)
            : base(commonParameters)
        {
            this.groundProvider = groundProvider;
            this.pathProvider = pathProvider;
        }

        protected override CollectibleData Generate(int segmentIndex)
        {
            var spacing = levelParameters.collectibleParameters.pointSpacing;
            var end = LevelParameters.LastXAtSegment(segmentIndex);
            var groups = new List<CollectibleData.LaneGroup>();
            foreach (var path in pathProvider.DataFor(segmentIndex).paths)
            {
                var points = new List<SurfaceVertex>();
                var lastX = float.MinValue;
                foreach (var vertex in path.vertices)
                {
                    var point = vertex.point;
                    if (point.x < end && point.x >= lastX + spacing - 0.01f
                        && point.y - groundProvider.GroundVertexAtX(point.x).point.y >= MinimumHeightAboveGround)
                    {
                        points.Add(vertex);
                        lastX = point.x;
                    }
                }
                groups.Add(new CollectibleData.LaneGroup(path.type, points));
            }
            return new CollectibleData(groups);
        }

        // The last point before pointIndex on the ground lane taken by one of the types, or (-10000, 0).
        public Vector2 GetLastPosition(int segmentIndex, int pointIndex, AbstractCollectible.Type[] types)
        {
            for (var segment = segmentIndex; IsSegmentAvailable(segment); segment--)
            {
                var lane = DataFor(segment).laneGroups[0];
                for (var i = (segment == segmentIndex ? pointIndex : lane.points.Count) - 1; i >= 0; i--)
                {
                    if (Array.IndexOf(types, lane.TakenBy(i)) >= 0)
                    {
                        return lane.points[i].point;
                    }
                }
            }
            return new Vector2(-10000, 0);
        }

        // The next generated point after pointIndex on the ground lane taken by one of the types, or zero.
        public Vector2 GetNextPosition(int segmentIndex, int pointIndex, AbstractCollectible.Type[] types)
        {
            for (var segment = segmentIndex; IsSegmentAvailable(segment); segment++)
            {
                var lane = DataFor(segment).laneGroups[0];
                for (var i = segment == segmentIndex ? pointIndex + 1 : 0; i < lane.points.Count; i++)
                {
                    if (Array.IndexOf(types, lane.TakenBy(i)) >= 0)
                    {
                        return lane.points[i].point;
                    }
                }
            }
            return Vector2.zero;
        }

        public override void DebugDraw(int index)
        {
            DataFor(index).DebugDraw();
        }
    }
}
