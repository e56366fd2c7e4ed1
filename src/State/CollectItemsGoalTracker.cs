/*
 * Tracks a goal to collect or destroy a percentage of one band-aid type. The constructor counts
 * the items placed in the current level before the finish line, so the level must be loaded first.
 * Each collection or destruction then adds one, and status compares that count with the rounded-up
 * share of the total.
 */
using Generation;
using UnityEngine;

namespace State
{
    internal class CollectItemsGoalTracker : GoalTracker
    {
        private readonly BandAidType itemType;
        private readonly int percentRequired;
        private readonly int createdCount;
        private int consumedCount;

        public CollectItemsGoalTracker(BandAidType itemType, int percentRequired)
        {
            this.itemType = itemType;
            this.percentRequired = percentRequired;

            createdCount = 0;
            LevelInstance levelInstance = SingletonManager.LevelManager.currentLevel;
            float finishLineX = levelInstance.levelParameters.finishLine.x;
            foreach (BandAid bandAid in levelInstance.levelParameters.customizationData)
            {
                if (bandAid.type == itemType && bandAid.x < finishLineX)
                {
                    // Each bomb placement counts as every bomb in its formation, read from the
                    // segment that holds its x position.
                    createdCount += itemType == BandAidType.Bombs ? AirbombFormationCount(bandAid) : 1;
                }
            }
        }

        private int AirbombFormationCount(BandAid bandAid)
        {
            var levelInstance = SingletonManager.LevelManager.currentLevel;
            int segmentIndex = SegmentManager2.SegmentForX(bandAid.x);
            var model = levelInstance.segmentManager.SegmentModel(segmentIndex);
            var airbombData = model.Get<AirbombData>();
            return airbombData.numberOfBombsInFormation;
        }

        public override Status CurrentStatus
        {
            get
            {
                // For example 7 items at 50 percent need ceil(3.5) = 4; with no items the
                // threshold is 0, so the goal reads as completed at once.
                return consumedCount >= Mathf.CeilToInt(createdCount * percentRequired / 100f) ? Status.Completed : Status.Incomplete;
            }
        }

        public override BandAidType? ItemTracked { get { return itemType; } }

        public override void ItemCollected()
        {
            consumedCount++;
        }

        public override int ItemsCollected()
        {
            return consumedCount;
        }

        /// <summary>
        /// byPlayer is not checked, so every reported destruction adds one.
        /// </summary>
        public override void ItemDestroyed(bool byPlayer)
        {
            // destroying by player counts just as well as collecting
            consumedCount++;
        }

        public override int ItemsNeeded()
        {
            return Mathf.CeilToInt(createdCount * percentRequired / 100f);
        }
        public override bool CollectingTracker()
        {
            return true;
        }
    }
}
