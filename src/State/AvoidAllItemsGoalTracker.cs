/*
 * Tracks avoidance of one band-aid type: reads as completed until the player destroys an item of
 * that type or one is collected, then stays failed.
 */
namespace State
{
    internal class AvoidAllItemsGoalTracker : GoalTracker
    {
        private readonly BandAidType itemType;
        private bool failed;

        public AvoidAllItemsGoalTracker(BandAidType itemType)
        {
            this.itemType = itemType;
            failed = false;
        }

        public override Status CurrentStatus { get { return failed ? Status.Failed : Status.Completed; } }
        /// <summary>
        /// Returning the type lets the base class map it to a collectible or hazard type, which
        /// routes the matching events here.
        /// </summary>
        public override BandAidType? ItemTracked { get { return itemType; } }

        public override void ItemDestroyed(bool byPlayer)
        {
            failed |= byPlayer;
        }

        public override void ItemCollected()
        {
            failed = true;
        }
    }
}
