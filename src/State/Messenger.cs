/*
 * Each raising method invokes its event through ?., so with no subscribers it does nothing.
 * Handlers run synchronously in subscription order, and an exception in one skips those after it
 * and reaches the caller. The events are static, so one handler list serves every Messenger
 * instance. An object that subscribes and is destroyed without unsubscribing stays in that list.
 */
using System;

namespace State
{
	// Game-wide notifications: listeners subscribe to the static events, the one instance (StateManager.messenger) raises them.
	public class Messenger
	{
		/// <summary>
		/// Subscribers need no reference to the instance: they attach with += on the static event
		/// and detach with -= before they go away.
		/// </summary>
		public static event Action initializationStarting;
		public static event Action initializationCompleted;
		public static event Action collided;
		public static event Action finished;
		public static event Action gameOver;
		public static event Action tutorialFinish;
		public static event Action<bool> tutorialRewind;
		public static event Action<bool> pauseChanged;
		public static event Action<EnergyUpdateType> energyUpdated;
		/// <summary>
		/// Carries the float passed to SoftCollision, named energy there.
		/// </summary>
		public static event Action<float> softCollision;
		public static event Action distanceTargetReached;
		public static event Action newRecordReached;
		public static event Action<int> coinGroupCollected;
		/// <summary>
		/// Kept apart from coinGroupCollected although the signature is the same, so a listener
		/// gets only the kind of coin count it subscribed to.
		/// </summary>
		public static event Action<int> multiCoinsCollected;
		public static event Action slowMotionStarted;
		public static event Action slowMotionEnded;
		public static event Action teleportStarted;
		public static event Action teleportEnded;
		public static event Action coinsChanged;
		public static event Action keysChanged;
		public static event Action<BirdType> birdUnlocked;
		public static event Action<LevelIdentifier> levelUnlocked;
		/// <summary>
		/// Raised with false when SyncProgress is called without an argument.
		/// </summary>
		public static event Action<bool> syncProgress;
		public static event Action connectionStateChanged;
		public static event Action connectionOperationUpdate;
		public static event Action friendsHighscoresReceived;
		public static event Action<LevelIdentifier> raceHighscoresReceived;
		public static event Action inAppProductsReceived;
		public static event Action configurationUpdated;
		public static event Action languageChanged;

		public void InitializationStarting()
		{
			// Delegates are immutable, so handlers added or removed while this call runs take
			// effect only from the next raise.
			initializationStarting?.Invoke();
		}

		public void InitializationCompleted()
		{
			initializationCompleted?.Invoke();
		}

		public void Collided()
		{
			collided?.Invoke();
		}

		public void Finished()
		{
			finished?.Invoke();
		}

		public void GameOver()
		{
			gameOver?.Invoke();
		}

		public void TutorialFinish()
		{
			tutorialFinish?.Invoke();
		}

		public void TutorialRewind(bool completed)
		{
			tutorialRewind?.Invoke(completed);
		}

		public void PauseChanged(bool paused)
		{
			pauseChanged?.Invoke(paused);
		}

		public void EnergyUpdated(EnergyUpdateType updateType)
		{
			energyUpdated?.Invoke(updateType);
		}

		public void SoftCollision(float energy)
		{
			softCollision?.Invoke(energy);
		}

		public void DistanceTargetReached()
		{
			distanceTargetReached?.Invoke();
		}

		public void NewRecordReached()
		{
			newRecordReached?.Invoke();
		}

		public void CoinGroupCollected(int coinCount)
		{
			coinGroupCollected?.Invoke(coinCount);
		}

		public void MultiCoinsCollected(int coinCount)
		{
			multiCoinsCollected?.Invoke(coinCount);
		}

		public void SlowMotionStarted()
		{
			slowMotionStarted?.Invoke();
		}

		public void SlowMotionEnded()
		{
			slowMotionEnded?.Invoke();
		}

		public void TeleportStarted()
		{
			teleportStarted?.Invoke();
		}

		public void TeleportEnded()
		{
			teleportEnded?.Invoke();
		}

		public void CoinsChanged()
		{
			coinsChanged?.Invoke();
		}

		public void KeysChanged()
		{
			keysChanged?.Invoke();
		}

		public void BirdUnlocked(BirdType bird)
		{
			birdUnlocked?.Invoke(bird);
		}

		public void LevelUnlocked(LevelIdentifier level)
		{
			levelUnlocked?.Invoke(level);
		}

		/// <summary>
		/// The default lets callers raise a plain sync, and listeners then receive false.
		/// </summary>
		public void SyncProgress(bool progressChanged = false)
		{
			syncProgress?.Invoke(progressChanged);
		}

		public void ConnectionStateChanged()
		{
			connectionStateChanged?.Invoke();
		}

		public void ConnectionOperationUpdate()
		{
			connectionOperationUpdate?.Invoke();
		}

		public void FriendsHighscoresReceived()
		{
			friendsHighscoresReceived?.Invoke();
		}

		public void RaceHighscoresReceived(LevelIdentifier level)
		{
			raceHighscoresReceived?.Invoke(level);
		}

		public void InAppProductsReceived()
		{
			inAppProductsReceived?.Invoke();
		}

		public void ConfigurationUpdated()
		{
			configurationUpdated?.Invoke();
		}

		public void LanguageChanged()
		{
			languageChanged?.Invoke();
		}
	}
}
