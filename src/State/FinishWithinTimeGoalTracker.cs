/*
 * Tracks a time-limit goal by comparing the live session time with the limit, so it reads as
 * completed until that time passes, then failed.
 */
namespace State
{
    internal class FinishWithinTimeGoalTracker : GoalTracker
    {
        private readonly float timeLimitInSeconds;

        public FinishWithinTimeGoalTracker(float timeLimitInSeconds)
        {
            this.timeLimitInSeconds = timeLimitInSeconds;
        }

        public override Status CurrentStatus
        {
            get { return SingletonManager.StateManager.TimeSpentInGameSession <= timeLimitInSeconds ? Status.Completed : Status.Failed; }
        }
    }
}
