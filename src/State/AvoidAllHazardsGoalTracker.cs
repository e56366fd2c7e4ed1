/*
 * Tracks a goal that reads as completed from the start and turns failed for good once the player
 * destroys any hazard or anything is collected.
 */
namespace State
{
    internal class AvoidAllHazardsGoalTracker : GoalTracker
    {
        private bool failed;

        public AvoidAllHazardsGoalTracker()
        {
            failed = false;
        }

        public override Status CurrentStatus { get { return failed ? Status.Failed : Status.Completed; } }
        public override BandAidType? ItemTracked { get { return null; } }

        public override bool IsHazardTracked(Hazard.Type hazardType)
        {
            return true;
        }

        public override void ItemDestroyed(bool byPlayer)
        {
            // Destructions not caused by the player leave the flag as it was.
            failed |= byPlayer;
        }

        public override void ItemCollected()
        {
            failed = true;
        }
    }
}
