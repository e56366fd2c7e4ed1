/*
 * Covers the short black screen after the bird reaches the finish. Enter fades the music, shows
 * the collided view and, one second later, raises Continue, flags the session as having just
 * finished a stunt level, and shifts time. Continue then moves straight to GameOver. If the
 * session's ground collision state is not Alive on entry, the next Update raises one Collision
 * event. OnEvent handles it through the game session, or else by a fatal collision on the player.
 */
using DarkTonic.MasterAudio;

namespace State
{
    /// <summary>
    /// State during the 1 second long black screen after a finishing.
    /// </summary>
    internal class FinishedState : AbstractGameplayState
    {
        #region Fields

        /// <summary>
        /// One-shot flag set in Enter and cleared on the first Update, so the Collision event is
        /// raised from Update rather than from inside Enter.
        /// </summary>
        private bool triggerCollision;

        #endregion

        #region Constructors and Destructors

        public FinishedState(ReferenceHelper referenceHelper, GameSession gameSession) : base(StateId.Finished, referenceHelper, gameSession)
        {
        }

        #endregion

        #region Public Methods

        public override void Enter()
        {
            MasterAudio.FadePlaylistToVolume(0f, 2.0f);

            SingletonManager.TimeManager.NotifyAfter(1, delegate
            {
                SingletonManager.StateManager.TriggerEvent(GameEventType.Continue);
                SingletonManager.StateManager.gameSession.justFinishedStuntLevel = true;
                SingletonManager.TimeManager.ShiftTime(0f, 2f, null);
            });

            menuManager.ShowView(MenuManager.View.Collided);

            if (gameSession.groundCollisionState != GameSession.GroundCollisionState.Alive)
            {
                // Collides with ground on the way to the finish
                triggerCollision = true;
            }
        }

        public override Transition Update()
        {
            if (triggerCollision)
            {
                // Cleared before the event is raised, so the collision is triggered only once.
                triggerCollision = false;
                SingletonManager.StateManager.TriggerEvent(GameEventType.Collision);
            }

            SingletonManager.DistanceTracker.UpdateDistance();
            return null;
        }

        public override Transition OnEvent(IGameEvent gameEvent)
        {
            switch (gameEvent.type)
            {
                case GameEventType.Restart:
                    // Only Restart asks for gameplay cleanup. Continue leaves the level and bird
                    // in place for GameOverState to read.
                    cleanupGameplayOnExit = true;
                    return RestartGame();
                case GameEventType.Continue:
                    return Transition.Immediate(StateId.GameOver);
                case GameEventType.Collision:
                    // If the bird passed the ground level after finish (which never should happen), try hitting the ground
                    if (!gameSession.HandleCollision() && SingletonManager.Player != null)
                    {
                        SingletonManager.Player.FatalCollision();
                    }
                    return null;
                default:
                    return base.OnEvent(gameEvent);
            }
        }

        public override void Exit()
        {
            // Playtime is added before the base class exit.
            AccumulatePlaytime();
            base.Exit();
        }

        #endregion
    }
}
