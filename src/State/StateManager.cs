/*
 * Drives the game's state machine as a Unity component. It builds state objects on demand, routes
 * events to the current state and hands each returned Transition to a TransitionHelper, whose
 * actualStateChange callback swaps in the next state, calling Exit on the old one and then Enter
 * on the new one. Awake loads settings and configuration and hooks the log handler. Start launches
 * DelayedStart, which loads the UI scene if needed, wires references, creates the
 * TransitionHelper, runs queued startup tasks and picks the first real state. It also tracks
 * playtime, handles application pause and resume, and keeps recent log messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using JetBrains.Annotations;
using UnityEngine;

namespace State
{
	public class StateManager : MonoBehaviour
	{
		public const int ExperienceLevelToDisableSwipeWarnings = 3;
		
		public delegate void EventListener(IGameEvent gameEvent);

		/// <summary>
		/// Becomes true in DelayedStart once the transition helper exists; the state-change
		/// callback resets dialogs only after that.
		/// </summary>
		public static bool UpAndRunning { get; private set; }

		/// <summary>
		/// Set by ShowUpdateRequiredMessageWhenPossible; from then on every Update activates the
		/// update dialog panel.
		/// </summary>
		private bool updateRequired;
		
		public ProgressManager ProgressManager { get; private set; }

		public EconomyParameters economyParameters;
		
		public MapData mapDataParameters;

		public ProgressionParameters progressionParameters;

		public SpecialSkillParameters specialSkillParameters;

		public AchievementsDefinitions achievementsDefinitions;
		
		public Persistence.UserSettings Settings { get; private set; }

		public MenuManager MenuManager
		{
			get
			{
				return referenceHelper.menuManager;
			}
		}

		/// <summary>
		/// currentState receives events and updates, while nextState is where a running transition
		/// is heading. nextState is cleared in the state-change callback, so InActiveGame can look
		/// ahead during a fade.
		/// </summary>
		private IState currentState;
		private IState nextState;
		private TransitionHelper transitionHelper;
		/// <summary>
		/// Grows by Time.deltaTime each frame in Gameplay and is reset to 0 whenever
		/// GameInitialization is current, so it measures the current run only.
		/// </summary>
		public float TimeSpentInGameSession { get; private set; }

		public SessionParameters SessionParameters
		{
			get
			{
				return sessionParameters;
			}
		}

		private SessionParameters sessionParameters = new SessionParameters();

		private readonly ReferenceHelper referenceHelper = new ReferenceHelper();

		public PlayAchievementsManager playAchievementsManager = new PlayAchievementsManager();

		public BirdType CurrentBird
		{
			get
			{
				return sessionParameters.birdType;
			}
		}

		internal GameSession gameSession { get; private set; }

		public LevelIdentifier CurrentLevel
		{
			get
			{
				return sessionParameters.levelIdentifier;
			}
		}

		/// <summary>
		/// True when neither Alive nor Collided holds, e.g. in Map or Upgrade when no stunt level
		/// has just finished.
		/// </summary>
		public bool Menus 
		{ 
			get { return !Alive && !Collided; }
		}

	    public bool Alive
		{
			get
			{
				// Counts as alive in Gameplay, Paused and Finished, and in any state while the
				// current session reports justFinishedStuntLevel.
				return
					StateId == StateId.Gameplay ||

				 StateId == StateId.Paused ||

                 StateId == StateId.Finished ||

				 (gameSession != null && gameSession.justFinishedStuntLevel);
			}
		}

		public bool Collided
		{
			get
			{
				return (StateId == StateId.Collided || StateId == StateId.GameOver);
			}
		}

		public StateId StateId
		{
			get
			{
				return currentState.id;
			}
		}

		/// <summary>
		/// Picks the first menu destination: the story first, then the tutorial level until the
		/// Energy tutorial is done, then the map.
		/// </summary>
		public void TransitionToMap()
		{
			// Show the introductory story if the player has not seen it yet.
			if (!SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.Story))
			{
				Process(Transition.Immediate(StateId.Story));
				LoadingIndicator.Hide();
			}
			else if (!SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.Energy))
				StartTutorialLevel();
			else
			{
				Process(Transition.FadeOutAndIn(StateId.Map));
			}
		}

		/// <summary>
		/// Clears the Controls and Coins tutorials so they play again, disables touch, forces the
		/// Franky bird and the "Tutorial" level, then fades into GameInitialization, which creates
		/// a new GameSession.
		/// </summary>
		public void StartTutorialLevel()
		{
			SingletonManager.TutorialManager.SetTutorialCompletion(TutorialType.Controls, false);
            SingletonManager.TutorialManager.SetTutorialCompletion(TutorialType.Coins, false);
			TouchArea.touchEnabled = false;
			sessionParameters.birdType = BirdType.Franky;
			sessionParameters.levelIdentifier = LevelManager.GetLevelIdentifier("Tutorial");
            Debug.Log(sessionParameters.levelIdentifier);
			Process(Transition.FadeOutAndIn(StateId.GameInitialization));
		}

		/// <summary>
		/// Jumps immediately to StartingUp and replaces the session parameters with a fresh set
		/// aimed at the tutorial level. A hard reset also overwrites and saves default user
		/// settings. Stored progress is reset last.
		/// </summary>
		public void ResetProgress(bool hard, GameProgress newGameProgress)
		{
			Crashlytics.Log("Reset progress");

			Process(Transition.Immediate(StateId.StartingUp));
			sessionParameters = new SessionParameters();
			sessionParameters.levelIdentifier = LevelManager.GetLevelIdentifier("Tutorial");

			if (hard)
			{
				Settings = new Persistence.UserSettings();
				Settings.Save();
			}

			ProgressManager.ResetProgress(newGameProgress);
		}

		private void Awake()
		{
			// Set first, so StateId and the state queries built on it work before the transition
			// helper exists.
			currentState = CreateState(StateId.StartingUp);

			ConfigurationManager.Load(this);

			Messenger.languageChanged += OnLanguageChanged;

			Settings = new Persistence.UserSettings();
			Settings.Load();

			RegisterLogCallbacks();

			bootstrap = FindObjectOfType<Bootstrap>();

			LazyImage.Initialize();
		}

		private void OnLanguageChanged()
		{
			pushNotificationHelper.Refresh();
		}

		public void RegisterLogCallbacks()
		{
			Application.RegisterLogCallback(HandleLog);
		}

		public void PauseIfInGame()
		{
			// Sends Pause only while a run is active or about to start and the game is not already
			// paused.
			if (InActiveGame && StateId != StateId.Paused)
				TriggerEvent(GameEventType.Pause);
		}

		public bool PlayerNeedsToBeWarnedAboutSwiping
		{
			get
			{
				// True once the touch area has counted more than 3 swipes, i.e. 4 or more.
				return touchArea.SwipeCount > ExperienceLevelToDisableSwipeWarnings;
			}
		}

		private Bootstrap bootstrap;

		public bool ChallengeLevel
		{
			get
			{
				return sessionParameters.levelIdentifier.IsChallengeLevel;
			}
		}

		private int swipeWarningXPLimit;

		private TouchArea touchArea;

		public void FixedUpdate()
		{
			if (transitionHelper == null)
				return;

			if (!transitionHelper.TransitionInProgress)
				currentState.FixedUpdate();
		}

		[UsedImplicitly]
		private void Start()
		{
			StartCoroutine(DelayedStart());

			// Experience needed for level 3; Update disables swipe detection once the player's
			// experience reaches it.
			swipeWarningXPLimit = ConfigurationManager.ProgressionParameters.LevelToMinimumExperience(ExperienceLevelToDisableSwipeWarnings);
		}

		/// <summary>
		/// Filled through AddStartupTask and run by DelayedStart, then set to null; AddStartupTask
		/// uses that null to detect a late call and runs the task at once.
		/// </summary>
		private List<IEnumerator> startupTasks = new List<IEnumerator>();

		public void AddStartupTask(IEnumerator task)
		{
			if (startupTasks == null)
			{
				Debug.LogError("AddStartupTask called after startup executed");
				MiscUtils.ExecuteCoroutine(task);
			}
			else
			{
				startupTasks.Add(task);
			}
		}

		private void OnDestroy() 
		{
			SingletonManager.InAppPurchasesManager.Clear();
		}

		private ICancellable fadeInMusic;

		/// <summary>
		/// Errors, asserts and exceptions go into both the 3-entry error list and the 100-entry log
		/// list and on to CrashHelper. Only exceptions count as fatal, and not while quitting.
		/// Warnings are also logged to Crashlytics, and anything else just goes to the log list.
		/// </summary>
		private void HandleLog(string message, string stacktrace, LogType type)
		{
			bool isFatalError = type == LogType.Exception;
			if (type == LogType.Error || type == LogType.Assert || isFatalError)
			{
				string entry = message + "\n" + stacktrace;

				errors.AddLast(entry);
				logMessages.AddLast(entry);

				if (quitting)
					isFatalError = false;

				CrashHelper.Handle(message, stacktrace, isFatalError);
			}
			else if (type == LogType.Warning)
			{
				if (stacktrace == null)
					Crashlytics.Log("Warning: " + message);
				else
					Crashlytics.Log("Warning: " + message + "\n" + stacktrace);

				logMessages.AddLast(message);
			}
			else
			{
				logMessages.AddLast(message);
			}
		}

		public void Update()
		{
			if (transitionHelper == null)
				return;

			if (updateRequired)
				MenuManager.updateDialogPanel.SetActive(true);

			pushNotificationHelper.UpdateAsNeeded();

			// Swipe detection runs only while fewer than 2 swipe warnings were shown this session,
			// experience is below the level-3 threshold, a player and a session exist, the session
			// has energy and the level is not the named braking tutorial.
			TouchArea.swipeDetectionEnabled =
				SessionParameters.swipeWarningsCount < 2 &&
				SingletonManager.Progress.Experience < swipeWarningXPLimit &&
			    SingletonManager.Player != null &&
			
			    gameSession != null &&
			
			    !gameSession.OutOfEnergy &&
			    CurrentLevel.levelName != "Tropic_BrakingTutorial2";

			// The tutorial finish flag survives only while in Gameplay.
			if (StateId != StateId.Gameplay && TutorialFinishSequence)
				TutorialFinishSequence = false;

			switch (StateId)
			{
				case StateId.Gameplay:
					TimeSpentInGameSession += Time.deltaTime;
					break;

				case StateId.GameInitialization:
					TimeSpentInGameSession = 0;
					break;
			}

			// While a fade runs and the state does not inhibit it, only the helper advances, in
			// unscaled real time. In every other frame, including an inhibited fade, the state's
			// Update runs and any Transition it returns is processed.
			if (transitionHelper.TransitionInProgress && !currentState.InhibitingTransition)
				transitionHelper.Update(RealTime.deltaTime);
			else
				Process(currentState.Update());

			// Escape, which Unity also reports for the Android back key, goes to the handler on
			// the panel with the greatest depth; with no handler, a GoBack event goes to the
			// current state.
			if (Input.GetKeyUp(KeyCode.Escape) && !transitionHelper.TransitionInProgress)
			{
				BackButtonHandler[] backButtonHandlers = FindObjectsOfType<BackButtonHandler>();
				BackButtonHandler backwardMost = null;
				int currentDepth = 0;
				foreach (var backButtonHandler in backButtonHandlers)
				{
					UIWidget widget = backButtonHandler.GetComponent<UIWidget>();
					// Handlers with equal depth keep the first one found, because the comparison
					// is strict.
					if (backwardMost == null || currentDepth < widget.panel.depth)
					{
						backwardMost = backButtonHandler;
						currentDepth = widget.panel.depth;
					}
				}
				
				if (backwardMost != null)
					backwardMost.OnBackButtonPressed();
				else
					TriggerEvent(GameEventType.GoBack);
			}
		}

		/// <summary>
		/// A null transition means stay. The next state object is built right away, before any
		/// fade, and the menu fades out for every transition type except FadeIn.
		/// </summary>
		private void Process(Transition transition)
		{
			if (transition == null)
				return;

			nextState = CreateState(transition.stateId);

			if (transition.type != Transition.Type.FadeIn)
				referenceHelper.menuManager.FadeOut();

			transitionHelper.Start(transition, currentState, nextState);
		}

		public void TriggerEvent(GameEventType eventType)
		{
			TriggerEvent(new SimpleEvent(eventType));
		}

		public void TriggerEvent(IGameEvent gameEvent)
		{
			// Events are delivered when no transition runs or once the helper reports the new
			// state; otherwise they are dropped.
			if (!transitionHelper.TransitionInProgress || transitionHelper.onNewState)
			{
                if (StateId != StateId.Gameplay && gameEvent.type != GameEventType.Collision)
				    Crashlytics.Log("Event: " + currentState.id + "." + gameEvent.type);

				Process(currentState.OnEvent(gameEvent));
			}
			else
			{
				if (SingletonManager.debug && SingletonManager.debug)
					Debug.Log("StateManager: Event \"" + gameEvent.type + "\" omitted due to transition");
			}

		}

		/// <summary>
		/// Each call builds a new state object. GameInitialization also creates and stores a new
		/// GameSession, which Gameplay, Paused, Collided, GameOver and Finished then share until
		/// the next GameInitialization. An unlisted id throws.
		/// </summary>
		private IState CreateState(StateId stateId)
		{
			switch (stateId) {
				case StateId.StartingUp:            return new StartingUpState(referenceHelper);
				case StateId.Story:                 return new StoryState(referenceHelper);
				case StateId.BirdSelection:         return new BirdSelectionState(referenceHelper, sessionParameters);
				case StateId.Map:                   return new MapState(referenceHelper, sessionParameters);
				case StateId.GameInitialization:{ 	var state = new GameSession(referenceHelper.messenger);
													gameSession = state;
													return new GameInitializationState(referenceHelper, sessionParameters, state); }
				case StateId.Gameplay:              return new GameplayState(referenceHelper, sessionParameters, gameSession);
				case StateId.Paused:				return new PausedState(referenceHelper, gameSession);
				case StateId.Collided:              return new CollidedState(referenceHelper, sessionParameters, gameSession);
				case StateId.GameOver:              return new GameOverState(referenceHelper, sessionParameters, gameSession);
				case StateId.Upgrade:				return new UpgradeState(referenceHelper, sessionParameters);
				case StateId.Finished:				return new FinishedState(referenceHelper, gameSession);
				default: throw new Exception("State " + stateId + " not defined");
			}
		}

		public int timesUpgradePanelOpenedSinceLastUpgrade;

		public bool StuntFinishSequence
		{
			get
			{
				return (StateId == StateId.Finished || StateId == StateId.GameOver) && ChallengeLevel;
			}
		}

		public bool TutorialFinishSequence
		{
			get;
			set;
		}

		private bool quitting;

		public void OnApplicationQuit()
		{
			Crashlytics.Log("OnApplicationQuit");
			// Makes HandleLog report exceptions as non-fatal; ApplicationPaused clears it again on
			// resume.
			quitting = true;
		}

		public bool HasTriedAuthenticationAfterStartup { get; set; }

		public bool SyncAllowed
		{
			get
			{
				// Sync is blocked during startup or the story, and while a run is active once the
				// Energy tutorial is complete.
				return !IsStartingUp && !(TutorialLevelCompleted && InActiveGame);
			}
		}

		public bool IsStartingUp
		{
			get
			{
				return StateId == StateId.StartingUp || StateId == StateId.Story;
			}
		}

		public bool TutorialLevelCompleted
		{
			get
			{
				return SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.Energy);
			}
		}

		public bool InActiveGame
		{
			get
			{
				// Also counts as in game while a transition toward GameInitialization is pending,
				// not only once that state is current.
				return (nextState != null && nextState.id == StateId.GameInitialization) ||
					StateId == StateId.GameInitialization ||
					StateId == StateId.Gameplay ||
					StateId == StateId.Paused ||
					StateId == StateId.Collided;
			}
		}

		public void ApplicationPaused(bool pause)
		{
			SingletonManager.TimeManager.InvalidateServerTimestamp();

			// On pause, a pending music fade-in is cancelled, playlists are silenced at once and
			// the system uptime is recorded; on resume, music fades back in after 1.5 s.
			if (pause)
			{
				if (fadeInMusic != null)
					fadeInMusic.Cancel();

				MasterAudio.FadeAllPlaylistsToVolume(0, 0);

				lastPauseTime = RealTimeQuery.SystemUptimeInSeconds;
				
				LazyImage.ApplicationPaused();
			}
			else
			{
				fadeInMusic = 
					SingletonManager.TimeManager.NotifyAfter
					(1.5f, delegate
				    {
						MasterAudio.FadeAllPlaylistsToVolume(1, 2);
						return;
					});

				quitting = false;
			}

			currentState.OnApplicationPause(pause);

			if (!pause)
			{
				// Example: a 20-minute pause (1200 s) passes the 900 s and 60 s thresholds, so it
				// tracks a new session and restarts authentication, but stays below the 7200 s
				// needed to force the map.
				int pauseDuration = RealTimeQuery.SystemUptimeInSeconds - lastPauseTime;
				if (pauseDuration > MinimumPauseToTrackNewSession)
					TrackSessionStartEvent();

				if (!SingletonManager.AccountManager.IsAuthenticated || pauseDuration > MinimumPauseToReauthenticate)
					if (!IsStartingUp)
					{
						SingletonManager.AccountManager.MarkNewSession();
						SingletonManager.AccountManager.RestartAuthentication(false);
					}

				SingletonManager.StateManager.MenuManager.map3D.DestroyCurrentBottles();

				// Sent through TriggerEvent, so it is dropped if a transition is in progress.
				if (pauseDuration > MinimumPauseToForcePlayerToMap)
					TriggerEvent(GameEventType.ForcePlayerToMap);

				ConfigurationManager.Refresh(false);
				SingletonManager.TimeManager.RefreshServerTime(false);
			}
		}

		public bool paused
		{
			get
			{
				return StateId == StateId.Paused;
			}
		}

		private void InitializeTransitionHelper(GameObject fadePlane)
		{
			transitionHelper = new TransitionHelper(fadePlane);
			// The single place where states swap: nextState becomes current and is cleared, then
			// the old state gets Exit before the new one gets Enter, so teardown such as level
			// unloading finishes before the next state starts.
			transitionHelper.actualStateChange += () =>
			{
				IState previousState = currentState;
				currentState = nextState;

			    if (Menus)
                    GA.SettingsGA.SetCustomArea(GameAnalyticsMenuAreaName);

                nextState = null;

				Crashlytics.SetContext("CurrentState", currentState.id.ToString());
				Crashlytics.Log("StateChange: " + previousState.id + " -> " + currentState.id);

				if (previousState != null)
					previousState.Exit();

				if (currentState.id != StateId.Gameplay && currentState.id != StateId.Paused)
					GoogleAnalyticsHelper.LogScreen(currentState.id.ToString());
				
				// Dialogs are reset on entering any state other than Gameplay or Paused, but only
				// after startup has finished.
				if (currentState.id != StateId.Paused && currentState.id != StateId.Gameplay && UpAndRunning)
					MenuManager.dialogs.InstantReset();
				
				currentState.Enter();
			};
		}

		public void ForceBird(BirdType birdType)
		{
			sessionParameters.birdType = birdType;
		}

		#region analytics

		private void TrackSessionStartEvent()
		{
			GA.API.Design.NewEvent("Application:Session:Start");

			GoogleAnalyticsHelper.LogStartSession();
		}

		public void TrackOutOfWingsEvent()
		{
			// Reported only while playtimeSinceFullWings is positive; afterwards it is set to -1,
			// which stops AccumulatePlaytimeForTracking until ClearTrackedPlaytime sets it back to
			// 0.
			if (playtimeSinceFullWings > 0)
			{
				ProgressManager.CurrentProgress.TrackOutOfWingsEvent();
				ProgressManager.SaveProgressState(false);

				int currentLevel = SingletonManager.Progress.GetCurrentLevel();

				TrackOutOfWingsEvent(string.Empty);
				TrackOutOfWingsEvent("Level:" + currentLevel);

				playtimeSinceFullWings = -1f;
			}
		}

		private void TrackOutOfWingsEvent(string category)
		{
			// Example: 150 s of tracked playtime logs a timing of 150000 ms and a progress value
			// of "2.5" minutes.
			GoogleAnalyticsHelper.LogTiming(
				GoogleAnalyticsCategory.Progress, 
				(long)(playtimeSinceFullWings * 1000),
				"OutOfWings");

			SingletonManager.Progress.LogProgress("out_of_wings", (playtimeSinceFullWings / 60).ToString("0.0"), string.Empty);
		}

		public void AccumulatePlaytimeForTracking()
		{
			if (playtimeSinceFullWings >= 0)
				playtimeSinceFullWings += TimeSpentInGameSession;
		}

		public void ClearTrackedPlaytime()
		{
			playtimeSinceFullWings = 0;
		}

		#endregion
		
		public void ShowUpdateRequiredMessageWhenPossible()
		{
			updateRequired = true;
		}

		private const string GameAnalyticsMenuAreaName = "Menu";
		
		#region business

		public void ShowDailyRewardIfNeeded()
		{
			var dailyRewardManager = SingletonManager.Progress.DailyRewardManager;
			if (dailyRewardManager.ShouldShowDailyReward())
				TriggerEvent(GameEventType.ShowDailyReward);
		}

		public void InvokeFoo()
		{
			// Unity's Invoke finds Bar by its string name after 3 seconds, so renaming Bar breaks
			// this call.
			Invoke("Bar", 3);
		}

		public void Bar()
		{
			SingletonManager.StateManager.messenger.ConfigurationUpdated();
		}

		#endregion

		#region time sensitive reminder

		/// <summary>
		/// Pause thresholds in seconds, compared with the uptime difference in ApplicationPaused; 2
		/// * 3600 = 7200 s is two hours.
		/// </summary>
		private const int MinimumPauseToForcePlayerToMap = 2 * 3600;
		private const int MinimumPauseToTrackNewSession = 900;
		private const int MinimumPauseToReauthenticate = 60;
		private int lastPauseTime = -1;

		#endregion

		private readonly CyclicList<string> errors = new CyclicList<string>(3);
		public readonly CyclicList<string> logMessages = new CyclicList<string>(100);

		private readonly PushNotificationHelper pushNotificationHelper = new PushNotificationHelper();

		internal readonly Messenger messenger = new Messenger();

		/// <summary>
		/// A value of -1 means not tracking, and tracking stays off until ClearTrackedPlaytime sets
		/// it to 0.
		/// </summary>
		private float playtimeSinceFullWings = -1;

		/// <summary>
		/// Coroutine that drives startup and the loading bar. It loads the UI scene additively only
		/// when no object tagged MenuManager exists, and wires references after that. Only then is
		/// the transition helper created, which lets Update and FixedUpdate start working.
		/// </summary>
		IEnumerator DelayedStart()
		{
			ConfigurationManager.MapData.Initialize();

			ProgressManager = gameObject.AddComponent<ProgressManager>();
			ProgressManager.CurrentProgress.LogProgress("started_game", "1.5.1", "722");

		    GoalManager = new GoalManager();

			LoadingIndicator.ResetScale();
			LoadingIndicator.SetProgress(0);
			FontSubstitutionSettings.Init();

            if (GameObject.FindWithTag("MenuManager") == null)
			{
				Debug.Log("Loading UI Scene");
				float timeProgress = 0f;
				AsyncOperation op = Application.LoadLevelAdditiveAsync("_UI");

				while (!op.isDone)
				{
					// The bar moves from 0.3 toward 0.7 as 0.2 times load progress plus elapsed
					// seconds capped at 1; e.g. progress 0.5 after 0.4 s gives 0.3 + 0.9 * 0.2 =
					// 0.48.
					LoadingIndicator.SetProgress(0.3f + (op.progress + Mathf.Clamp01(timeProgress)) * 0.2f);
					yield return null;
				    timeProgress += RealTime.deltaTime;
				}
			}

		    pushNotificationHelper.RequestNotificationPermission();

            referenceHelper.Initialize(messenger);

			ConfigurationManager.MapData.FixLevelRevealStates();

			touchArea = MenuManager.GetComponent<TouchArea>();

			LoadingIndicator.SetProgress(0.7f);
			yield return null;

			MasterAudio.MixerMuted = !SingletonManager.Settings.SoundsEnabled;

			if (SingletonManager.Settings.MusicEnabled)
				MasterAudio.UnmuteAllPlaylists();
			else
				MasterAudio.MuteAllPlaylists();

			Language.Load(Settings.CurrentLanguage);
			Messenger.inAppProductsReceived += MenuManager.shopPanel.InAppProductsReceived;

			LoadingIndicator.SetProgress(0.75f);
			yield return null;

			GameObject fadePlane = GameObject.FindWithTag("FadePlane");

			InitializeTransitionHelper(fadePlane);
			UpAndRunning = true;

			SingletonManager.InAppPurchasesManager.PerformPendingValidation();
			EveryplayWrapper.Initialize();

			MenuManager.achievementsPanel.InitializeAchievements();

			// Startup tasks share the last quarter of the bar: with 5 tasks each gets 0.05, so the
			// task at index 2 spans 0.85 to 0.9.
			float progressPerTask = 0.25f / startupTasks.Count;
			for (int i = 0; i < startupTasks.Count; ++i)
			{
				var task = startupTasks[i];

				LoadingIndicator.SetScale(0.75f + (i + 0) * progressPerTask, 0.75f + (i + 1) * progressPerTask);
				LoadingIndicator.SetProgress(0);

				yield return StartCoroutine(task);
			}
			// From here on, AddStartupTask runs late tasks directly.
			startupTasks = null;

			LoadingIndicator.ResetScale();
			LoadingIndicator.SetProgress(1);
			yield return null;

			TimeSpentInGameSession = 0;

			TrackSessionStartEvent();

			SingletonManager.ProgressManager.TrackKnownFriendCount();

			// Apply bootstrap settings
			if (bootstrap != null && !string.IsNullOrEmpty(bootstrap.defaultLevel))
			{
				// A bootstrap default level skips the menus by setting the level and optional bird
				// and starting GameInitialization immediately; otherwise the menu playlist starts
				// and TransitionToMap picks the story, the tutorial or the map.
				sessionParameters.levelIdentifier = LevelManager.GetLevelIdentifier(bootstrap.defaultLevel);
				sessionParameters.ResetStuntRestartsCount();

				if (bootstrap.defaultBird != BirdType.Undefined)
					sessionParameters.birdType = bootstrap.defaultBird;

				Process(Transition.Immediate(StateId.GameInitialization));
			}
			else
			{
                MasterAudio.StartPlaylist(GameAnalyticsMenuAreaName);

				TransitionToMap();
			}

			SingletonManager.TimeManager.RefreshServerTime(true);

			ConfigurationManager.Init();
		}

		internal GoalManager GoalManager { get; private set; }
	}
}
