// A serializable [minimum, maximum] pair.
[System.Serializable]
public class Ranged
{
	public float minimum;
	public float maximum;

	public Ranged(float minimum, float maximum)
	{
		this.minimum = minimum;
		this.maximum = maximum;
	}
}
