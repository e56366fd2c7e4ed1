/*
 * Tracks a goal failed by touching the ground; status never reports completed, so fulfillment is
 * overridden to mean that no ground collision happened.
 */
namespace State
{
    internal class AvoidGroundGoalTracker : GoalTracker
    {
        private bool collidedWithGround;

        public AvoidGroundGoalTracker()
        {
        }

        public override bool IsGoalFulfilled()
        {
            return !collidedWithGround;
        }

        public override Status CurrentStatus { get { return collidedWithGround? Status.Failed : Status.Incomplete; } }

        public override void GroundCollision()
        {
            base.GroundCollision();
            collidedWithGround = true;
        }
    }
}
