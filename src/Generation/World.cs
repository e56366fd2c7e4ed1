/*
 * Game worlds, each with an explicit value from 0 to 4.
 */
namespace Generation
{
	public enum World
	{
		Tropic = 0,
		Mountains = 1,
		Arctic = 2,
		Desert = 3,
		Caves = 4,
	}
}
