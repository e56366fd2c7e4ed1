/*
 * Holds one shared GameLogic object whose managers are reached through static properties that read
 * from a single instance. During play, the first read of Instance builds GameLogic from the
 * resources folder: every loaded child is instantiated, then the SingletonManager one. After that,
 * FindReferences looks up each manager by tag or type, and shader startup tasks are queued on the
 * state manager. Awake keeps the first instance and destroys later copies. Pause, resume and quit
 * events save progress, settings and server state and log progress events, but pause and resume
 * only do so once the state manager reports it is running.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

#endregion

public class SingletonManager : MonoBehaviour
{
    /// <summary>
    /// Set from Debug.isDebugBuild in Awake and false before that; it only gates log messages.
    /// </summary>
    public static bool debug;

    /// <summary>
    /// Null until the first DataPath read, then reused for every later read.
    /// </summary>
    private static string dataPath;

    /// <summary>
    /// Created with the component itself, so unlike the other managers it does not wait for
    /// FindReferences.
    /// </summary>
    private readonly DistanceTracker distanceTracker = new DistanceTracker();
    private Connection.AccountManager accountManager;
    private BirdManager birdManager;
    /// <summary>
    /// Assigned by Awake and again by SpawnInstance; the static properties below read through it.
    /// </summary>
    private static SingletonManager instance;

    private LevelManager levelManager;
    private Camera mainCamera;
    private ParallaxManager2 parallaxManager;
    private Bird player;
    private Performance.PerformanceManager performance;
    /// <summary>
    /// Static, so the loaded assets stay referenced for the whole session and are shared by any
    /// instance.
    /// </summary>
    private static readonly List<Object> PreloadedShaders = new List<Object>();
    private PoolManager poolManager;
    private ReplayManager replayManager;
    /// <summary>
    /// True only while SpawnInstance runs; an Instance read in that window aborts instead of
    /// starting a second spawn.
    /// </summary>
    private static bool spawningInstance;
    private Connection.ServerConnector serverConnector;
    private State.StateManager stateManager;
    private TimeManager timeManager;
    private TutorialManager tutorialManager;

    public static string DataPath
    {
        get
        {
            // On first use it asks the current Android activity for its files directory through
            // the Java bridge, so this works only on an Android player.
            if (dataPath == null)
            {
                var androidJavaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                var androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>("currentActivity");

                var filesDirObject = androidJavaObject.Call<AndroidJavaObject>("getFilesDir");
                dataPath = filesDirObject.Call<string>("getPath");
            }
            return dataPath;
        }
    }

    /// <summary>
    /// Null until UpdatePlayerReference is called, and again after ClearPlayerReference.
    /// </summary>
    public static Bird Player
    {
        get { return Instance.player; }
    }

    public static LevelManager LevelManager
    {
        get { return Instance.levelManager; }
    }

    public static Camera MainCamera
    {
        get { return Instance.mainCamera; }
    }

    public static PoolManager PoolManager
    {
        get { return Instance.poolManager; }
    }

    public static Connection.ServerConnector ServerConnector
    {
        get { return Instance.serverConnector; }
    }

    public static Connection.AccountManager AccountManager
    {
        get { return Instance.accountManager; }
    }

    public static State.StateManager StateManager
    {
        get { return Instance.stateManager; }
    }

    public static DistanceTracker DistanceTracker
    {
        get { return Instance.distanceTracker; }
    }

	public static Performance.PerformanceManager Performance {
		get { return Instance.performance; }
	}

    public static BirdManager BirdManager
    {
        get { return Instance.birdManager; }
    }

    public static ParallaxManager2 ParallaxManager
    {
        get { return Instance.parallaxManager; }
    }

    public static TimeManager TimeManager
    {
        get { return Instance.timeManager; }
    }

    /// <summary>
    /// Plain static state rather than a field of the instance; it is null until
    /// InitInAppPurchasesManager runs.
    /// </summary>
    public static InAppPurchasesManager InAppPurchasesManager { get; private set; }

    public static TutorialManager TutorialManager
    {
        get { return Instance.tutorialManager; }
    }

    /// <summary>
    /// Reaches through the state manager, so it needs FindReferences to have filled that field.
    /// </summary>
    public static ProgressManager ProgressManager
    {
        get { return Instance.stateManager.ProgressManager; }
    }

    public static GameProgress Progress
    {
        get
        {
            return ProgressManager.CurrentProgress;
        }
    }

    /// <summary>
    /// Reads the field directly instead of Instance, so it never triggers a spawn and needs an
    /// existing instance.
    /// </summary>
    public static Persistence.UserSettings Settings
    {
        get { return instance.stateManager.Settings; }
    }

    public static ReplayManager ReplayManager
    {
        get { return instance.replayManager; }
    }

    /// <summary>
    /// Uses Unity's overloaded comparison without spawning, so a destroyed manager also reads as
    /// not initialized.
    /// </summary>
    public static bool Initialized
    {
        get { return instance != null; }
    }

    /// <summary>
    /// The SingletonManager instance. Either found from the scene or
    /// instantiated from a prefab.
    /// Asserts that the single instance is found.
    /// </summary>
    /// <value>The instance.</value>
    public static SingletonManager Instance
    {
        get
        {
            if (spawningInstance)
            {
                DebugUtils.AbortExecution("StackOverflow detected in SingletonManager instance creation. Stopping.");
                return null;
            }

            // ReferenceEquals bypasses Unity's overloaded null check, so a destroyed but still
            // referenced instance is returned as is rather than respawned.
            if (ReferenceEquals(instance, null))
            {
                // Outside play mode nothing is spawned, and the check below then aborts.
                if (Application.isPlaying)
                {
                    SpawnInstance();
                }
                else
                {
                    if (debug)
                        UnityEngine.Debug.LogError("Tried to spawn SingletonManager in editor! Check your scripts!");
                }
            }

            if (ReferenceEquals(instance, null))
            {
                DebugUtils.AbortExecution("SingletonManager was not found. Have you added the GameLogic prefab to the scene?");
            }

            return instance;
        }
    }

    // Gets all the GameLogic children and instantiates them.
    // The SingletonManager is not parented to the GameLogic since the bootstrap process
    // has to be started from SingletonManager.Awake, which isn't called if the manager is
    // added as a child to the existing GameObject.
    private static void SpawnInstance()
    {
        // Set before any prefab is instantiated so that reentrant Instance reads during
        // instantiation abort.
        spawningInstance = true;
        TimeManager.TimeScale = Time.timeScale;

        //Delete System.Documents folder created by PlatformID
        try
        {
            // Any failure, including a missing folder, is swallowed and startup continues.
            Directory.Delete(Path.Combine(Application.persistentDataPath, "Documents"), recursive: true);
        }
        catch (Exception)
        {
            // ignored
        }

        if (debug)
            UnityEngine.Debug.Log("[" + UnityEngine.Time.frameCount + "] Spawning SingletonManager");

        Application.backgroundLoadingPriority = ThreadPriority.Normal;
		if (PlatformInfo.IsSlowCPU)
		{
            Application.targetFrameRate = 30;
		    QualitySettings.vSyncCount = 0;
		    Physics.solverIterationCount = 6;
		    MeshHelpers.enableSurfaceFog = false;
		}
		else
		    Application.targetFrameRate = 60;

        if (PlatformInfo.UseHalfSizeAssets)
        {
            // A texture limit of 1 skips the top mipmap level, so textures are used at half
            // resolution.
            QualitySettings.masterTextureLimit = 1;
        }
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        QualitySettings.SetQualityLevel(0);

        var gameLogic = new GameObject("GameLogic");

        // DontDestroyOnLoad is used to force the box collider cleanup
        // to kill itself immediately despite bogus warnings.
        DontDestroyOnLoad(gameLogic);

        // The SingletonManager prefab is held back so it is instantiated after all other children
        // exist, which lets its Awake and FindReferences find them by tag.
        Object spawner = null;

        // Resource folder has absolute references pointing to GameLogic.prefab file.
        Object[] children = Resources.LoadAll("GameLogic");

        foreach (Object child in children)
        {
            if (child.name == "SingletonManager")
            {
                spawner = child;
            }
            else
            {
                InstantiateChild(child, gameLogic);
            }
        }

        // Setting the field here as well as in Awake guarantees it holds the spawned component
        // once spawning ends.
        instance = InstantiateChild(spawner, gameLogic).GetComponent<SingletonManager>();
        spawningInstance = false;

        // Must follow the assignment above; AccountManager and StateManager on the next lines read
        // fields that FindReferences fills.
        instance.FindReferences();

        AccountManager.Initialize();

        // Both coroutines are handed to the state manager as startup tasks instead of being run
        // here.
        StateManager.AddStartupTask(instance.InitializeShaders());
        StateManager.AddStartupTask(instance.WarmupShaders());
        LoadingIndicator.SetProgress(0.2f);

        TrackNotifications();
    }

    private IEnumerator InitializeShaders()
    {
        // Loads the two folders in separate frames, yielding once between them, and reports
        // loading progress of 0.5 and then 1.
        PreloadedShaders.AddRange(Resources.LoadAll(@"Assets\NGUI\Resources\DynamicFont"));
        LoadingIndicator.SetProgress(0.5f);
        yield return null;
        PreloadedShaders.AddRange(Resources.LoadAll(@"Assets\Resources\Custom NGUI Shaders"));
        LoadingIndicator.SetProgress(1);
    }

    private IEnumerator WarmupShaders()
    {
        // The warm-up runs synchronously on the first step; yield break only makes the method fit
        // the startup task list.
        Shader.WarmupAllShaders();
        LoadingIndicator.SetProgress(1);
        yield break;
    }

    private static GameObject InstantiateChild(Object child, GameObject gameLogic)
    {
        // Unity appends "(Clone)" to the name, so the loaded name is copied back; the cast throws
        // if the asset is not a GameObject.
        var instance = (GameObject)Instantiate(child);
        instance.name = child.name;
        instance.transform.parent = gameLogic.transform;
        return instance;
    }

    [UsedImplicitly]
    private void Awake()
    {
        debug = UnityEngine.Debug.isDebugBuild;
        Crashlytics.SetContext("DebugMode", debug);
        // Produces the crash context "Stage=false, DevTools=false".
        string buildType = "Stage=";
        buildType += "false";
        buildType += ", DevTools=";
        buildType += "false";
        Crashlytics.SetContext("BuildType", buildType);
        // Keeps whichever manager registered first; a later copy destroys its whole GameObject and
        // returns before touching instance.
        if (instance != null && instance != this)
        {
            if (debug)
                UnityEngine.Debug.LogError("Previous instance of SingletonManager found. Destroying.");
            Destroy(gameObject);
            return;
        }

        instance = this;

		if (PlatformInfo.IsSlowCPU)
		{
			// FindByTag throws unless exactly one MainCamera exists, so on slow CPUs the camera
			// must already be in the scene when this Awake runs.
			FindByTag("MainCamera").camera.useOcclusionCulling = false;
		}
    }

    public void ClearPlayerReference()
    {
        player = null;
    }

    public void UpdatePlayerReference(Bird bird)
    {
        player = bird;
    }

    private void FindReferences()
    {
        // Each tagged lookup throws unless exactly one object carries the tag, while the two
        // FindObjectOfType lookups return null when nothing matches.
        levelManager = FindByTag("LevelManager").GetComponent<LevelManager>();
        mainCamera = FindByTag("MainCamera").camera;
        mainCamera.gameObject.AddComponent<DebugLineDrawer>();
        // The camera survives scene loads along with GameLogic, and it also gets a
        // DebugLineDrawer.
        DontDestroyOnLoad(mainCamera.gameObject);
        poolManager = FindByTag("PoolManager").GetComponent<PoolManager>();
        // The connector, account manager and replay manager are created new rather than found in
        // the scene.
        serverConnector = new Connection.ServerConnector();
        accountManager = new Connection.AccountManager();
        stateManager = FindByTag("StateManager").GetComponent<State.StateManager>();
        performance = FindObjectOfType<Performance.PerformanceManager>();
        // The BirdManager component may sit on a child of the tagged object.
        birdManager = FindByTag("BirdManager").GetComponentInChildren<BirdManager>();
        parallaxManager = FindByTag("ParallaxManager").GetComponent<ParallaxManager2>();
        timeManager = FindByTag("TimeManager").GetComponent<TimeManager>();
        tutorialManager = FindObjectOfType<TutorialManager>();
        replayManager = new ReplayManager();

        // Runs on launch after every field is set; OnApplicationPause calls it again on resume.
        serverConnector.InitAfterPauseOrLaunch();
		if (debug) Debug.Log("Found Performance: " + performance);
    }

    public static GameObject FindByTag(string objectTag)
    {
        // Zero matches and several matches both throw MissingReferenceException; the log saying
        // which case occurred appears only in debug builds.
        GameObject[] objs = GameObject.FindGameObjectsWithTag(objectTag);
        if (objs.Length == 0)
        {
            if (debug)
                UnityEngine.Debug.LogError("Stopping execution. Failed to find object with tag '" + objectTag + "' from the scene.");
            throw new MissingReferenceException();
        }
        if (objs.Length > 1)
        {
            if (debug)
                UnityEngine.Debug.LogError("Stopping execution. Found multiple objects with tag '" + objectTag + "' from the scene.");
            throw new MissingReferenceException();
        }
        return objs[0];
    }

    public static void InitInAppPurchasesManager()
    {
        // Each call replaces any earlier manager and initializes the new one immediately.
        InAppPurchasesManager = new AndroidInAppPurchasesManager();
        InAppPurchasesManager.Initialize();
    }

    public void ResetProgress(bool hardReset, IList<PlatformId> newLogins, GameProgress newGameProgress)
    {
        Debug.LogWarning("Resetting progress in a " + (hardReset ? "hard" : "soft") + " way");

        // A running game session is reset before the state manager swaps in the new progress.
        if (stateManager.StateId == State.StateId.Gameplay)
        {
            stateManager.gameSession.Reset();
        }

        stateManager.ResetProgress(hardReset, newGameProgress);

        replayManager.ClearReplays();

        stateManager.MenuManager.dialogs.InstantReset();

        // A hard reset also resets server progress when authenticated and deletes the progress
        // log; both branches pass the new logins to the account reset.
        if (hardReset)
        {
            // Checked before the account reset that follows, while the old login state is still in
            // place.
            if (accountManager.IsAuthenticated)
            {
                ServerConnector.ResetProgress();
            }
            accountManager.Reset(true, newLogins);

            GameProgress.DeleteLogFile();
        }
        else
        {
            accountManager.Reset(false, newLogins);
        }

        TimeManager.ResetTime();

        // Clean up the bird so the registering
        // of new birds won't break.
        BirdManager.DestroyCurrentlyActiveBird();

        // Ends every reset by sending the player back to the map.
        stateManager.TransitionToMap();
    }

    public void OnApplicationPause(bool paused)
    {
        // Pause and resume events can arrive before startup finishes; until then they are only
        // logged to Crashlytics.
        if (!State.StateManager.UpAndRunning)
        {
            Crashlytics.Log("OnApplicationPause(" + paused + ") ignored. Not initialized yet.");
            if (debug)
                UnityEngine.Debug.Log("Ignoring pause/resume because initialisation hasn't finished yet.");
            return;
        }

        // Going to the background saves progress, server state, notifications and settings and
        // flushes both analytics queues; returning refreshes the friend count and reinitializes
        // the server connection.
        if (paused)
        {
            Crashlytics.Log("Going to Background");
            ProgressManager.SaveBeforePauseOrQuit();
            serverConnector.SaveBeforePauseOrQuit();
            LocalNotificationHelper.UpdateLocalNotifications();
            Settings.Save();
            GA_Queue.ForceSubmit();
            GoogleAnalyticsHelper.ForceSubmit();
        }
        else
        {
            Crashlytics.Log("Returning from Background");
            TrackNotifications();
            FB.ActivateApp();
            ProgressManager.TrackKnownFriendCount();
            serverConnector.InitAfterPauseOrLaunch();
        }

        // On Android the user may press the home button before the match has finished
        // we track this event so that it can be seen in the progress data that the player
        // may be afk / or not
        if (Progress != null)
        {
            Progress.LogProgress(paused ? "left_game" : "entered_game", string.Empty, string.Empty);
        }

        // The state manager is told last, after saving or reconnecting.
        stateManager.ApplicationPaused(paused);
    }

    private static void TrackNotifications()
    {
    }

    public void OnApplicationQuit()
    {
        // Unlike OnApplicationPause, there is no UpAndRunning check here, and the progress log is
        // closed before the saves run.
        if (Progress != null)
        {
            Progress.LogProgress("left_game", string.Empty, string.Empty);
        }
        GameProgress.CloseProgressLog();

        ProgressManager.SaveBeforePauseOrQuit();
        serverConnector.SaveBeforePauseOrQuit();
        LocalNotificationHelper.UpdateLocalNotifications();
        Settings.Save();
    }
}
