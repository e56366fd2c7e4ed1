/*
 * Loads the session's level behind the loading screen and makes it playable. Enter uses up one
 * stunt restart and can show the loading indicator. After the fade-in, the previous level is
 * unloaded and the new one starts loading with LevelLoaded as its callback. Once that callback has
 * run, Update finalizes the gameplay setup on its first frame and advances the progress bar on
 * each frame. Five frames later it either transitions to Gameplay or, if ForcePlayerToMap arrived
 * meanwhile, tears everything down and goes to the map. It also sets the fast-initialization flag
 * that later transitions read.
 */
#region

using DarkTonic.MasterAudio;
using Generation;
using UnityEngine;

#endregion

namespace State
{
    /// <summary>
    /// State during the initial loading screen.
    /// </summary>
    internal class GameInitializationState : AbstractState
    {
        #region Constants

        /// <summary>
        /// If a load finishes within this many real-time seconds, the fast-initialization flag is
        /// set for later initializations.
        /// </summary>
        private const float ShortLoadingDuration = 1f;

        #endregion

        #region Fields

        private SessionParameters sessionParameters;

        /// <summary>
        /// Set by the LevelLoaded callback; Update does nothing until it is true.
        /// </summary>
        private bool levelLoaded;

        private int remainingRecordsToLoad;

        private GameSession gameSession;

        /// <summary>
        /// Counts Update calls after loading finished: 0 triggers finalization and 5 triggers the
        /// transition.
        /// </summary>
        private int framesSkippedAfterLevelLoaded;

        /// <summary>
        /// Real-time timestamp taken when loading starts, used to measure how long the load took.
        /// </summary>
        private float startLoadingTime;

        /// <summary>
        /// Latched by the ForcePlayerToMap event and acted on only after the level has loaded and
        /// five frames have passed.
        /// </summary>
        private bool forcePlayerToMap;

        #endregion

        #region Constructors and Destructors

        public GameInitializationState(ReferenceHelper referenceHelper, SessionParameters sessionParameters, GameSession gameSession)
            : base(StateId.GameInitialization, referenceHelper)
        {
            this.sessionParameters = sessionParameters;
            this.gameSession = gameSession;
        }
        
        #endregion

        #region Public Methods
        
        public override void PrepareToEnter()
        {
            messenger.InitializationStarting();
            FyberSDKManager.RefreshOffersIfNeeded();
        }
        
        public override void Enter()
        {
            menuManager.map3D.MarkLevelIconsAsDirty(sessionParameters.levelIdentifier);
            Crashlytics.Log("GameInitialization: Level=" + sessionParameters.levelIdentifier +
                ", Bird=" + sessionParameters.birdType);

            if (!Transition.fastGameInitialization)
            {
                LoadingIndicator.Show();
            }

            // Each entry uses up one stunt restart; bird selection resets the counter.
            sessionParameters.stuntRestartsRemainingCount--;
        }
        
        public override void FadeInCompleted()
        {
            base.FadeInCompleted();

            startLoadingTime = RealTime.time;

            // The previous level is unloaded and unused assets are released before the new level
            // is requested.
            SingletonManager.LevelManager.UnloadCurrentLevel();
            Resources.UnloadUnusedAssets();
            // LevelLoaded is the completion callback; the rest of the initialization waits until
            // it runs.
            SingletonManager.LevelManager.LoadLevel(sessionParameters.levelIdentifier, LevelLoaded);

            if (SingletonManager.debug) Debug.Log("Starting to generate level");

            GA_Queue.ForceSubmit();
            GoogleAnalyticsHelper.ForceSubmit();
        }

        public override Transition OnEvent(IGameEvent gameEvent)
        {
            switch (gameEvent.type)
            {
                case GameEventType.ForcePlayerToMap:
                    // Tutorial levels ignore the request, because the flag is set to false for
                    // them.
                    forcePlayerToMap = sessionParameters.levelIdentifier.levelType != LevelType.Tutorial;
                    return null;
            }

            // Every other event is ignored while loading, and none reach the base class.
            return null;
        }

        private void LevelLoaded()
        {
            LevelIdentifier levelIdentifier = sessionParameters.levelIdentifier;
            GA.SettingsGA.SetCustomArea(levelIdentifier.levelName);
            GoogleAnalyticsHelper.SetLevelData(levelIdentifier, sessionParameters.birdType);
            levelLoaded = true;
        }
        
        public override Transition Update()
        {
            if (levelLoaded)
            {
                // Checked before the frame-0 finalization, so the transition happens on the sixth
                // Update after loading, with frames 0–4 spent on setup and the progress bar.
                if (framesSkippedAfterLevelLoaded == 5)
                {
                    // The flag is read before it may be set below, so a fast load only changes the
                    // fade for a later initialization. For example, a 0.6 s load sets the flag to
                    // true, but this transition still uses the earlier value.
                    bool fastInit = Transition.fastGameInitialization;

                    if (RealTime.time - startLoadingTime < ShortLoadingDuration)
                    {
                        Transition.fastGameInitialization = true;
                    }

                    if (forcePlayerToMap)
                    {
                        // Defensive action when the player jumps to the finish, or presses the back button
                        return ForcePlayerToMap();
                    }

                    // With fast initialization the gameplay fades in from black only; otherwise
                    // the usual fade out and in is used.
                    return fastInit ? Transition.FadeIn(StateId.Gameplay, Color.black) : Transition.FadeOutAndIn(StateId.Gameplay);
                }

                if (framesSkippedAfterLevelLoaded == 0)
                {
                    FinalizeInitialization();
                }

                const float targetProgress = 0.8f;
                const float progressPerFrame = 0.04f;
                // The bar goes 0.8 + 0.04 × frames: frame 0 shows 0.8 and frame 4 shows 0.96,
                // clamped to at most 1.
                LoadingIndicator.SetProgress(Mathf.Clamp01(targetProgress + framesSkippedAfterLevelLoaded * progressPerFrame));

                framesSkippedAfterLevelLoaded++;
            }

            return null;
        }

        private void FinalizeInitialization()
        {
            if (SingletonManager.debug)
            {
                Debug.Log("Activating real player bird!");
            }

            SingletonManager.TimeManager.ShiftTime(0.0001f, 0f, null, false);
            birdManager.Activate(sessionParameters.birdType);

            string playlist = levelManager.currentLevel.levelParameters.playlistName;
            MasterAudio.ChangePlaylistByName(playlist, restartPlaylist: true);

            LevelParameters levelParameters = SingletonManager.LevelManager.currentLevel.levelParameters;

            SingletonManager.ReplayManager.RecordGameStart(SingletonManager.BirdManager.birdType, levelParameters.Identifier);

            // The game session finishes its setup with the replay bird interface before the
            // messenger announces that initialization is complete.
            gameSession.InitializationCompleted(menuManager.replayBirdUserInterface);

            messenger.InitializationCompleted();

            SingletonManager.LevelManager.StartCoroutine(EveryplayWrapper.StartGame());

            LevelIdentifier newLevelIdentifier = sessionParameters.levelIdentifier;

            GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Gameplay, "Start");

            SingletonManager.Progress.MarkLevelAsPlayed(newLevelIdentifier);

            // Until the braking tutorial has started, it is marked as started on non-tutorial
            // levels, or on challenge levels with an index of 7 or more. && binds tighter than ||,
            // so a tutorial-type challenge level at index 3 gets braking disabled instead.
            if (!SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.BrakingTutorialStarted))
            {
                if (newLevelIdentifier.levelType != LevelType.Tutorial || 
                    newLevelIdentifier.IsChallengeLevel && ConfigurationManager.MapData.GetChallengeLevelIndex(newLevelIdentifier) >= 7)
                {
                    SingletonManager.TutorialManager.SetTutorialCompletion(TutorialType.BrakingTutorialStarted, true);
                }
                else
                {
                    birdManager.activeBird.DisableBraking(true);
                }
            }

            // Tracked playtime is cleared when the time to full life is no more than one life's
            // recovery time.
            if (SingletonManager.Progress.TimeToFullLife <= LifeManager.LifeRecoveryTimeInSeconds)
            {
                SingletonManager.StateManager.ClearTrackedPlaytime();
            }

            if (newLevelIdentifier.levelType != LevelType.Tutorial)
            {
                menuManager.gameplayPanel.joystickTutorial.ResumeNormalMode();
            }

            // Warms up the labels of the panels each level type will show: Endless needs only the
            // game-over panel, and Racing also marks its opponents as not updated.
            switch (newLevelIdentifier.levelType)
            {
                case LevelType.Endless:
                    SingletonManager.StateManager.MenuManager.gameOverPanel.WarmupLabels();
                    break;
                case LevelType.Stunt:
                    SingletonManager.StateManager.MenuManager.preGameOverPanel.WarmupLabels();
                    SingletonManager.StateManager.MenuManager.gameOverPanel.WarmupLabels();
                    break;
                case LevelType.Racing:
                    SingletonManager.StateManager.MenuManager.preGameOverPanel.WarmupLabels();
                    SingletonManager.StateManager.MenuManager.gameOverPanel.WarmupLabels();
                    LevelManager.MarkRaceOpponentsAsNotUpdated(newLevelIdentifier);
                    break;
                case LevelType.Tutorial:
                    SingletonManager.StateManager.MenuManager.dialogs.WarmupSpeechDialogLabel(new TextKey("tutorial.controls.learntofly"), new TextKey("tutorial.controls.tryagain"), new TextKey("tutorial.coins.collected"), new TextKey("tutorial.coins.bubble"), new TextKey("tutorial.energy.firstmessage"), new TextKey("tutorial.energy.lastmessage"), new TextKey("bubble.unlocktropic"));
                    SingletonManager.StateManager.MenuManager.gameplayPanel.WarmupTutorialMessages(new[] { ControlsTutorial2.ControlsMainMessageKey, CoinsTutorial.MainMessageKey }, new[] { ControlsTutorial2.ControlsSubMessageKey, CoinsTutorial.SubMessageKey, EnergyTutorial.SubMessageKey });
                    break;
            }

            if (newLevelIdentifier.levelType == LevelType.Tutorial)
            {
                GoogleAnalyticsHelper.LogScreen("Tutorial");
            }
            else
            {
                GoogleAnalyticsHelper.LogScreen("Gameplay:" + newLevelIdentifier.levelName);
            }

            menuManager.ShowView(MenuManager.View.Gameplay);
            EveryplayWrapper.ResumeGame();

            MasterAudio.PlaySoundAndForget("Ambient" + playlist);

            SimpleProfiler.Reset();

            // A full garbage collection runs as the last setup step, before gameplay starts.
            System.GC.Collect();
        }

        private Transition ForcePlayerToMap()
        {
            // Tears down the loaded level: replay birds and the active bird are removed, the level
            // is unloaded, menu music replaces the level playlist, ambient sound stops and time is
            // reset before fading to the map.
            gameSession.KillReplayBirds();

            messenger.GameOver();
            birdManager.DestroyCurrentlyActiveBird();
            SingletonManager.LevelManager.UnloadCurrentLevel();
            MasterAudio.FadePlaylistToVolume(1f, 2);
            MasterAudio.ChangePlaylistByName("Menu", restartPlaylist: true);
            MasterAudio.StopBus("Ambient");
            SingletonManager.TimeManager.ResetTime();
            return Transition.FadeOutAndIn(StateId.Map);
        }

        #endregion
    }
}
