/*
 * Ties StartingUp to AbstractState and adds no behaviour of its own.
 */
namespace State
{
    internal class StartingUpState : AbstractState {
        public StartingUpState(ReferenceHelper referenceHelper) : base(StateId.StartingUp, referenceHelper) {}
    }
}
