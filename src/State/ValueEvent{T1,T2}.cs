namespace State
{
	// An event with a second value; it still reads as an IValueEvent<T1> (GameplayState reads value, then value2).
	public class ValueEvent<T1, T2> : ValueEvent<T1>
	{
		/// <summary>
		/// The base constructor stores type and value before value2 is set here.
		/// </summary>
		public ValueEvent(GameEventType type, T1 value, T2 value2) : base(type, value)
		{
			this.value2 = value2;
		}

		public T2 value2 { get; private set; }
	}
}
