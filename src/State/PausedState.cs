/*
 * Holds a running level paused. Enter pauses the gameplay and ambient audio buses, saves the
 * current time scale, sets it to 0 and shows the pause menu. Update sets the time scale back to 0
 * on every frame. Exit restores the saved time scale, resumes audio and sends the unpaused
 * message. OnEvent handles resume, restart and leaving to the map, and restart first gives back
 * the coins and keys collected in the run.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

namespace State
{
    internal class PausedState : AbstractGameplayState {
        private float previousTimeScale;

        public PausedState(ReferenceHelper referenceHelper, GameSession gameSession) : base(StateId.Paused, referenceHelper, gameSession) {}

        /// <summary>
        /// The joystick tutorial goes back to normal mode before entering, except on tutorial
        /// levels.
        /// </summary>
        public override void PrepareToEnter() {
            if (levelManager.currentLevel.levelParameters.levelType != LevelType.Tutorial)
            {
                menuManager.gameplayPanel.joystickTutorial.ResumeNormalMode();
            }

            EveryplayWrapper.PauseGame();
        }

        public override void Enter() {
			MasterAudio.PauseBus("Gameplay");
			MasterAudio.PauseBus("Ambient");
            // The scale is saved before ResetTime and the set to 0, so Exit can restore the value
            // gameplay had.
            previousTimeScale = TimeManager.TimeScale;
            SingletonManager.TimeManager.ResetTime();
            TimeManager.TimeScale = 0;
            messenger.PauseChanged(true);
            if (!DebugManager.debugNoPauseMenu) {
                menuManager.ShowView(MenuManager.View.Pause);
            }
        }

        public override Transition OnEvent(IGameEvent gameEvent) {
            switch (gameEvent.type) {
                case GameEventType.Continue:
                case GameEventType.GoBack:
                    // Continue and GoBack only start the pause panel's unpause when the panel is
                    // visible, and return no transition here. Setting cleanupGameplayOnExit to
                    // false keeps the level alive for the coming return to gameplay.
                    if (menuManager.pausePanel.gameObject.activeSelf) {
                        cleanupGameplayOnExit = false;
                        menuManager.pausePanel.Unpause();
                    }
                    return null;
                case GameEventType.Pause:
                    // A second Pause event while paused closes the panel at once and returns
                    // straight to gameplay.
                    if (menuManager.pausePanel.gameObject.activeSelf) {
                        menuManager.pausePanel.UnpauseImmediately();
                        menuManager.pausePanel.gameObject.SetActive(false);
                    }
                    return Transition.Immediate(StateId.Gameplay);
                case GameEventType.Restart:
                    // Coins collected this run are subtracted and its collected keys are handed
                    // back, so a restart does not keep pickups. For example, 40 coins picked up
                    // means AddCoins(-40).
                    SingletonManager.Progress.AddCoins(-SingletonManager.LevelManager.currentLevel.CoinsCollected, true);
                    SingletonManager.Progress.ReturnKeys(SingletonManager.StateManager.CurrentLevel, SingletonManager.LevelManager.currentLevel.collectedKeyIds);
                    AccumulatePlaytime();
                    cleanupGameplayOnExit = true;
                    gameSession.KillReplayBirds();
                    GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Gameplay, "Restart", null, null, true);
                    return RestartGame();
                case GameEventType.GoToMap:
                    // Unlike Restart, leaving for the map keeps the run's coins and keys. It only
                    // adds playtime, marks the level for cleanup and removes the replay birds.
                    AccumulatePlaytime();
                    cleanupGameplayOnExit = true;
                    gameSession.KillReplayBirds();
                    return Transition.FadeOutAndIn(StateId.Map);
                case GameEventType.ShowSettings:
                    menuManager.ShowView(MenuManager.View.Settings);
                    return null;

                case GameEventType.ShowCredits:
                    menuManager.ShowCredits();
                    return null;

                case GameEventType.HideCredits:
                    menuManager.HideCredits();
                    return null;

                default:
                    return base.OnEvent(gameEvent);
            }
        }

        public override void Exit() {
			MasterAudio.UnpauseBus("Gameplay");
			MasterAudio.UnpauseBus("Ambient");
			menuManager.gameplayPanel.OnUnpause();

            EveryplayWrapper.ResumeGame();

            TimeManager.TimeScale = previousTimeScale;
            messenger.PauseChanged(false);
            base.Exit();
        }

        public override Transition Update()
        {
            // The time scale is forced to 0 on every frame, so anything that changes it while
            // paused is undone on the next frame.
            TimeManager.TimeScale = 0;

            if (DebugManager.debugNoPauseMenu) {
                // When the pause menu is off in debug, a mouse click or a single new touch resumes
                // gameplay directly.
                if(Input.GetMouseButtonDown(0) || (Input.touchCount == 1 && Input.touches[0].phase == TouchPhase.Began))
                {
                    return Transition.Immediate(StateId.Gameplay);
                }
            }

            return base.Update();
        }
    }
}
