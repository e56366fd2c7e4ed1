/*
 * Computes checkpoint positions per segment from a CheckpointCalculator seeded with the level
 * identifier. Each stage target that falls before the segment's last x is recorded with
 * currentStage + 1 and the ground vertex at that distance, and then the calculator advances. The
 * calculator keeps its state across Generate calls, so which segment receives a stage depends on
 * the order in which segments are generated. CheckpointData holds the three parallel lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{

    public class CheckpointData
    {
        public readonly List<float> distances;
        public readonly List<SurfaceVertex> vertices;
        public readonly List<int> stages;
        
        public CheckpointData(List<float> distances, List<int> stages, List<SurfaceVertex> vertices)
        {
            this.distances = distances;
            this.vertices = vertices;
            this.stages = stages;
        }

        public void DebugDraw(int index)
        {
            foreach (float d in distances)
            {
                // Each checkpoint is drawn as a vertical white line from y = -500 up 1000 units.
                DebugUtils.DrawRay(new Vector3(d, -500, 0), Vector3.up * 1000, Color.white);
            }
        }
    }
    public class CheckpointProvider : AbstractProvider<CheckpointData>
    {
        private readonly GroundProvider groundProvider;
        private readonly WindProvider windProvider;
        private readonly CheckpointCalculator checkpointCalculator;

        public CheckpointProvider(CommonParameters commonParameters, GroundProvider groundProvider, IslandProvider islandProvider, WindProvider windProvider) :
            base(commonParameters)
        {
            this.groundProvider = groundProvider;
            this.windProvider = windProvider;
            this.checkpointCalculator = new CheckpointCalculator(levelParameters.Identifier);
        }
        protected override CheckpointData Generate(int segmentIndex)
        {
            List<float> positions = new List<float>();
            List<int> stages = new List<int>();
            List<SurfaceVertex> vertices = new List<SurfaceVertex>();
            float playerPos = levelParameters.playerPosition.x;
            float endTime = LevelParameters.LastXAtSegment(segmentIndex);
            // The loop ends once the next target reaches or passes the segment's last x; stages
            // taken here have already been advanced past for later segments.
            while(checkpointCalculator.RealTargetDistance(levelParameters.playerPosition.x) < endTime)
            {

                float stageTargetDistance = checkpointCalculator.RealTargetDistance(playerPos);
                positions.Add(stageTargetDistance);
                stages.Add(checkpointCalculator.currentStage + 1);
                vertices.Add(groundProvider.SurfaceVertexAtX(stageTargetDistance));
                checkpointCalculator.UpdateToNextStage();
            }
            return new CheckpointData(positions, stages, vertices);
        }

        public override void DebugDraw(int index)
        {
            DataFor(index).DebugDraw(index);
        }
    }
}
