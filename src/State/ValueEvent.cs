/*
 * A game event carrying its type plus one value of type T, both fixed at construction.
 */
namespace State
{
	public class ValueEvent<T> : IValueEvent<T>
	{
		public ValueEvent(GameEventType type, T value)
		{
			this.type = type;
			this.value = value;
		}

		public GameEventType type { get; private set; }

		public T value { get; private set; }
	}
}
