/*
 * Identifiers for game states, as returned by IState.id.
 */
namespace State
{
	public enum StateId
	{
		StartingUp,
		BirdSelection,
		GameInitialization,
		Gameplay,
		Paused,
		Collided,
		Finished,
		GameOver,
		Upgrade,
		Map,
		Story
	}
}
