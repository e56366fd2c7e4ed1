using System;
using DarkTonic.MasterAudio;
using Generation;
using UnityEngine;
using Object = UnityEngine.Object;

namespace State
{
    /// <summary>
    /// Runs an active level. It drives the per-frame session updates, replay sampling and collision
    /// handling, and turns gameplay events into transitions.
    /// </summary>
    internal class GameplayState : AbstractGameplayState
    {
        private SessionParameters sessionParameters;
        private bool performCleanupOnExit;
		private bool rewindingTutorial;
		private float previousTimeScale;
		private bool artistPause;
        /// <summary>
        /// Read once in the constructor, so a configuration refresh after construction does not
        /// change the cost for this instance.
        /// </summary>
        private float softCollisionEnergyCost;
        private ICancellable tutorialRewindCancellable;
        private TweenPosition tutorialRewindTween;
        private bool tutorialFinished;

        public const float EnergyWarningLimit = 0.2f;

        public GameplayState(ReferenceHelper referenceHelper, SessionParameters sessionParameters, GameSession gameSession) : base(StateId.Gameplay, referenceHelper, gameSession)
        {
            this.sessionParameters = sessionParameters;

            softCollisionEnergyCost = ConfigurationManager.SoftCollisionsEnergyCost;
        }

        public override void Enter()
        {
            base.Enter();

            LoadingIndicator.Hide();

            Messenger.energyUpdated += OnEnergyUpdated;

            // Forced sample, so the replay has a starting point at the moment the state is
            // entered.
            SamplePositionForReplay(true);

            SingletonManager.TimeManager.UpdateTimeScaleAndFixedDeltaTime(birdManager.activeBird.PreferredTimeScale);

			artistPause = false;

            // Tutorial levels keep the gameplay UI disabled.
            if (sessionParameters.levelIdentifier.levelType != LevelType.Tutorial)
            {
                menuManager.gameplayPanel.EnableUI(true);
            }

            menuManager.gameplayPanel.timeCounter.SetActive(sessionParameters.levelIdentifier.IsChallengeLevel);
        }

        public override void Exit() {
            Messenger.energyUpdated -= OnEnergyUpdated;
            // Stops a pending tutorial rewind and drops the tween callbacks, so a rewind started
            // here cannot reactivate a bird after the state is left.
            if (tutorialRewindCancellable != null) {
                tutorialRewindCancellable.Cancel();
                tutorialRewindCancellable = null;
            }
            if (tutorialRewindTween != null) {
                tutorialRewindTween.onFinished.Clear();
                tutorialRewindTween = null;
            }

            // Must be set before base.Exit so the base exit sees the cleanup request.
            if (performCleanupOnExit)
            {
                cleanupGameplayOnExit = true;
            }
            base.Exit();
            if (SingletonManager.debug) {
                Debug.Log(SimpleProfiler.Results());
            }
        }

        /// <summary>
        /// timeToHeartAttack is NaN while no countdown runs. TrackHeartAttack counts it down and
        /// sends HeartAttack once it goes negative.
        /// </summary>
        private void OnEnergyUpdated(EnergyUpdateType energyUpdateType)
        {
            switch (energyUpdateType)
            {
                case EnergyUpdateType.Warning:
                    SingletonManager.ReplayManager.RecordEffectState(ReplayManager.ReplayEffectType.EnergyWarning, 
                        SingletonManager.StateManager.TimeSpentInGameSession, true);
                    break;

                case EnergyUpdateType.OutOfEnergy:
                    if(sessionParameters.levelIdentifier.levelType == LevelType.Tutorial)
                    {
                        // 999 s keeps the countdown from firing within a tutorial run.
                        gameSession.timeToHeartAttack = 999f;
                    }
                    else
                    {
                        gameSession.timeToHeartAttack = CalculateMaximumTimeToHeartAttack();
                    }
                    break;

                case EnergyUpdateType.Collected:
                    SingletonManager.ReplayManager.RecordEffectState(ReplayManager.ReplayEffectType.EnergyWarning,
                        SingletonManager.StateManager.TimeSpentInGameSession, false);
                    // Collecting energy cancels any running countdown.
                    gameSession.timeToHeartAttack = float.NaN;
                    break;
            }
        }

        /// <summary>
        /// With the clamped mapping of 1..2 onto 5..0, an adjustment of 1.5 gives 5 + 2.5 = 7.5 s.
        /// An adjustment of 1 or less gives 10 s, and 2 or more gives 5 s.
        /// </summary>
        public static float CalculateMaximumTimeToHeartAttack()
        {
            // Between 5s and 10s, depending on remaining fuel
            return 5f + MathUtils.MapClamped(SingletonManager.Player.DistanceBasedEnergyAdjustment(), 1f, 2f, 5f, 0f);
        }

        public override Transition Update()
        {
            gameSession.Update();

            SingletonManager.DistanceTracker.UpdateDistance();

            SamplePositionForReplay(false);

            TrackHeartAttack();

            StateManager stateManager = SingletonManager.StateManager;

            float timeSpent = stateManager.TimeSpentInGameSession;

            // t1 repeats every 2π/4 ≈ 1.57 s of session time and t2 every ≈ 0.79 s.
            float t1 = timeSpent * 4.0f;
            float t2 = timeSpent * 8.0f;

            // Repeat keeps both angles in 0..360, turning 65° per second about x and 90° per
            // second about y.
            Quaternion q = Quaternion.Euler(Mathf.Repeat( timeSpent * 65, 360), Mathf.Repeat(timeSpent * 90, 360), 0.0f );


            Shader.SetGlobalVector("_BombBlinkingPhase", new Vector4(Mathf.Sin(t1), Mathf.Cos(t1), Mathf.Sin(t2), Mathf.Cos(t2)));


            Shader.SetGlobalMatrix("_BombRotation", Matrix4x4.TRS(Vector3.zero, q, Vector3.one));

            if (stateManager.PlayerNeedsToBeWarnedAboutSwiping)
            {

                // Decremented once per frame while the warning condition holds. The dialog opens
                // only on the frame the count reaches exactly 0.
                stateManager.SessionParameters.swipeDetectionsUntilWarning--;
                menuManager.GetComponent<TouchArea>().ResetSwipeTimes();

                if (stateManager.SessionParameters.swipeDetectionsUntilWarning == 0)
                {
                    stateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(SpeechCharacter.Franky, UIScreenPosition.Left, dialogEvent =>
                    {
                        SingletonManager.TimeManager.ResetTime();

                        TouchArea.touchEnabled = false;

                        menuManager.gameplayPanel.joystickTutorial.ReactivateTemporarily();

                        // Input stays off for 1 s after the dialog closes.
                        SingletonManager.TimeManager.NotifyAfter(1f, () =>  TouchArea.touchEnabled = true);
                        stateManager.SessionParameters.swipeWarningsCount++;

                        // 999 pushes the next warning far off.
                        stateManager.SessionParameters.swipeDetectionsUntilWarning = 999;

                    }, new TextKey("tutorial.controls.swipewarning"));

                    // The dialog callback calls ResetTime, which undoes this shift.
                    SingletonManager.TimeManager.ShiftTime(0.001f, 0.5f);
                }
            }

            // Counts down with RealTime.deltaTime, whereas the ground timer uses Time.deltaTime.
            // Changing either one changes how the time scale affects that recovery.
            if (gameSession.hazardCollisionTimer > 0f)
            {
                gameSession.hazardCollisionTimer -= RealTime.deltaTime;
                if (gameSession.hazardCollisionTimer <= 0f && SingletonManager.Player != null)
                {
                    SingletonManager.Player.RecoveredFromHazardCollision();
                }
            }

            // Once GainingAltitude ends, the timer stays at or below zero, so this call stops
            // until the next soft collision.
            if(gameSession.groundCollisionTimer > 0f)
            {
                UpdateGroundCollisionTimer();
            }

            return null;
        }

        /// <summary>
        /// Ground collision sequence: SoftDeath for 1 s (set in HandleSoftCollision), then
        /// GainingAltitude for 0.75 s (2 s for Rocky), then Alive. That is 1.75 s in total, or 3 s
        /// for Rocky.
        /// </summary>
        private void UpdateGroundCollisionTimer()
        {
            gameSession.groundCollisionTimer -= Time.deltaTime;
            if (gameSession.groundCollisionTimer <= 0f && SingletonManager.Player != null)
            {
                switch (gameSession.groundCollisionState)
                {
                    case GameSession.GroundCollisionState.SoftDeath:
                        SingletonManager.Player.RecoveredFromGroundCollision();
                        gameSession.groundCollisionState = GameSession.GroundCollisionState.GainingAltitude;
                        gameSession.groundCollisionTimer = 0.75f;

                        if(SingletonManager.Player.type == BirdType.Rocky)
                        {
                            gameSession.groundCollisionTimer = 2f;
                        }

                        break;

                    case GameSession.GroundCollisionState.GainingAltitude:
                        gameSession.groundCollisionState = GameSession.GroundCollisionState.Alive;
                        break;
                }
            }
        }

        private void TrackHeartAttack()
        {
            // NaN means no countdown is running.
            if(!float.IsNaN(gameSession.timeToHeartAttack))
            {
                gameSession.timeToHeartAttack -= Time.deltaTime;
                if(gameSession.timeToHeartAttack < 0f)
                {
                    // Reset to NaN before notifying, so HeartAttack is sent only once per
                    // countdown.
                    gameSession.timeToHeartAttack = float.NaN;
                    messenger.EnergyUpdated(EnergyUpdateType.HeartAttack);
                }
            }
        }

        /// <summary>
        /// Does nothing while no bird is active. force is true on entry and at the end of a
        /// complete run, and false for the per-frame call.
        /// </summary>
        private void SamplePositionForReplay(bool force)
        {
            Bird player = SingletonManager.Player;
            if (player == null) {
                return;
            }

            SingletonManager.ReplayManager.RecordPosition(
                force,
                SingletonManager.StateManager.TimeSpentInGameSession,
                (Vector2)player.transform.position,
                (Vector2) player.rigidbody.velocity,
                player.transform.localEulerAngles.z
                );
        }

        public override void OnApplicationPause(bool pause)
        {

            // Suspending the app never pauses a tutorial, nor a run whose time scale is already
            // below 0.01.
            if (sessionParameters.levelIdentifier.levelType == LevelType.Tutorial || TimeManager.TimeScale < 0.01f)
            {
                return;
            }

           SingletonManager.StateManager.TriggerEvent(GameEventType.Pause);

        }

        public override Transition OnEvent(IGameEvent gameEvent)
        {
            Bird player = SingletonManager.Player;
            switch (gameEvent.type)
            {
                case GameEventType.CollectEnergy:
                    float energy = ReadValue<float> (gameEvent);
                    gameSession.RestoreEnergy(energy);
                    messenger.EnergyUpdated(EnergyUpdateType.Collected);
                    return null;
                case GameEventType.CollectEffect:
                    EffectType effectType = ReadValue<EffectType> (gameEvent);
                    // These four effects carry a duration in value2. Their events must be
                    // ValueEvent<EffectType, float>, or the cast throws InvalidCastException.
                    // Other effects pass -1.
                    if (effectType == EffectType.Teleport || effectType == EffectType.Shield || effectType == EffectType.SuperMagnet || effectType == EffectType.SlowMotion) {
                        ValueEvent<EffectType, float> effectEvent = (ValueEvent<EffectType, float>)gameEvent;
                        gameSession.EffectCollected(effectType, effectEvent.value2);
                        return null;
                    }
                    gameSession.EffectCollected(effectType, -1f);
                    return null;
                case GameEventType.UseSpecialPower:
                    gameSession.SpecialPowerStarted();
                    return null;
				case GameEventType.DistanceTargetReached:
					messenger.DistanceTargetReached ();
					return null;
				case GameEventType.NewRecordReached:
					messenger.NewRecordReached ();
					return null;
                case GameEventType.Pause:
                case GameEventType.GoBack:
                    // Pause and back are ignored in tutorials.
                    if(sessionParameters.levelIdentifier.levelType == LevelType.Tutorial) { return null; }

					// In artist mode the first Pause freezes time in place. The next one restores
					// the saved scale and then enters Paused as usual.
					if(DebugManager.artistMode && artistPause == false){
						// for artist mode, just stop the game by setting timsescale to 0
						previousTimeScale = TimeManager.TimeScale;
						TimeManager.TimeScale = 0f;
						artistPause = true;
					}
					else{
						if(artistPause == true){
							// reset the timescale after an artist pause so the game continues normally
							TimeManager.TimeScale = previousTimeScale;
						}

						// normal game behaviour for pausing....
                        menuManager.gameplayPanel.OnPause();
                        return Transition.Immediate(StateId.Paused);
					}
                    return null;

                case GameEventType.Restart:
                    // With false, replay birds are removed but no game end is recorded.
                    HandleReplayEnd(false);
                    SingletonManager.BirdManager.DestroyCurrentlyActiveBird();
                    return Transition.FadeToGameInitialization();

				case GameEventType.TemporaryRestartWithBird:
					sessionParameters.birdType = (BirdType)ReadValue<BirdType>(gameEvent);
					return Transition.FadeToGameInitialization();

                case GameEventType.Collision:
                    // Until TutorialFinish arrives, tutorial collisions rewind the bird instead of
                    // costing energy.
                    if (sessionParameters.levelIdentifier.levelType == LevelType.Tutorial && !tutorialFinished)
                    {
                        MasterAudio.PlaySoundAndForget("Collision");
                        TutorialRewind();
                        return null;
                    }

                    // A false result means the collision was not absorbed. It becomes fatal only
                    // when energy is out.
                    if(!gameSession.HandleCollision())
                    {
                        bool revive = false;

                        if(gameSession.OutOfEnergy)
                        {
                            if(SingletonManager.Player != null)
                            {
                                // A Revival bird with special powers left survives an
                                // out-of-energy collision. It is handled as a soft collision that
                                // then triggers UseSpecialPower.
                                if(SingletonManager.Player.speciality == EffectType.Revival && gameSession.specialPowerCount > 0)
                                {
                                    revive = true;
                                }
                                else
                                {
                                    SingletonManager.Player.FatalCollision();
                                }
                            }

                            if (!revive)
                            {
                                // Also reached with no active bird, in which case GameOver returns
                                // null.
                                return GameOver(true);
                            }
                        }

                        HandleSoftCollision(revive);
                    }

                    return null;
                case GameEventType.Finish:
                    // make sure that it won't be classified as out of energy collision
                    SingletonManager.StateManager.TriggerEvent(new ValueEvent<float>(GameEventType.CollectEnergy, 1f));
                    gameSession.HandleCollision();
                    // Underground birds count any finish as a death.
                    if (SingletonManager.Player.UndergroundBird()) // for Washi, we consider forwards and backwards as failure
                    {
                        return GameOver(true);
                    }
                    return GameOver(false);
                case GameEventType.GameOver:
                    gameSession.HandleCollision();
                    return GameOver(true);
                case GameEventType.Poisoned:
                    // player was read before the switch, so this case needs an active bird.
                    PoisonEffect effect = player.GetComponent<PoisonEffect>();
                    if (effect != null)
                    {
                        effect.Poisoned();
                    }
                    return null;
                case GameEventType.TutorialFinish:
                    tutorialFinished = true;
                    SingletonManager.StateManager.TriggerEvent(new ValueEvent<float>(GameEventType.CollectEnergy, 1f));
                    messenger.TutorialFinish();
                    return null;

                case GameEventType.TutorialLevelCompleted:
                    performCleanupOnExit = true;
                    // Tops coins up to the price of the Tropic endless level. A price of 500 with
                    // 320 coins adds 180. With enough coins, nothing is added.
                    int missingCoins = ConfigurationManager.EconomyParameters.GetEndlessLevelPrice(LevelManager.GetEndlessLevelIdentifier(World.Tropic)) - SingletonManager.Progress.Coins;
                    if (missingCoins > 0)
                    {
                        SingletonManager.Progress.AddCoins(missingCoins, true);
                    }
                    SingletonManager.Progress.UpdateUnlockableItemsToShow ();
                    return Transition.FadeOutAndIn(StateId.Map);
                default:
                    return base.OnEvent(gameEvent);
            }
        }

        private void HandleSoftCollision(bool revive)
        {
            // While a ground collision sequence runs, further collisions cost no energy and do not
            // restart it.
            if (gameSession.groundCollisionTimer <= 0f && SingletonManager.Player != null)
            {
                messenger.SoftCollision(gameSession.energy);
                MasterAudio.PlaySoundAndForget("Collision");
                // Starts the sequence handled in UpdateGroundCollisionTimer.
                gameSession.groundCollisionTimer = 1f;
                gameSession.groundCollisionState = GameSession.GroundCollisionState.SoftDeath;
                gameSession.energy -= softCollisionEnergyCost;
                gameSession.RemoveActiveEffects();
                SingletonManager.MainCamera.GetComponent<FollowPlayer>().ShakeCamera(0.6f, 20);
                SingletonManager.Player.GroundCollision();
                SingletonManager.StateManager.GoalManager.TrackGroundCollision ();
                if (revive)
                {
                    SingletonManager.StateManager.TriggerEvent(GameEventType.UseSpecialPower);
                }
            }
        }

        private void TutorialRewind() {
            // Further collisions are ignored while a rewind is in progress.
            if(rewindingTutorial) { return; }

            rewindingTutorial = true;
            referenceHelper.messenger.TutorialRewind (false);

            Bird player = SingletonManager.Player;
            player.TutorialDeath();

            tutorialRewindCancellable = SingletonManager.TimeManager.NotifyAfter(0.5f, delegate {
                tutorialRewindCancellable = null;

                Vector3 returnPosition = SingletonManager.LevelManager.currentLevel.PlayerRespawnPosition();
                float distance = (returnPosition - player.transform.position).magnitude;

                // Duration scales with distance: moving 200 units back takes 1 s.
                tutorialRewindTween = TweenPosition.Begin(player.gameObject, distance * 0.005f, returnPosition);
                // Begin can return a tween component already on the bird, so earlier callbacks are
                // cleared before this one is added.
                tutorialRewindTween.onFinished.Clear();
                tutorialRewindTween.onFinished.Add(new EventDelegate( delegate
                {
                    tutorialRewindTween = null;
                    // The callback can fire after the state or level has changed. It then only
                    // drops the tween reference.
                    if (SingletonManager.StateManager.StateId != StateId.Gameplay || sessionParameters.levelIdentifier.levelType != LevelType.Tutorial)
                    {
                        return;
                    }
                    rewindingTutorial = false;
                    // The bird is activated before it is placed, then refilled through
                    // CollectEnergy.
                    birdManager.Activate(sessionParameters.birdType);
                    birdManager.activeBird.transform.position = returnPosition;
                    birdManager.activeBird.DisableBraking(true);
                    SingletonManager.StateManager.TriggerEvent(new ValueEvent<float>(GameEventType.CollectEnergy, 1f));
                    referenceHelper.messenger.TutorialRewind(true);
                }));
            });
        }

        private void HandleReplayEnd(bool isCompleteRun) {
            gameSession.KillReplayBirds();
            if (isCompleteRun) {
                SamplePositionForReplay(true);
                SingletonManager.ReplayManager.RecordGameEnd();
            }
        }

        /// <summary>
        /// The Collided or Finished message is sent before the null-player check, so it goes out
        /// even when no transition follows.
        /// </summary>
        private Transition GameOver(bool isDead)
        {
            if (isDead)
			{
				messenger.Collided ();
			}
			else
			{
				messenger.Finished ();
			}

            if(SingletonManager.Player == null)
            {
                if(SingletonManager.debug)
                {
                    Debug.LogWarning("Received collision event when the player was already null. This is suspicious. Ignoring.");
                }

                return null;
            }

			menuManager.gameplayPanel.joystickTutorial.ResumeNormalMode();

            HandleReplayEnd(true);

            LevelType levelType = sessionParameters.levelIdentifier.levelType;
            string levelTypeString = levelType.ToString();
            float timeSpent = SingletonManager.StateManager.TimeSpentInGameSession;
            switch(levelType)
            {
                case LevelType.Endless:
                    float distance = SingletonManager.DistanceTracker.MaxDistanceThisRun;
                    int coinsCollected = SingletonManager.LevelManager.currentLevel.CoinsCollected;
                    // Integer coins times 1000 divided by distance: 30 coins over 1500 gives 20.
                    int coinsPerKm = Mathf.FloorToInt(coinsCollected * 1000 / distance);
                    GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Gameplay, levelTypeString, "End", (long)distance, true);
                    GoogleAnalyticsHelper.LogDistribution(GoogleAnalyticsCategory.Gameplay, levelTypeString + ":End", (int)distance, 100, 10000, true);
                    // Timing is in milliseconds, so 12.345 s is logged as 12345.
                    GoogleAnalyticsHelper.LogTiming(GoogleAnalyticsCategory.Gameplay, (long)(timeSpent * 1000f), levelTypeString, "Time", true);
                    GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Gameplay, levelTypeString, "CoinsPerKm", coinsPerKm, true);
                    GoogleAnalyticsHelper.LogDistribution(GoogleAnalyticsCategory.Gameplay, levelTypeString + ":CoinsPerKm", coinsPerKm, 25, 10000, true);
                    break;

                case LevelType.Stunt:
                    string stuntResult = isDead ? "Crash" : "Finish";
                    GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Gameplay, levelTypeString, stuntResult, null, true);
                    GoogleAnalyticsHelper.LogTiming(GoogleAnalyticsCategory.Gameplay, (long)(timeSpent * 1000f), levelTypeString, "Time", true);
                    break;

                case LevelType.Racing:
                    GoogleAnalyticsHelper.LogTiming(GoogleAnalyticsCategory.Gameplay, (long)(timeSpent * 1000f), levelTypeString, "Time", true);
                    // Only track finishes because crashes all fall into one bucket
                    if (! isDead)
                    {
                        // Floors to whole seconds, so 41.9 s is logged as "41".
                        int timeInSeconds = Mathf.FloorToInt(timeSpent);
                        GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Gameplay, "RaceSeconds", timeInSeconds.ToString(), null, true);
                    }
                    break;
            }

            return Transition.Immediate(isDead ? StateId.Collided : StateId.Finished);
        }
    }
}
