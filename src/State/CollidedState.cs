/*
 * Handles the brief period after the bird crashes. On entry it plays the collision sound, fades
 * the music, stops the gameplay bus and clears active effects. It then branches on the level type.
 * In a challenge level it takes back the coins and keys picked up during the run, logs a
 * stunt_crash progress record, shifts time and shows the crashed-stunt view. In any other level it
 * shifts time, shows the collided view and raises Continue after a delay, which OnEvent turns into
 * an immediate move to GameOver. Update keeps the distance tracker running, and Exit adds playtime
 * and cancels the pending timer.
 */
#region

using DarkTonic.MasterAudio;
using UnityEngine;

#endregion

namespace State
{
    /// <summary>
    /// State during the short black screen after a crash.
    /// </summary>
    internal class CollidedState : AbstractGameplayState
    {
        #region Constants

        private const float GameOverDebugDelay = 7f;
        /// <summary>
        /// Seconds spent here before Continue is raised, outside challenge levels and when no
        /// delayed game over is requested.
        /// </summary>
        private const float CollidedStateDuration = 1.3f;

        #endregion

        #region Fields

        private readonly SessionParameters sessionParameters;
        /// <summary>
        /// Timer handle set only in the challenge-level branch; it stays null otherwise, which is
        /// why Exit checks it before cancelling.
        /// </summary>
        private ICancellable stopGameCancellable;

        #endregion

        #region Constructors and Destructors

        public CollidedState(ReferenceHelper referenceHelper, SessionParameters sessionParameters, GameSession gameSession)
            : base(StateId.Collided, referenceHelper, gameSession)
        {
            this.sessionParameters = sessionParameters;
        }

        #endregion

        #region Public Methods

        public override void Enter()
        {
            MasterAudio.PlaySoundAndForget("Collision");
            MasterAudio.FadePlaylistToVolume(0f, 2.0f);
            // The game-end sound starts half a second after the collision sound.
            SingletonManager.TimeManager.NotifyAfter(0.5f, () => MasterAudio.PlaySoundAndForget("GameEnd"));
            MasterAudio.StopBus("Gameplay");

            var eyeModifier = birdManager.activeBird.GetComponent<EyeModifier>();
            eyeModifier.UseRealDeltaTime(false);

            SingletonManager.StateManager.gameSession.RemoveActiveEffects();

            if (sessionParameters.levelIdentifier.IsChallengeLevel)
            {
                // A negative amount removes the coins gained in this run, and ReturnKeys gets the
                // ids of the collected keys, so a failed challenge keeps none of its pickups.
                SingletonManager.Progress.AddCoins(-levelManager.currentLevel.CoinsCollected, true);
                var level = levelManager.currentLevel.levelParameters.Identifier;
                SingletonManager.Progress.ReturnKeys(level, levelManager.currentLevel.collectedKeyIds);
                var distance = SingletonManager.DistanceTracker.MaxDistanceThisRun;
                var duration = SingletonManager.StateManager.TimeSpentInGameSession;
                // Produces a record such as "level=<identifier>;distance=312.5;duration=41.2".
                var value = string.Format("level={0};distance={1};duration={2}", level, distance, duration);

                var progress = SingletonManager.Progress;
                var upgrades = birdManager.activeBird.type.ToString();
                // Adds the bird's upgrade level for each BirdAttribute value, separated by
                // semicolons, giving for example "<bird type>;2;0;1".
                foreach (var upgrade in System.Enum.GetValues(typeof(BirdAttribute)))
                {
                    upgrades += ";" + progress.GetUpgradeLevel(birdManager.activeBird.type, (BirdAttribute) upgrade);
                }
                SingletonManager.Progress.LogProgress("stunt_crash", value, upgrades);

                // When the first shift completes, a second shift is scheduled one second later and
                // the crashed-stunt view is shown; the handle is stored so Exit can cancel the
                // shift if the state is left first.
                SingletonManager.TimeManager.ShiftTime(0.5f, 0.5f, () =>
                {
                    stopGameCancellable = SingletonManager.TimeManager.NotifyAfter(1.0f, () =>
                    {
                        // Speed up to the next state
                        SingletonManager.TimeManager.ShiftTime(0f, 2f, null);
                    });

                    menuManager.ShowView(MenuManager.View.CrashedStunt);
                });
            }
            else
            {
                // Stay in the collided dialog for 8.3 seconds if we requested so
                float collidedStateDuration = DebugManager.delayedGameOver ? 8.3f : CollidedStateDuration;

                SingletonManager.TimeManager.ShiftTime(0.5f, 0.5f, null);
                // The Continue event raised here is handled in OnEvent as an immediate transition
                // to GameOver.
                SingletonManager.TimeManager.NotifyAfter(collidedStateDuration, () => SingletonManager.StateManager.TriggerEvent(GameEventType.Continue));
                menuManager.ShowView(MenuManager.View.Collided);
            }
        }

        public override Transition Update()
        {
			SingletonManager.DistanceTracker.UpdateDistance();
            return null;
        }

        public override Transition OnEvent(IGameEvent gameEvent)
        {
            switch (gameEvent.type)
            {
                case GameEventType.Restart:
                    // Restart and GoToMap ask for gameplay cleanup on exit. Continue does not,
                    // because GameOverState still reads the current level and the active bird.
                    cleanupGameplayOnExit = true;
                    return RestartGame();
                case GameEventType.GoToMap:
                    cleanupGameplayOnExit = true;
                    return Transition.FadeOutAndIn(StateId.Map);
                case GameEventType.Continue:
                    return Transition.Immediate(StateId.GameOver);
                case GameEventType.PlayBackVideo:
                    // Ends the Everyplay recording before the share dialog is opened.
                    EveryplayWrapper.EndGame();
                    menuManager.preGameOverPanel.ShowShareDialog();
                    return null;
                default:
                    return base.OnEvent(gameEvent);
            }
        }

        public override void Exit()
        {
            // Playtime for this state is accumulated before the base class exit runs.
            AccumulatePlaytime();

            if (stopGameCancellable != null)
            {
                stopGameCancellable.Cancel();
            }

            base.Exit();
        }

        #endregion
    }
}
