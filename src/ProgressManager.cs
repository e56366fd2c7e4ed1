/*
 * Keeps the player's GameProgress in memory and in a binary file, and reconciles it with the
 * server. Awake loads progress, friend scores and the queued event log, and local changes are
 * saved through SaveProgressState before any upload. SyncProgress compares local and cloud
 * versions and then uploads, downloads or starts conflict resolution. The state field decides what
 * SelectCurrentProfile and SelectOtherProfile do once the profile chooser answers. Progress log
 * lines are queued in memory and in a file and sent to the server in batches, with
 * pendingLogEvents preventing overlapping flushes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Manages the player's persisted progress. Is able to synchronize the progress from and to the server.
/// </summary>
public class ProgressManager : MonoBehaviour
{
	const int LogWindowSize = 10;
	/// <summary>
	/// A static ring of the most recent log lines, capped at LogWindowSize. It is filled even when
	/// logging is disabled, and access is locked.
	/// </summary>
	static readonly Queue<string> LastLogLines = new Queue<string>(LogWindowSize);

	/// <summary>
	/// Linking is set by ShowAccountChooserDialog and ResolvingConflict by StartConflictResolution.
	/// The profile selection methods read the state and return it to Normal.
	/// </summary>
	enum State
	{
		Normal,
		Linking,
		ResolvingConflict
	}

	// Flags that GameProgress.TrackChanges ORs into the low 4 bits of the save's timestamp; 1 marks a tampered save file (UpdateTimestamp).
	public enum Cheat
	{
		TimeScale = 2
	}

	/// <summary>
	/// Lines not yet handed to the server, mirrored in LogEventQueueFile. Both lists are guarded by
	/// locking this list.
	/// </summary>
	readonly List<string> unsentLogEvents = new List<string>();
	/// <summary>
	/// The batch currently being sent. While it is non-empty, no new flush starts.
	/// </summary>
	readonly List<string> pendingLogEvents = new List<string>();

	static readonly string LogEventQueueFile = Path.Combine(SingletonManager.DataPath, "logEventQueue");

	State state = State.Normal;

	/// <summary>
	/// While true, UpdateProgress returns immediately, so ResetProgress can swap progress without
	/// triggering an upload.
	/// </summary>
	bool resettingProgress;
	/// <summary>
	/// Set when UpdateProgress is called during an upload that is already running. The upload's
	/// success callback then keeps HasLocalChanges, because those later changes were not part of
	/// what was sent.
	/// </summary>
	bool hasSkippedUpdate;
	bool isUpdatingProgress;
	/// <summary>
	/// When true, RetrieveFriendHighscores fetches even if the persisted scores are empty. It is
	/// cleared only when a fetch succeeds.
	/// </summary>
	bool forceRetriveFriendHighScores;

	GameProgress currentProgress;
	/// <summary>
	/// The time of the last upload attempt, or the saved UpdateTime after load. It is used as the
	/// local update time in conflict summaries.
	/// </summary>
	DateTime lastUpdateTimestamp;

	public bool IsResolvingConflict
	{
		get { return state == State.ResolvingConflict; }
	}

	public bool IsUpdatingProgress
	{
		get { return isUpdatingProgress; }
		// Each change notifies the messenger so connection UI can reflect the busy state. Every
		// path that sets this true clears it in both its success and failure callbacks.
		private set
		{
			isUpdatingProgress = value;
			SingletonManager.StateManager.messenger.ConnectionOperationUpdate();
		}
	}

	public GameProgress CurrentProgress
	{
		get { return currentProgress; }
		// Assigning progress also fixes map reveal states, reports account age and requests a sync
		// event. A negative abSeed is replaced with a value from 0 to 99 and saved immediately.
		// That save reads currentProgress, so the field must be assigned first.
		private set
		{
			currentProgress = value;
			var mapData = ConfigurationManager.MapData;
			if (mapData != null)
			{
				mapData.FixLevelRevealStates();
			}
			if (currentProgress.abSeed < 0)
			{
				currentProgress.abSeed = new System.Random().Next(0, 100);
				SaveProgressState();
			}
			GoogleAnalyticsHelper.SetAccountAge(CurrentProgress.RegistrationDay);
			SingletonManager.StateManager.messenger.SyncProgress(true);
		}
	}

	public FriendScores PersistedFriendScores { get; private set; }
	public RaceScores RaceOpponentScores { get; private set; }

	public GameProgressSummary LocalProgressSummary { get; private set; }
	public GameProgressSummary CloudProgressSummary { get; private set; }

	static string ProgressPath
	{
		get { return Path.Combine(SingletonManager.DataPath, "progress"); }
	}

	static string FriendScoresPath
	{
		get { return Path.Combine(SingletonManager.DataPath, "friendScores"); }
	}

	static string ObsoleteUnverifiedPurchasesPath
	{
		get { return Path.Combine(SingletonManager.DataPath, "unverifiedPurchases"); }
	}

	// <- Engine callbacks

	[UsedImplicitly]
	void Awake()
	{
		// Progress must be loaded before its UpdateTime is read.
		LoadProgressState();
		lastUpdateTimestamp = CurrentProgress.UpdateTime;
		LoadEventLog();

		// Closes the profile chooser if the connection drops while it is open.
		global::State.Messenger.connectionStateChanged += HideProfileChooserIfNotOnline;
	}

	// <- Serialisation

	public void SaveBeforePauseOrQuit()
	{
		SaveProgressState();
		// Friend scores are written only when dirty, and SaveFriendScores clears the flag.
		if (PersistedFriendScores.IsDirty)
		{
			SaveFriendScores();
		}
	}

	public static void DeleteProgress()
	{
		// Only the files are removed; the in-memory progress and scores stay as they are.
		File.Delete(ProgressPath);
		File.Delete(FriendScoresPath);
		if (SingletonManager.debug)
		{
			Debug.Log("Progress and friends scores deleted");
		}
	}

	// <- Public interfaces: Flight progress

	public void ResetProgress(GameProgress newProgress)
	{
		// The flag suppresses UpdateProgress during the swap. Friend and race scores start empty,
		// and the queued event log file is deleted.
		resettingProgress = true;
		CurrentProgress = newProgress;
		PersistedFriendScores = new FriendScores();
		RaceOpponentScores = new RaceScores();
		SaveProgressState();
		File.Delete(LogEventQueueFile);
		resettingProgress = false;
	}

	public void SyncProgress(GameProgressSummary cloudSummary)
	{
		if (SingletonManager.debug)
		{
			Debug.Log(string.Concat(new object[]
				{
					"ProgMan: syncing progress, localVersion=",
					CurrentProgress.Version,
					", hasLocalChanges=",
					CurrentProgress.HasLocalChanges,
					", cloudVersion=",
					cloudSummary.version
				}));
		}
		// Forces a friend score fetch on the next retrieval, whatever branch follows.
		forceRetriveFriendHighScores = true;
		// Same version with local changes uploads, and same version without changes only refreshes
		// friends. A different version with local changes goes to conflict resolution, and a
		// different version without changes downloads the cloud copy.
		if (CurrentProgress.Version == cloudSummary.version)
		{
			if (CurrentProgress.HasLocalChanges)
			{
				UpdateProgress(true);
			}
			else
			{
				RetrieveFriendHighscores();
				if (SingletonManager.debug)
				{
					Debug.Log("ProgMan: skipping update");
				}

				// Request sync event even when progress was not synced to be
				// consistent with operations where progress was actually synced.
				SingletonManager.StateManager.messenger.SyncProgress();
			}
		}
		else if (CurrentProgress.HasLocalChanges)
		{
			StartConflictResolution(lastUpdateTimestamp, cloudSummary);
		}
		else
		{
			if (SingletonManager.debug)
			{
				Debug.Log("ProgMan: fetching new version");
			}
			IsUpdatingProgress = true;
			// Uses the first platform id of the cloud summary, so that list must not be empty.
			SingletonManager.ServerConnector.FetchProgress(cloudSummary.platformIds[0], delegate(IList<PlatformId> platformIds, GameProgress progress)
				{
					CurrentProgress = progress;
					SaveProgressState();
					RetrieveFriendHighscores();
					IsUpdatingProgress = false;
				}, delegate
				{
					IsUpdatingProgress = false;
				});
		}
	}

	public void UpdateProgress(bool retrieveFriendHighscores = false)
	{
		if (resettingProgress)
		{
			return;
		}

		// Saves and marks local changes before any network check, so offline changes persist and
		// are uploaded later.
		SaveProgressState(true);

		if (!SingletonManager.AccountManager.IsAuthenticated)
		{
			return;
		}

		// Records whether this call is dropped because an upload is already running.
		hasSkippedUpdate = IsUpdatingProgress;
		if (IsUpdatingProgress)
		{
			return;
		}

		IsUpdatingProgress = true;
		lastUpdateTimestamp = DateTime.UtcNow;
		SingletonManager.ServerConnector.UpdateProgress(CurrentProgress, delegate(string newVersion)
			{
				// An empty version from the server is treated as a malformed reply.
				if (string.IsNullOrEmpty(newVersion))
				{
					throw new MessageParsingException();
				}
				CurrentProgress.UpdateVersion(newVersion);
				// Flags are cleared only if no update was skipped during this upload.
				if (!hasSkippedUpdate)
				{
					CurrentProgress.HasLocalChanges = false;
					CurrentProgress.HasUnsynchronizedPurchases = false;
				}
				SaveProgressState();
				if (retrieveFriendHighscores)
				{
					RetrieveFriendHighscores();
				}
				IsUpdatingProgress = false;
				SingletonManager.StateManager.messenger.SyncProgress();
			}, delegate(GameProgressSummary summary)
			{
				IsUpdatingProgress = false;
				// The server reported a different cloud state, so its summary is passed on to
				// conflict resolution.
				StartConflictResolution(lastUpdateTimestamp, summary);
			}, delegate
			{
				IsUpdatingProgress = false;
			});

		// Reached only when authenticated and no upload was already running; queued log events go
		// out with each upload.
		TryFlushEventLog();
	}

	void StartConflictResolution(DateTime lastUpdateTime, GameProgressSummary summary)
	{
		if (!SingletonManager.AccountManager.IsAuthenticated)
		{
			return;
		}

		state = State.ResolvingConflict;
		LocalProgressSummary = new GameProgressSummary(CurrentProgress, SingletonManager.AccountManager.LinkedPlatformIds, lastUpdateTime);
		CloudProgressSummary = summary;
		// A cloud save dated before 2014 or with zero experience counts as empty, so the local
		// progress is kept. A beginner's local progress yields to the cloud without asking.
		if (summary.updateTime.Year < 2014 || summary.experience == 0)
		{
			// The server state is empty so just save local progress.
			SelectCurrentProfile();
		} else if (CurrentProgress.IsBeginner) {
			SelectOtherProfile();
		}
		else
		{
			// Present the user with a choice of local and server progress.
			ShowProfileChooserDialog();
		}
	}

	void LoadProgressState()
	{
		var jsonObject = new JSONObject();
		if (File.Exists(ProgressPath))
		{
			jsonObject = SerializationUtils.LoadTextOrBinaryJson(ProgressPath, false);
		}
		// Falls back to fresh progress when the file is missing, unreadable or empty. Assigning
		// through the property runs the setter's side effects.
		if (jsonObject != null && jsonObject.Count > 0)
		{
			CurrentProgress = GameProgress.ReadAsProgress(jsonObject);
		}
		else
		{
			CurrentProgress = new GameProgress();
		}

		LoadFriendScores();

		// Clean up so older saved purchases do not linger on.
		File.Delete(ObsoleteUnverifiedPurchasesPath);
	}

	public void SaveProgressState(bool markLocalChanges = false)
	{
		if (markLocalChanges)
		{
			CurrentProgress.HasLocalChanges = true;
		}

		var result = CurrentProgress.Serialize();

		File.WriteAllBytes(ProgressPath, SerializationUtils.JsonToBinary(result));
	}

	void LoadFriendScores()
	{
		if (File.Exists(FriendScoresPath))
		{
			var content = SerializationUtils.LoadTextOrBinaryJson(FriendScoresPath, true);
			// If the content does not parse as JSON, the file is read as a compressed binary blob.
			// This is the format SaveFriendScores writes.
			PersistedFriendScores = (content.IsNull)
				? new FriendScores(SerializationUtils.DecompressBlob(File.ReadAllBytes(FriendScoresPath)))
				: new FriendScores(content);
		}
		else
		{
			PersistedFriendScores = new FriendScores();
		}

		// Race scores are never persisted and start empty on every load.
		RaceOpponentScores = new RaceScores();
	}

	void SaveFriendScores()
	{
		File.WriteAllBytes(FriendScoresPath, SerializationUtils.CompressBlob(PersistedFriendScores.SerializeBinary()));
		PersistedFriendScores.IsDirty = false;
	}

	// <- Public interfaces: Friend Highscore

	public void RetrieveFriendHighscores(bool forceRetrieval = false)
	{
		if (forceRetrieval)
		{
			forceRetriveFriendHighScores = true;
		}

		if (!SingletonManager.AccountManager.IsAuthenticated)
		{
			return;
		}

		// Skips the request when there is nothing cached to refresh, unless a fetch was forced.
		if (!forceRetriveFriendHighScores && PersistedFriendScores.IsEmpty)
		{
			return;
		}

		// Only a success callback is given, so after a failed fetch the force flag stays set for
		// the next attempt.
		SingletonManager.ServerConnector.GetFriendScores(PersistedFriendScores, delegate(FriendScores friendScoresUpdate)
			{
				forceRetriveFriendHighScores = false;
				PersistedFriendScores.Merge(friendScoresUpdate);
				SingletonManager.StateManager.messenger.FriendsHighscoresReceived();
			});
	}

	public void RetrieveRaceOpponents(LevelIdentifier levelIdentifier, int trophiesCount, Action onHighscoresReceived, Action onCancel = null)
	{
		// Unregistered players get the cancel callback at once and no request is made.
		if (!SingletonManager.AccountManager.IsRegistered)
		{
			onCancel.SafeInvoke();
			return;
		}

		SingletonManager.ServerConnector.FindRaceOpponents(levelIdentifier, trophiesCount, delegate(JSONObject raceResult)
			{
				RaceOpponentScores.UpdateFromJson(levelIdentifier.levelName, raceResult);
				onHighscoresReceived.SafeInvoke();
			}, onCancel);
	}

	public void SuperLeagueRequest(LevelIdentifier levelIdentifier, float score, bool includeFlights, Action onHighscoresReceived = null, Action onCancel = null)
	{
		if (!SingletonManager.AccountManager.IsRegistered)
		{
			onCancel.SafeInvoke();
			return;
		}

		SingletonManager.ServerConnector.SuperLeagueRequest(levelIdentifier, score, includeFlights, delegate(JSONObject raceResult)
			{
				RaceOpponentScores.UpdateFromJson(levelIdentifier.levelName, raceResult);
				onHighscoresReceived.SafeInvoke();
			}, onCancel);
	}

	public float GetBestOpponentRaceTime(LevelIdentifier levelIdentifier)
	{
	    var raceFlights = RaceOpponentScores.GetSortedFlightsForLevel(levelIdentifier.levelName);
	    // The sorted list's first flight is the best opponent. Without opponents, the trophy time
	    // limit from the race configuration is used, and without a configuration the result is
	    // 3600.
	    if (raceFlights.Count == 0)
	    {
	        var raceConfiguration = LevelManager.GetRaceConfiguration(levelIdentifier);
	        if (raceConfiguration != null)
	        {
				return raceConfiguration.GetTimeLimitForTrophy(currentProgress.TrophiesAchievedInLevel(levelIdentifier));
	        }
	        return 3600;
	    }
	    return raceFlights[0].time;
	}

	// <- Public interfaces: Account profile chooser dialog
	public void ShowAccountChooserDialog(GameProgressSummary cloudProgressSummary)
	{
		// In Linking state, a chooser answer switches accounts rather than resolving a conflict.
		state = State.Linking;
		LocalProgressSummary = new GameProgressSummary(CurrentProgress, SingletonManager.AccountManager.LinkedPlatformIds, CurrentProgress.UpdateTime);
		CloudProgressSummary = cloudProgressSummary;
		ShowProfileChooserDialog();
	}

	void ShowProfileChooserDialog()
	{
		// If the state manager is not running, no dialog is shown, but state and summaries stay
		// set.
		if (!global::State.StateManager.UpAndRunning)
		{
			return;
		}

		var menuManager = SingletonManager.StateManager.MenuManager;

		if (SingletonManager.StateManager.StateId == global::State.StateId.Gameplay)
		{
			// Pause the game.
			SingletonManager.StateManager.TriggerEvent(global::State.GameEventType.Pause);
		}

		if (menuManager != null)
		{
			Crashlytics.Log("Showing the ProfileChooser dialog");
			menuManager.dialogs.ShowBigDialog(Language.Empty, DialogManager.DialogId.ProfileChooser, delegate(DialogManager.DialogEvent dialogEvent)
			{
				// Dialog events other than the two selections leave the state unchanged.
				switch (dialogEvent)
				{
				case DialogManager.DialogEvent.SelectCurrentProfile:
					Crashlytics.Log("Selected the current profile");
					SelectCurrentProfile();
					break;
				case DialogManager.DialogEvent.SelectOtherProfile:
					Crashlytics.Log("Selected the other profile");
					SelectOtherProfile();
					break;
				}
			}, true);
		}
	}

	void HideProfileChooserIfNotOnline()
	{
		if (!SingletonManager.AccountManager.IsAuthenticated)
		{
			var menuManager = SingletonManager.StateManager.MenuManager;
			if (menuManager != null)
			{
				menuManager.dialogs.CloseIfActive(DialogManager.DialogId.ProfileChooser);
			}
		}
	}

	void ResolveConflict(Connection.ServerConnector.ConflictResolution conflictResolution)
	{
		// The state is reset before the request, so a second chooser answer no longer reaches this
		// method.
		state = State.Normal;
		IsUpdatingProgress = true;
		SingletonManager.ServerConnector.ResolveConflict(conflictResolution, CurrentProgress, delegate(GameProgress mergedProgress)
			{
				// The current level is captured before its progress is replaced.
				var prevLevel = SingletonManager.LevelManager.currentLevel;
				CurrentProgress = mergedProgress;
				SaveProgressState();
				var useCloudProgress = (conflictResolution == Connection.ServerConnector.ConflictResolution.KeepCloud);
				// When keeping cloud progress, the coins and keys collected in the running level
				// are applied again to the cloud progress. hasBeenMergedAlready ensures this
				// happens only once.
				if (useCloudProgress && prevLevel != null && !prevLevel.hasBeenMergedAlready)
				{
					prevLevel.UpdateInitialCollectedAmountAfterProfileUpdate(CurrentProgress.Coins, CurrentProgress.Keys);
					// The currentProfile is the SAME as the cloud progress at that point, because we are now keeping the cloud progress.
					// We need to redo the operations on the currentProfile.
					CurrentProgress.AddCoins(prevLevel.CoinsCollected, true);
					CurrentProgress.RestoreKeys(prevLevel.levelParameters.Identifier, prevLevel.collectedKeyIds);
					prevLevel.hasBeenMergedAlready = true;
				}
				RetrieveFriendHighscores(); // More operations chained
				IsUpdatingProgress = false;
				if (useCloudProgress)
				{
					// After switching to cloud progress, the player is sent back to the map.
					SingletonManager.StateManager.TriggerEvent(global::State.GameEventType.ForcePlayerToMap);
				}
			}, delegate
			{
				IsUpdatingProgress = false;
			});
	}

	public IList<RecordedFlight> GetSortedHighscoresForLevel(LevelIdentifier levelIdentifier, bool includeOwnScore = true)
	{
		if (levelIdentifier.levelType == LevelType.Racing)
		{
			RecordedFlight myFlight = null;
			if (includeOwnScore)
			{
				// In racing levels, the player's own entry uses the current session time as its
				// score.
				var score = SingletonManager.StateManager.TimeSpentInGameSession;
				myFlight = new RecordedFlight(new PlayerRef(Language.GetText("social.you"), SingletonManager.AccountManager.LinkedPlatformIds), levelIdentifier.version, OwnFlightData.RacingScore(score),
							0, score, 0, null, BirdType.Undefined);
			}
			return RaceOpponentScores.GetSortedFlightsForLevel(levelIdentifier.levelName, myFlight);
		}

		return GetSortedFriendScoresForLevel(levelIdentifier, includeOwnScore);
	}

	public IList<RecordedFlight> GetSortedFriendScoresForLevel(LevelIdentifier levelIdentifier, bool includeOwnScore = true)
	{
		var myBestScore = includeOwnScore ? CurrentProgress.BestFlightDataInLevel(levelIdentifier) : null;
		RecordedFlight myFlight = null;
		if (myBestScore != null)
		{
			var b64 = myBestScore.replay;
			// The stored replay is base64. When there is none, an empty array is used.
			var replay = !string.IsNullOrEmpty(b64) ? Convert.FromBase64String(b64) : new byte[0];
			myFlight = new RecordedFlight(new PlayerRef(Language.GetText("social.you"), SingletonManager.AccountManager.LinkedPlatformIds), myBestScore.levelVersion, myBestScore.score,
				myBestScore.distance, myBestScore.timeInSeconds, myBestScore.starsAchieved, replay, BirdType.Undefined);
		}

		return PersistedFriendScores.GetSortedFlightsForLevel(levelIdentifier.levelName, myFlight);
	}

	public void SelectCurrentProfile()
	{
		switch (state)
		{
		case State.Linking:
			state = State.Normal;
			SingletonManager.AccountManager.SwitchToPlatformIds(LocalProgressSummary.platformIds, true);
			break;
		case State.ResolvingConflict:
			ResolveConflict(Connection.ServerConnector.ConflictResolution.KeepLocal);
			break;
		}

		// Summaries are cleared after any choice. SelectOtherProfile reads CloudProgressSummary
		// first, so it must run while the summary is still set.
		LocalProgressSummary = null;
		CloudProgressSummary = null;
	}

	public void SelectOtherProfile()
	{
		// The whole level plus the fraction reached within it. With the field defaults, 2500
		// experience is level 2 plus a fraction, which is logged as 2 after the long cast.
		var cloudLevel = ConfigurationManager.ProgressionParameters.ExperienceToLevel(CloudProgressSummary.experience)
						+ ConfigurationManager.ProgressionParameters.GetFractionalExperienceGainedOnLevel(CloudProgressSummary.experience);
		switch (state)
		{
		case State.Linking:
			state = State.Normal;
			if (GoogleAnalyticsHelper.Verbose)
			{
				GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Account, "Switch", null, (long)cloudLevel); // In Level
			}
			// Passes true only when the cloud summary is not empty.
			SingletonManager.AccountManager.SwitchToPlatformIds(CloudProgressSummary.platformIds, !CloudProgressSummary.IsEmpty);
			break;
		case State.ResolvingConflict:
			if (GoogleAnalyticsHelper.Verbose)
			{
				GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Account, "Conflict", null, (long)cloudLevel); // In Level
			}
			ResolveConflict(Connection.ServerConnector.ConflictResolution.KeepCloud);
			break;
		}

		LocalProgressSummary = null;
		CloudProgressSummary = null;
	}

	public void TrackKnownFriendCount()
	{
		var sinceTimestamp = SingletonManager.Settings.FriendCountUpdateTimestamp;
		var currentTimestamp = DateTime.UtcNow;
		// Compares calendar dates, so the count is logged at most once per UTC day.
		if (sinceTimestamp.Date < currentTimestamp.Date)
		{
			GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Social, "FriendCount", null, PersistedFriendScores.KnownFriendsIds.Count);
			GoogleAnalyticsHelper.LogDistribution(GoogleAnalyticsCategory.Social, "FriendCount", PersistedFriendScores.KnownFriendsIds.Count, 1, 50);

			SingletonManager.Settings.FriendCountUpdateTimestamp = currentTimestamp;
		}
	}

	public int FriendsCount
	{
		get { return PersistedFriendScores.KnownFriendsIds.Count; }
	}

	// <- Diagnostics and analytics

	void LoadEventLog()
	{
		if (File.Exists(LogEventQueueFile))
		{
			// Restores events that were queued before a restart.
			lock (unsentLogEvents)
			{
				unsentLogEvents.Clear();
				unsentLogEvents.AddRange(File.ReadAllLines(LogEventQueueFile));
			}
		}
	}

	public void LogProgress(string timestamp, int experience, int coins, int keys, string action, string actionData1, string actionData2)
	{
		var logLine = string.Format("\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\"",
			timestamp, experience, coins, keys, action, actionData1, actionData2);

		lock (LastLogLines)
		{
			LastLogLines.Enqueue(logLine);
			while (LastLogLines.Count > LogWindowSize)
			{
				LastLogLines.Dequeue();
			}
		}

		// The recent-lines ring is filled before this check, so it has content even when logging
		// is off.
		if (!ConfigurationManager.LoggingEnabled)
		{
			return;
		}

		lock (unsentLogEvents)
		{
			unsentLogEvents.Add(logLine);
			// Appends to the file at once, so queued lines survive a restart before they are sent.
			File.AppendAllText(LogEventQueueFile, logLine + Environment.NewLine);
		}
	}

	public void TryFlushEventLog()
	{
		if (!ConfigurationManager.LoggingEnabled || !SingletonManager.AccountManager.IsAuthenticated)
		{
			return;
		}
		lock (unsentLogEvents)
		{
			// Only one batch can be in flight. Lines logged meanwhile stay in unsentLogEvents.
			if (pendingLogEvents.Count > 0)
			{
				// Another TryFlushEventLog happens to be in action
				return;
			}
			foreach (var logEvent in unsentLogEvents)
			{
				pendingLogEvents.Add(logEvent);
			}
			unsentLogEvents.Clear();
			if (pendingLogEvents.Count == 0)
			{
				return;
			}
		}
		SingletonManager.ServerConnector.LogEvents(pendingLogEvents,
			delegate
			{
				lock (unsentLogEvents)
				{
					pendingLogEvents.Clear();
					// On success, the file is rewritten to hold only lines logged while the batch
					// was in flight.
					File.WriteAllLines(LogEventQueueFile, unsentLogEvents.ToArray());
				}
			},
			delegate
			{
				lock (unsentLogEvents)
				{
					// On failure, the batch goes back to the front so the original order is kept.
					unsentLogEvents.InsertRange(0, pendingLogEvents);
					pendingLogEvents.Clear();
					File.WriteAllLines(LogEventQueueFile, unsentLogEvents.ToArray());
				}
			});
	}
}
