/*
 * Loads and unloads gameplay levels and keeps static lookup tables of level identifiers, missions
 * and race configurations. LoadLevel runs a coroutine that tears down the current level, waits for
 * its generator thread, reloads the gameplay scene only when a different level is requested,
 * instantiates the level prefab from Resources and then runs the level's own Load coroutine.
 * Identifiers, missions and endless checkpoint lists are cached the first time a level name is
 * resolved, so world-wide counts only see levels resolved so far. Race configurations arrive as
 * JSON and are updated in place, so their refresh state survives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Generation;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class LevelMissionDefinition
{
    /// <summary>
    /// Shared instance with an empty goal list. It is returned for endless levels and for any level
    /// without a cached mission.
    /// </summary>
    public readonly static LevelMissionDefinition EndlessMode = new LevelMissionDefinition { goals = new GoalDefinition[0] };
    public GoalDefinition[] goals;

    /// <summary>
    /// Builds a mission with a single goal whose seconds field is the given time;
    /// UpdateRaceOpponentsIfNeeded passes the best opponent time here.
    /// </summary>
    public static LevelMissionDefinition RacingMission(float seconds)
    {
        GoalDefinition goalDefinition = new GoalDefinition
        {
            seconds = seconds
        };
        LevelMissionDefinition levelMissionDefinition = new LevelMissionDefinition
        {
            goals = new GoalDefinition[1]
            {
                goalDefinition
            }
        };
        return levelMissionDefinition;
    }
}

public class LevelManager : MonoBehaviour
{
    private const string LevelSceneName = "_Gameplay";
    /// <summary>
    /// Filled only by UpdateLevelInfo. Failed lookups are not stored, so an unknown name is looked
    /// up in Resources again on each request.
    /// </summary>
    private static readonly Dictionary<string, LevelIdentifier> LevelIdMapping = new Dictionary<string, LevelIdentifier>();
    private static readonly Dictionary<string, LevelMissionDefinition> LevelToMission = new Dictionary<string, LevelMissionDefinition>();
    private static readonly Dictionary<string, RacingLevelConfiguration> LevelToRaceConfiguration = new Dictionary<string, RacingLevelConfiguration>();
    /// <summary>
    /// Holds the checkpoint list of each world's endless level, recorded when that level's name is
    /// first resolved.
    /// </summary>
    private static readonly Dictionary<World, List<int>> WorldToCheckpointPositions = new Dictionary<World, List<int>>();
    public static bool IsPlaying { get; private set; }
    public LevelInstance currentLevel { get; private set; }

    public Vector3 initialPosition => currentLevel.InitialPlayerPosition();

    public float initialAngle => currentLevel.levelParameters.playerAngle;

    public bool boostingStart => currentLevel.levelParameters.boostingStart;

    private void Awake()
    {
    }

    /// <summary>
    /// Setting IsPlaying also stops LevelParameters from restamping its version while assets
    /// serialize during play.
    /// </summary>
    public void Start()
    {
        IsPlaying = true;
    }

    void HandleOnPlayModeChanged()
    {
        IsPlaying = Application.isPlaying;
    }

    public void LoadLevel(LevelIdentifier levelIdentifier, LevelInstance.LevelLoadedCallback handler)
    {
        StartCoroutine(LoadLevelFunc(levelIdentifier, handler));
    }

    /// <summary>
    /// The first yield defers all work to the frame after LoadLevel is called.
    /// </summary>
    private IEnumerator LoadLevelFunc(LevelIdentifier levelIdentifier, LevelInstance.LevelLoadedCallback handler)
    {
        yield return null;
        if (currentLevel != null)
        {
            // The thread reference is taken before Unload so the wait below can still poll it
            // after the level is torn down.
            BackgroundThread currentThread = currentLevel.generatorThread;
            currentLevel.Unload();
            currentLevel.gameObject.SetActive(false);
            // A matching identifier keeps currentLevel, so the scene reload below is skipped and
            // the existing instance is loaded again in place. A different identifier clears it to
            // force the full reload.
            if (currentLevel.levelParameters.Identifier != levelIdentifier)
                currentLevel = null;
            if (currentThread != null)
            {
                // Polls once per frame for up to 10 seconds of RealTime for the thread to report
                // Stopped, then continues with a warning even if it is still running.
                float timeout = 0f;
                while (!currentThread.Stopped && timeout < 10f)
                {
                    yield return null;
                    timeout += RealTime.deltaTime;
                    if (SingletonManager.debug)
                        Debug.Log("Waiting for background thread to stop: " + timeout.ToString("0.00"));
                }
                if (timeout >= 10f)
                    Debug.LogWarning("Background thread still running after timeout!");
            }
        }
        if (currentLevel == null)
        {
            SingletonManager.PoolManager.DestroyAllPoolables();
            SingletonManager.ParallaxManager.Stop();
            yield return null;
            GameObject levelInstanceInEditor = null;
            Resources.UnloadUnusedAssets();
            AsyncOperation op = Application.LoadLevelAsync(LevelSceneName);
            float timeProgress = 0f;
            while (!op.isDone)
            {
                timeProgress += RealTime.deltaTime;
                // Scene loading fills 0 to 0.4 of the indicator: elapsed time capped at one
                // second, plus op.progress, times 0.2. For example, after half a second at 30
                // percent the value is (0.5 + 0.3) * 0.2 = 0.16.
                LoadingIndicator.SetProgress((Mathf.Clamp01(timeProgress) + op.progress) * 0.2f);
                yield return null;
            }
            LoadingIndicator.SetProgress(0.5f);
            yield return null;
            GameObject levelObject;
            if (levelInstanceInEditor == null)
            {
                levelObject = Object.Instantiate(Resources.Load<GameObject>("Levels/" + levelIdentifier.levelName), Vector3.zero, Quaternion.identity) as GameObject;
            }
            else
            {
                levelObject = levelInstanceInEditor;
            }
            if (levelObject != null)
            {
                currentLevel = levelObject.GetComponent<LevelInstance>();
                // levelName is not serialized, so it is set here from the identifier.
                currentLevel.levelParameters.levelName = levelIdentifier.levelName;
            }
            else
            {
                Debug.LogError("Unknown level " + levelIdentifier.levelName);
                yield break;
            }
        }
        currentLevel.gameObject.SetActive(true);
        // Prefabs are set up on every load, whether the level was reused or not, and each prefab
        // reference is warmed up in the pool before the level loads.
        currentLevel.InitPrefabs();
        SingletonManager.PoolManager.WarmupPoolables(currentLevel.Prefabs.ToArray());
        LoadingIndicator.SetProgress(0.55f);
        yield return null;
        SingletonManager.DistanceTracker.ResetDistance();
        // Waits for the level's own Load coroutine, which receives the caller's handler, before
        // recording the level name in the crash-reporting context.
        yield return StartCoroutine(currentLevel.Load(handler));
        Crashlytics.SetContext("Level", levelIdentifier.levelName);
    }

    /// <summary>
    /// Unloads the level but keeps currentLevel, so a later LoadLevel with the same identifier can
    /// reuse it.
    /// </summary>
    public void UnloadCurrentLevel()
    {
        if (currentLevel == null)
            return;
        currentLevel.Unload();
        SingletonManager.ParallaxManager.Stop();
        Crashlytics.SetContext("Level", "N/A");
    }

    public float DistanceToGround(Vector3 position, bool includeIslands)
    {
        if (currentLevel == null)
            return 0.0f;
        return currentLevel.DistanceToGround(position, includeIslands);
    }

    public static bool IsLevelUnlocked(LevelIdentifier levelId)
    {
        return SingletonManager.Progress.IsLevelUnlocked(levelId);
    }

    public static bool LevelHasBeenPlayed(LevelIdentifier levelId)
    {
        return SingletonManager.Progress.LevelHasBeenPlayed(levelId);
    }

    public Vector2 GroundPoint(Vector2 position)
    {
        return currentLevel == null ? Vector2.zero : currentLevel.GroundPoint(position);
    }

    /// <summary>
    /// Checks the cache before the empty-name test. Unknown names are resolved by loading the level
    /// resource, which also records the level's mission.
    /// </summary>
    public static LevelIdentifier GetLevelIdentifier(string levelName)
    {
        LevelIdentifier identifier;
        if (LevelIdMapping.TryGetValue(levelName, out identifier))
            return identifier;
        if (levelName == string.Empty)
            return LevelIdentifier.Disabled();
        return UpdateLevelInfo(levelName);
    }

    public static LevelIdentifier GetEndlessLevelIdentifier(World world)
    {
        return ConfigurationManager.MapData.GetEndlessLevelFromWorld(world);
    }

    private static LevelIdentifier UpdateLevelInfo(string levelName)
    {
        LevelInstance levelInstance = LoadLevelResource(levelName);
        if (levelInstance != null)
        {
            LevelIdentifier levelIdentifier = new LevelIdentifier(levelName, levelInstance.levelParameters.version, levelInstance.levelParameters.levelType, levelInstance.levelParameters.world);
            LevelIdMapping[levelName] = levelIdentifier;
            LevelToMission[levelName] = levelInstance.levelParameters.mission;
            if (levelIdentifier.levelType == LevelType.Endless)
            {
                WorldToCheckpointPositions[levelIdentifier.world] = levelInstance.levelParameters.checkpointPositions;
            }
            return levelIdentifier;
        }
        if (SingletonManager.debug)
            Debug.LogWarning("Requested non-existent level id " + levelName);
        return LevelIdentifier.Disabled();
    }

    /// <summary>
    /// Loads the prefab asset without instantiating it. Returns null when no such resource exists.
    /// </summary>
    public static LevelInstance LoadLevelResource(string levelName)
    {
        GameObject levelObject = Resources.Load<GameObject>("Levels/" + levelName);
        return levelObject == null ? null : levelObject.GetComponent<LevelInstance>();
    }

    /// <summary>
    /// Rewrites the stored list in place: every stage from the world's stunt-level count onward
    /// becomes the previous stage plus the world's target increase distance. For example, with 3
    /// stunt levels, positions 100, 200, 300, 400, 500 and an increase of 150, stages 3 and 4
    /// become 450 and 600. Stage 0 is never rewritten. A world with no recorded list logs an error
    /// and gets a new empty list.
    /// </summary>
    public static List<int> CheckpointPositionsInEndlessLevel(World world)
    {
        List<int> checkpointPositions;
        if (!WorldToCheckpointPositions.TryGetValue(world, out checkpointPositions))
        {
            Debug.LogError("Endless level in " + world + " is missing checkpoint positions!");
            return new List<int>();
        }
        EconomyParameters.LevelEconomyParameters economyParams = ConfigurationManager.EconomyParameters.GetWorldEconomyParams(world);
        int distanceIncrease = (int)economyParams.targetIncreaseDistance;
        for (int index = 0; index < checkpointPositions.Count; ++index)
        {
            if (StageAfterLastStunt(index, world) && index > 0)
                checkpointPositions[index] = checkpointPositions[index - 1] + distanceIncrease;
        }
        return checkpointPositions;
    }

    private static bool StageAfterLastStunt(int stage, World world)
    {
        int distanceLevelsInWorld = ConfigurationManager.MapData.StuntLevelsInWorld(world);
        if (stage >= distanceLevelsInWorld)
            return true;
        return false;
    }

    /// <summary>
    /// Only counts stunt levels whose names have already been resolved through GetLevelIdentifier.
    /// </summary>
    public int StarsAchievedInWorld(World currentWorld)
    {
        int stars = 0;
        foreach (LevelIdentifier levelIdentifier in LevelIdMapping.Values)
        {
            if (levelIdentifier.world == currentWorld && levelIdentifier.levelType == LevelType.Stunt)
                stars += SingletonManager.Progress.StarsAchievedInLevel(levelIdentifier);
        }
        return stars;
    }

    /// <summary>
    /// A stunt level counts as completed only with exactly 3 stars.
    /// </summary>
    public int GetStuntLevelsCompleted()
    {
        int completed = 0;
        foreach (LevelIdentifier levelIdentifier in LevelIdMapping.Values)
        {
            if (levelIdentifier.levelType == LevelType.Stunt && SingletonManager.Progress.StarsAchievedInLevel(levelIdentifier) == 3)
                ++completed;
        }
        return completed;
    }

    /// <summary>
    /// Also returns true for a world with no resolved levels, since only cached identifiers are
    /// checked.
    /// </summary>
    public bool AllChallengesUnlockedInWorld(World world)
    {
        foreach (LevelIdentifier levelIdentifier in LevelIdMapping.Values)
        {
            if (levelIdentifier.world == world && !IsLevelUnlocked(levelIdentifier))
                return false;
        }
        return true;
    }

    public static LevelMissionDefinition GetActiveLevelMission(LevelIdentifier levelIdentifier)
    {
        if (levelIdentifier.levelType == LevelType.Endless)
        {
            return LevelMissionDefinition.EndlessMode;
        }

        LevelMissionDefinition mission;
        if (LevelToMission.TryGetValue(levelIdentifier.levelName, out mission))
        {
            return mission;
        }

        return LevelMissionDefinition.EndlessMode;
    }

    /// <summary>
    /// Each entry needs a level name and a trophies list. Entries whose resolved identifier has an
    /// empty level name are skipped. An existing configuration is updated in place so its refresh
    /// state is kept; otherwise the new one is stored.
    /// </summary>
    public static void UpdateConfiguration(JSONObject jsonObject)
    {
        if (jsonObject.list != null)
        {
            foreach (JSONObject item in jsonObject.list)
            {
                LevelIdentifier levelIdentifier = GetLevelIdentifier(item.GetField("level").str);
                if (!(levelIdentifier.levelName == string.Empty))
                {
                    RacingLevelConfiguration racingLevelConfiguration = new RacingLevelConfiguration(levelIdentifier, item.GetField("trophies"));
                    RacingLevelConfiguration raceConfiguration = GetRaceConfiguration(levelIdentifier);
                    if (raceConfiguration == null)
                    {
                        LevelToRaceConfiguration[levelIdentifier.levelName] = racingLevelConfiguration;
                    }
                    else
                    {
                        raceConfiguration.UpdateConfiguration(racingLevelConfiguration);
                    }
                }
            }
            // Runs only when the list exists, while the map icons are refreshed either way.
            SingletonManager.Settings.UpdatePreviousMaxTrophies(LevelToRaceConfiguration);
        }
        ConfigurationManager.MapData.UpdateMapRaceIcons();
    }

    public static RacingLevelConfiguration GetRaceConfiguration(LevelIdentifier levelIdentifier)
    {
        RacingLevelConfiguration conf;
        if (LevelToRaceConfiguration.TryGetValue(levelIdentifier.levelName, out conf))
        {
            return conf;
        }
        return null;
    }

    /// <summary>
    /// Falls back to the count stored in settings when no configuration has arrived yet.
    /// </summary>
    public static int GetMaxTrophies(LevelIdentifier raceLevel)
    {
        RacingLevelConfiguration conf;
        if (LevelToRaceConfiguration.TryGetValue(raceLevel.levelName, out conf))
        {
            return conf.MaxTrophies;
        }
        return SingletonManager.Settings.GetPreviousMaxTrophies(raceLevel.levelName);
    }

    public static int GetAllTrophiesAchieved()
    {
        int trophies = 0;
        foreach (RacingLevelConfiguration conf in LevelToRaceConfiguration.Values)
        {
            trophies += SingletonManager.Progress.TrophiesAchievedInLevel(conf.identifier);
        }
        return trophies;
    }

    public static void UpdateRaceOpponentsIfNeeded(RacingLevelConfiguration raceConfiguration)
    {
        if (raceConfiguration == null)
        {
            return;
        }
        // On success, the level's mission is replaced by a racing mission timed to the best
        // opponent, which GetActiveLevelMission then returns.
        raceConfiguration.UpdateOpponentsIfNeeded(delegate
        {
            LevelToMission[raceConfiguration.identifier.levelName] = LevelMissionDefinition.RacingMission(SingletonManager.ProgressManager.GetBestOpponentRaceTime(raceConfiguration.identifier));
        });
    }

    public static void MarkRaceOpponentsAsNotUpdated(LevelIdentifier levelIdentifier)
    {
        RacingLevelConfiguration raceConfiguration = LevelManager.GetRaceConfiguration(levelIdentifier);
        if (raceConfiguration == null)
        {
            return;
        }
        raceConfiguration.MarkAsNotUpdated();
    }
}
