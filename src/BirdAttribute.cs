/// <summary>
/// The bird's upgradeable attributes, each with its own upgrade level.
/// </summary>
public enum BirdAttribute
{
	Rotation,
	Speed,
	Energy,
	Magnetism,
	Speciality
}
