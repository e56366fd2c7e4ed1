/*
 * Places decorations segment by segment in ground-vertex order. The PlacementTracker and
 * ProbabilityTracker are fields, so their state outlives each call to Generate, and the spacing
 * and the per-unit chance carry across segment boundaries. Every placed decoration also takes a
 * fixed sequence of random draws, so results depend on the order in which segments are generated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    // Decorations along the ground: on every other ground vertex with the chance per unit, at least
    // minimumDistance apart, each from the area's decorations or, by share, from the front or back pool.
    public class DecorationProvider : AbstractProvider<DecorationData>
    {
        readonly GroundProvider groundProvider;
        readonly PlacementTracker placementTracker = new PlacementTracker();
        readonly ProbabilityTracker probabilityTracker = new ProbabilityTracker();

        public DecorationProvider(CommonParameters commonParameters, GroundProvider groundProvider) : base(commonParameters)
        {
            this.groundProvider = groundProvider;
        }

        protected override DecorationData Generate(int segmentIndex)
        {
            var decorations = new List<DecorationInfo>();
            var parameters = levelParameters.decorationParameters;
            if (!parameters.enabled)
            {
                return new DecorationData(decorations);
            }
            var areaData = AreaData(segmentIndex);
            // The parameters are applied again for each segment because the trackers are shared by
            // all segments.
            placementTracker.UpdateMinimumDistance(parameters.minimumDistance);
            probabilityTracker.SetProbabilityPerUnit(parameters.probability);
            var vertices = groundProvider.DataFor(segmentIndex).vertices;
            // Stepping by two tests every other vertex, and the condition never reaches the last
            // vertex of the segment.
            for (var i = 0; i < vertices.Count - 1; i += 2)
            {
                var vertex = vertices[i];
                // A vertex too close to the last decoration still reports its x to the probability
                // tracker, as disallowed.
                if (!placementTracker.IsFarEnough(vertex.point))
                {
                    probabilityTracker.UpdateProbabilityDisallowed(vertex.point.x);
                    continue;
                }
                if (randomizer.Float() >= probabilityTracker.UpdateProbabilityAllowed(vertex.point.x))
                {
                    continue;
                }
                var stage = PickStage(parameters);
                var assets = areaData.current.GetDecorations(stage);
                // If the chosen stage has no assets, nothing is recorded as placed, so the next
                // vertex is not blocked by minimumDistance.
                if (assets.Count == 0)
                {
                    continue;
                }
                decorations.Add(new DecorationInfo
                {
                    areaData = areaData,
                    stage = stage,
                    index = randomizer.Int(0, assets.Count),
                    vertex = vertex,
                    angleLimit = parameters.angleLimit,
                    zRandomDisplacement = randomizer.Float(parameters.zRandomDisplacement),
                    scaleModifier = randomizer.Float(parameters.scale),
                    flipX = randomizer.Float() < 0.5f ? -1 : 1
                });
                // Recording the placement is what keeps minimumDistance for later vertices,
                // including those in the next segment.
                placementTracker.ObjectPlacedAt(vertex.point);
            }
            return new DecorationData(decorations);
        }

        int PickStage(DecorationParameters parameters)
        {
            var pick = randomizer.Float();
            // With both shares at 0.25, a roll below 0.25 gives stage 1, a roll from 0.25 up to
            // 0.5 gives stage 2, and the rest give stage 0. If the two shares add up to 1 or more,
            // stage 0 is never picked.
            return pick < parameters.frontPoolShare ? 1 : pick < parameters.frontPoolShare + parameters.backPoolShare ? 2 : 0;
        }

        public override void DebugDraw(int index)
        {
            DataFor(index).DebugDraw();
        }
    }
}
