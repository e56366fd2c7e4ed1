// How floating islands are generated (IslandProvider): the chance per unit of ground to start one and the
// ranges of its size and height above the ground.
[System.Serializable]
public class IslandParameters
{
	public bool enabled;
	[Probability(1, 0, 0.1f)]
	public float probability = 0.02f;
	public Range length = new Range(16, 40);
	public Range thickness = new Range(3, 6);
	public Range heightAboveGround = new Range(22, 32);
	public Range distanceBetween = new Range(20, 60);

	// Puts back in order any range saved with its ends the wrong way round.
	public void FixRanges()
	{
		foreach (var range in new[] { length, thickness, heightAboveGround, distanceBetween })
		{
			if (range.minimum > range.maximum)
			{
				var minimum = range.maximum;
				range.maximum = range.minimum;
				range.minimum = minimum;
			}
		}
	}
}
