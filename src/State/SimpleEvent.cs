/*
 * A game event carrying only its type, fixed at construction.
 */
namespace State
{
	public class SimpleEvent : IGameEvent
	{
		public SimpleEvent(GameEventType type)
		{
			this.type = type;
		}

		public GameEventType type { get; private set; }
	}
}
