/*
 * Generate works on one segment: it reads the area, the subclass's parameters and the hand-placed
 * points, and, when the parameters are enabled and the subclass accepts the segment, walks each
 * lane group whose kind the placement allows through PlaceInLane. PlaceInLane filters every
 * candidate point, draws against the probability tracker and claims the points that win. The two
 * LaneState fields outlive a segment, so spacing and probability carry across segment borders,
 * which holds only because segments are generated in order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    // Places one kind of item on the free candidate points of the lanes its placement allows, like
    // AbstractHazardProvider places hazards: per lane kind a minimum distance and a chance per unit, away from
    // other items and hazards, after the collectible start and the area's first allowed x. Each item takes its
    // point; hand-placed items are added by the subclass (Merged).
    public abstract class AbstractCollectibleProvider<T> : AbstractProvider<T> where T : IProviderData
    {
        readonly CollectiblePointProvider collectibleProvider;
        readonly CustomizationProvider customizationProvider;
        readonly AbstractCollectible.Type collectibleType;
        /// <summary>
        /// One state serves every ground lane and one every other lane kind, whatever the number of
        /// lanes.
        /// </summary>
        readonly LaneState groundState = new LaneState();
        readonly LaneState islandState = new LaneState();

        protected AbstractCollectibleProvider(CommonParameters commonParameters, CollectiblePointProvider collectibleProvider,
                                              CustomizationProvider customizationProvider, AbstractCollectible.Type collectibleType)
            : base(commonParameters)
        {
            this.collectibleProvider = collectibleProvider;
            this.customizationProvider = customizationProvider;
            this.collectibleType = collectibleType;
        }

        protected abstract float MinimumDistanceFromOthers(Area area);

        protected abstract float MinimumDistanceFromAreaStart(Area area);

        protected abstract bool IsValidPoint(Vector2 point, Area area, bool isGroundPoint);

        protected abstract bool IsValidSegment(Area area, int segmentIndex);

        protected abstract void PointAdded(Vector2 point, bool isGroundPoint);

        protected abstract IProviderParameters ParametersFor(Area area);

        protected abstract T NewDataWithPoints(List<ProviderPoint> points, IList<CustomizedPoint> customPoints, List<int> pathIndices);

        protected abstract T EmptyData();

        protected override T Generate(int segmentIndex)
        {
            var area = Area(segmentIndex);
            var customPoints = customizationProvider.DataFor(segmentIndex).PointsFor(GetDataType());
            var parameters = ParametersFor(area);
            var points = new List<ProviderPoint>();
            var pathIndices = new List<int>();
            if (parameters.Enabled && IsValidSegment(area, segmentIndex))
            {
                // The later of the two limits wins: with an area starting at 300, a minimum of 20
                // and the collectible start 50 past a player at 0, firstX is 320.
                var firstX = Mathf.Max(area.areaStart.x + MinimumDistanceFromAreaStart(area),
                                       levelParameters.playerPosition.x + levelParameters.collectibleStartDistance);
                foreach (var lane in collectibleProvider.DataFor(segmentIndex).laneGroups)
                {
                    var ground = lane.type == PathType.Ground;
                    // GroundOnly rules out island lanes, IslandOnly rules out ground lanes, and
                    // any other placement allows both.
                    if (ground ? PlacementIncludesGround(parameters.ItemPlacement) : PlacementIncludesIsland(parameters.ItemPlacement))
                    {
                        PlaceInLane(lane, ground ? groundState : islandState, area, parameters, firstX, points, pathIndices);
                    }
                }
            }
            // Hand-placed points alone are enough to build data; only when both lists are empty is
            // EmptyData used.
            return points.Count == 0 && customPoints.Count == 0 ? EmptyData() : NewDataWithPoints(points, customPoints, pathIndices);
        }

        void PlaceInLane(CollectibleData.LaneGroup lane, LaneState state, Area area, IProviderParameters parameters, float firstX,
                         List<ProviderPoint> points, List<int> pathIndices)
        {
            var ground = lane.type == PathType.Ground;
            // The spacing and the chance are refreshed per segment since they come from that
            // segment's area and parameters.
            state.placement.UpdateMinimumDistance(MinimumDistanceFromOthers(area));
            state.probability.SetProbabilityPerUnit(parameters.Probability);
            for (var i = 0; i < lane.points.Count; i++)
            {
                var point = lane.points[i].point;
                if (lane.IsFree(i) && point.x >= firstX && state.placement.IsFarEnough(point)
                    && lane.DistanceToNearestCollectible(point.x) >= parameters.DistanceToCollectibles
                    && lane.DistanceToNearestHazard(point.x) >= parameters.DistanceToHazards && IsValidPoint(point, area, ground))
                {
                    // UpdateProbabilityAllowed is asked at every point that passes the filters,
                    // whether or not the draw then succeeds.
                    if (randomizer.Float() < state.probability.UpdateProbabilityAllowed(point.x))
                    {
                        // Taking the point marks it so later IsFree checks on this lane reject it;
                        // the path index stored is the lane type's enum value.
                        lane.Take(i, collectibleType);
                        points.Add(new ProviderPoint(point, false));
                        pathIndices.Add((int)lane.type);
                        state.placement.ObjectPlacedAt(point);
                        PointAdded(point, ground);
                    }
                }
                else
                {
                    // Rejected points are still reported, so the tracker is told of every point of
                    // the lane along x.
                    state.probability.UpdateProbabilityDisallowed(point.x);
                }
            }
        }

        protected static List<ProviderPoint> Merged(List<ProviderPoint> points, IList<CustomizedPoint> customPoints)
        {
            // Generated points come first, then the hand-placed ones flagged true; the input list
            // is copied, not changed, and null entries are skipped.
            var merged = new List<ProviderPoint>(points);
            foreach (var customPoint in customPoints)
            {
                if (customPoint != null)
                {
                    merged.Add(new ProviderPoint(customPoint.AbsolutePoint(), true));
                }
            }
            return merged;
        }

        public override void DebugDraw(int index)
        {
            DataFor(index).DebugDraw();
        }

        class LaneState
        {
            public readonly PlacementTracker placement = new PlacementTracker();
            public readonly ProbabilityTracker probability = new ProbabilityTracker();
        }
    }
}
