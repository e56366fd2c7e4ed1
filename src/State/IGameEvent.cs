/*
 * Game events expose their GameEventType through the lower-case type property.
 */
namespace State
{
	public interface IGameEvent
	{
		GameEventType type { get; }
	}
}
