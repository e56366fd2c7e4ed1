/*
 * Handles the events shared by the in-level states: coin, key, restart and force-to-map events
 * become progress updates and state transitions, and gameplay is torn down on exit. OnEvent
 * returns a Transition, or null to stay. A stunt restart paid with a life sets
 * pendingDelayedStuntRestart, so other events are dropped until a timer fires DelayedStuntRestart,
 * which fades back to game initialization. ForcePlayerToMap sets cleanupGameplayOnExit before
 * returning its transition, so the later Exit call unloads the level, stops audio buses, resets
 * time and flushes analytics.
 */
using System;
using UnityEngine;

namespace State {
	internal abstract class AbstractGameplayState : AbstractState {

		/// <summary>
		/// Read by Exit; while false, Exit leaves the level, bird, audio and time untouched.
		/// </summary>
		protected bool cleanupGameplayOnExit;

		protected readonly GameSession gameSession;

		protected AbstractGameplayState(StateId id, ReferenceHelper referenceHelper, GameSession gameSession)
			: base(id, referenceHelper)
		{
			this.gameSession = gameSession;
		}

		/// <summary>
		/// True from the moment a life is consumed for a stunt restart; OnEvent then ignores
		/// everything but DelayedStuntRestart. This class never clears it, because the restart
		/// transition makes the state manager build a new state object.
		/// </summary>
		private bool pendingDelayedStuntRestart;

		public override Transition OnEvent(IGameEvent gameEvent) {
			if (pendingDelayedStuntRestart && gameEvent.type != GameEventType.DelayedStuntRestart)
				return null;
			
			switch (gameEvent.type) {
				case GameEventType.CollectCoin:
					SingletonManager.Progress.CollectCoin();
					break;

				case GameEventType.CollectKey:
					var celestialObjectIndex = ReadValue<int>(gameEvent);
					var key = levelManager.currentLevel.levelParameters.Identifier;
					levelManager.currentLevel.CollectKey(celestialObjectIndex);
					SingletonManager.Progress.CollectKey(key, celestialObjectIndex);
					break;

				case GameEventType.CoinGroupCollected: {
					// Tutorial levels award nothing for coin groups and send no message.
					if (levelManager.currentLevel.levelParameters.Identifier.levelType == LevelType.Tutorial)
						return null;

					int coinGroupSize = ReadValue<int>(gameEvent);

                    // XP is 1 XP / 2 coins in a group without boosts
                    int xpGainedFromCoinGroup = Mathf.RoundToInt(coinGroupSize * 0.5f) * SingletonManager.Progress.CoinMultiplier;
					
					// Example: a group of 5 coins gives RoundToInt(2.5) = 2, since Unity rounds
					// halves to even; with a CoinMultiplier of 2 that adds 4.
					SingletonManager.Progress.AddCoins(xpGainedFromCoinGroup, true);
					
					messenger.CoinGroupCollected(coinGroupSize);

					break;
				}

				case GameEventType.MultiCoinsCollected: {
					// The multiplied amount, not the raw count, is both added and reported to the
					// messenger, unlike CoinGroupCollected, which reports the group size.
					int xpGainedFromCoins = ReadValue<int>(gameEvent) * SingletonManager.Progress.CoinMultiplier;
					SingletonManager.Progress.AddCoins(xpGainedFromCoins, true);

					messenger.MultiCoinsCollected(xpGainedFromCoins);

					break;
				}

				case GameEventType.StuntRestart:

					// The restart is free when lives are not being consumed or the session still
					// has stunt restarts; otherwise one life is spent.
					if (!SingletonManager.Progress.ShouldConsumeLives() || SingletonManager.StateManager.SessionParameters.StuntRestartsAvailable)
						return Transition.FadeToGameInitialization();
					
					// When no life can be consumed, the life status view is shown and the state
					// stays.
					if (SingletonManager.Progress.ConsumeLives(1))
					{
						// Set before the timer starts, so events arriving during the 0.25 s delay
						// are ignored.
						pendingDelayedStuntRestart = true;
						menuManager.lifeLevelIndicator.ShowLostLives(1);
				
						SingletonManager.StateManager.SessionParameters.ResetStuntRestartsCount();
						SingletonManager.ProgressManager.SaveProgressState(true);

						// After 0.25 s the timer triggers DelayedStuntRestart through the state
						// manager, and OnEvent turns that into the restart transition.
						SingletonManager.TimeManager.NotifyAfter
						(
							.25f,
							() => SingletonManager.StateManager.TriggerEvent(GameEventType.DelayedStuntRestart)
						);
					}
					else
						menuManager.ShowView(MenuManager.View.LifeStatus);
					
					break;

				case GameEventType.DelayedStuntRestart:
					return Transition.FadeToGameInitialization();

				case GameEventType.ForcePlayerToMap:
					if (levelManager.currentLevel.levelParameters.Identifier.levelType == LevelType.Tutorial)
						return null;

					AccumulatePlaytime();
					
					cleanupGameplayOnExit = true;
					gameSession.KillReplayBirds();
					return Transition.FadeOutAndIn(StateId.Map);
			}

			return null;
		}

		/// <summary>
		/// Challenge levels go through the StuntRestart event so lives are checked; the state
		/// manager processes that event's transition itself, so null is returned here. Other levels
		/// restart directly.
		/// </summary>
		protected Transition RestartGame()
		{
			if (SingletonManager.StateManager.ChallengeLevel)
				SingletonManager.StateManager.TriggerEvent(GameEventType.StuntRestart);
			else
				return Transition.FadeToGameInitialization();

			return null;
		}

		public override void Exit() {
			if (cleanupGameplayOnExit) {
				messenger.GameOver();

				birdManager.DestroyCurrentlyActiveBird();

                SingletonManager.LevelManager.UnloadCurrentLevel();

				DarkTonic.MasterAudio.MasterAudio.FadePlaylistToVolume(1, 2);
				DarkTonic.MasterAudio.MasterAudio.StopBus("Ambient");
				DarkTonic.MasterAudio.MasterAudio.StopBus("Gameplay");

				SingletonManager.TimeManager.ResetTime();

				SingletonManager.StateManager.MenuManager.gameplayPanel.GetComponent<LowEnergyIndicators>().StopWarningsImmediately();

				// Out-of-wings tracking is reported when the life level is below 1 at teardown.
				if (SingletonManager.Progress.LifeLevel < 1)
					SingletonManager.StateManager.TrackOutOfWingsEvent();

				GA_Queue.ForceSubmit();
				GoogleAnalyticsHelper.ForceSubmit();
			}
		}

		protected void AccumulatePlaytime()
		{
			var type = levelManager.currentLevel.levelParameters.Identifier;
			// Rounds the session time to whole seconds, e.g. 12.6 s becomes 13, before crediting
			// it to this level; the tracking total then adds the unrounded TimeSpentInGameSession.
			int seconds = Mathf.RoundToInt(SingletonManager.StateManager.TimeSpentInGameSession);

			SingletonManager.Progress.AccumulatePlaytime(type, seconds);
			SingletonManager.StateManager.AccumulatePlaytimeForTracking();
		}
	}
}
