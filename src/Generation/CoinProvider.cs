/*
 * For each segment, Generate walks the lane groups of the item points and picks ground or island
 * parameters and the matching lane state. PlaceInLane then decides coin columns point by point,
 * and AddColumn writes a column, takes the point and counts down the group. The two lane states
 * live across calls, so open groups and spacing depend on the order in which segments are
 * generated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    // Coin groups on the free lane points (ground lanes with the area's coin parameters, island lanes with its
    // island coin parameters): a group starts with the chance per unit where it is far enough from the last
    // group, other items and hazards, then takes the following points until it is long enough or is blocked.
    // A group may go on into the next segment. Hand-placed coins are added as single coins.
    public class CoinProvider : AbstractProvider<CoinData>
    {
        readonly CollectiblePointProvider collectibleProvider;
        readonly CustomizationProvider customizationProvider;
        /// <summary>
        /// Each state carries the coins left in an open group, the last placement and the start
        /// probability across segments.
        /// </summary>
        readonly LaneState groundState = new LaneState();
        readonly LaneState islandState = new LaneState();

        public CoinProvider(CommonParameters commonParameters, CollectiblePointProvider collectibleProvider, CustomizationProvider customizationProvider)
            : base(commonParameters)
        {
            this.collectibleProvider = collectibleProvider;
            this.customizationProvider = customizationProvider;
        }

        protected override CoinData Generate(int segmentIndex)
        {
            var area = Area(segmentIndex);
            var coins = new List<CoinData.Coin>();
            foreach (var lane in collectibleProvider.DataFor(segmentIndex).laneGroups)
            {
                var ground = lane.type == PathType.Ground;
                var parameters = ground ? area.CoinParameters : area.IslandCoinParameters;
                var state = ground ? groundState : islandState;
                if (parameters.enabled)
                {
                    PlaceInLane(lane, state, parameters, coins);
                }
                else
                {
                    // A lane with coins switched off ends any open group.
                    state.remaining = 0;
                }
            }
            // Hand-placed coins skip every distance and probability check and take no lane point.
            foreach (var customPoint in customizationProvider.DataFor(segmentIndex).PointsFor(GetDataType()))
            {
                coins.Add(new CoinData.Coin(new ProviderPoint(customPoint.AbsolutePoint(), true)));
            }
            // The row count comes from the ground coin parameters, even for island coins; a value
            // below 1 counts as 1.
            return new CoinData(coins, Mathf.Max(1, area.CoinParameters.lanes));
        }

        void PlaceInLane(CollectibleData.LaneGroup lane, LaneState state, CoinParameters parameters, List<CoinData.Coin> coins)
        {
            // No group starts before collectibleStartDistance ahead of the player's x. An open
            // group may still continue there.
            var firstX = levelParameters.playerPosition.x + levelParameters.collectibleStartDistance;
            // Parameters are applied again on every call because the state outlives any single
            // area.
            state.placement.UpdateMinimumDistance(parameters.minimumDistance);
            state.probability.SetProbabilityPerUnit(parameters.probability);
            for (var i = 0; i < lane.points.Count; i++)
            {
                var point = lane.points[i].point;
                var hazardFree = lane.DistanceToNearestHazard(point.x) >= parameters.distanceToExistingHazards;
                // An open group continues on each following point while the point is free and far
                // enough from hazards. It ends at the first blocked point, without the start
                // checks.
                if (state.remaining > 0)
                {
                    // Points inside a group are reported to the probability tracker as not allowed
                    // for a start.
                    state.probability.UpdateProbabilityDisallowed(point.x);
                    if (lane.IsFree(i) && hazardFree)
                    {
                        AddColumn(lane, i, parameters, coins, state);
                    }
                    else
                    {
                        state.remaining = 0;
                    }
                }
                else if (lane.IsFree(i) && hazardFree && point.x >= firstX && state.placement.IsFarEnough(point)
                         && lane.DistanceToNearestCollectible(point.x) >= parameters.distanceToExistingCollectibles)
                {
                    // The tracker gives this x's chance from the probability per unit. A draw
                    // below it starts a group.
                    if (randomizer.Float() < state.probability.UpdateProbabilityAllowed(point.x))
                    {
                        // Example: a range of 4 to 8 drawn as 5 gives a column here and up to four
                        // more on the following points.
                        state.remaining = Mathf.Max(1, randomizer.Int(parameters.groupLength, true));
                        AddColumn(lane, i, parameters, coins, state);
                    }
                }
                else
                {
                    state.probability.UpdateProbabilityDisallowed(point.x);
                }
            }
        }

        static void AddColumn(CollectibleData.LaneGroup lane, int index, CoinParameters parameters, List<CoinData.Coin> coins, LaneState state)
        {
            var vertex = lane.points[index];
            // Each row is lifted laneSpacing further along the point's normal. With lanes 2 and
            // spacing 1.5, rows sit at heights 0 and 1.5.
            for (var row = 0; row < Mathf.Max(1, parameters.lanes); row++)
            {
                coins.Add(new CoinData.Coin(new ProviderPoint(vertex.PointAtHeight(row * parameters.laneSpacing), false)));
            }
            // Taking the point makes it count in DistanceToNearestCollectible for items placed
            // later.
            lane.Take(index, AbstractCollectible.Type.Coin);
            state.placement.ObjectPlacedAt(vertex.point);
            // At 0 the group is closed, and a later point may start a new one if the checks pass.
            state.remaining--;
        }

        public override void DebugDraw(int index)
        {
            DataFor(index).DebugDraw();
        }

        class LaneState
        {
            public readonly PlacementTracker placement = new PlacementTracker();
            public readonly ProbabilityTracker probability = new ProbabilityTracker();
            public int remaining;
        }
    }
}
