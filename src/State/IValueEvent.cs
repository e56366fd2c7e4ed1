/*
 * An internal game event that also carries a value of type T.
 */
namespace State
{
	internal interface IValueEvent<T> : IGameEvent
	{
		T value { get; }
	}
}
