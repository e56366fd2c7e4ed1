/// <summary>
/// Which shout Bird.Talk plays; any value but Success plays the close-call sound.
/// </summary>
public enum BirdSoundType
{
	Success,
	CloseCall
}
