// A serializable [minimum, maximum] pair: the game's Range under the name AreaDefinition gives it.
[System.Serializable]
public class Ranged : Range
{
	public Ranged(float minimum, float maximum) : base(minimum, maximum)
	{
	}
}
