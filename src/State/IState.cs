/*
 * A game state with prepare, enter and exit hooks, and with Update and OnEvent both returning a
 * Transition; it also has fixed-update, fade-in and pause callbacks and an InhibitingTransition
 * flag.
 */
namespace State
{
	public interface IState
	{
		StateId id { get; }
		bool InhibitingTransition { get; }
		void PrepareToEnter();
		void Enter();
		void FadeInCompleted();
		Transition Update();
		Transition OnEvent( IGameEvent gameEvent );
		void PrepareToExit();		
		void Exit();
		void FixedUpdate();
		void OnApplicationPause(bool pause);
	}
}
