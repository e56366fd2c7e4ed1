/*
 * Tracks a goal that always counts as fulfilled while its status stays incomplete.
 */
namespace State
{
    internal class ReachFinishLineGoalTracker : GoalTracker
    {
        public ReachFinishLineGoalTracker()
        {
        }

        public override bool IsGoalFulfilled()
        {
            return true;
        }

        public override Status CurrentStatus { get { return Status.Incomplete; } }
    }
}
