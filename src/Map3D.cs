/*
 * Builds and drives the interactive world map. On Start it creates one icon per level from the map
 * configuration, offsets each icon by its island's child transform, and stores icons and island
 * clouds by level name. Progress syncs and explicit calls refresh the icons, clouds, camera bounds
 * and collectible bottles. Reveals are chained through callbacks: ShowPendingLevelsToReveal
 * disables gestures and schedules RevealNextLevel, which runs speech dialogs, camera moves and
 * cloud dismissal in sequence. Bottles sit at seeded random indices of bottlePositions, tracked in
 * generatedBottles and occupiedBottlePositions, and in the editor the Unity callbacks return
 * early.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Generation;

[ExecuteInEditMode]
public class Map3D : MonoBehaviour
{
    /// <summary>
    /// Caps the draws per bottle. iterations is incremented before the check, so at most 29 indices
    /// are tried. If none is valid, the whole generation call returns and the remaining bottles are
    /// not created.
    /// </summary>
    private const int MaxBottleRandomIterations = 30;
    public static readonly Color LockedLevelColor = new Color(0.5f, 0.5f, 0.5f);

    public MapCamera mapCamera;
    public MapEndlessLevelIcon mapEndlessLevelIcon;
    public MapStuntLevelIcon mapStuntLevelIcon;
    public MapRacingLevelIcon mapRacingLevelIcon;
    /// <summary>
    /// Local positions under this transform. A bottle's index into this list identifies it in
    /// occupiedBottlePositions and in MapBottle.positionIndex.
    /// </summary>
    public List<Vector3> bottlePositions;
    /// <summary>
    /// Set only at the end of BuildMap. ShowPendingLevelsToReveal does nothing until then, because
    /// the icon dictionaries are still empty.
    /// </summary>
    public bool Initialized { get; private set; }
    /// <summary>
    /// Read by BounceTropicIfNeeded. It is written in BuildMap, RefreshEverything, RevealNextLevel
    /// and TutorialSkip.
    /// </summary>
    public bool ShouldBounceTropic { get; private set; }

    /// <summary>
    /// Keyed by levelName. BuildMap uses Dictionary.Add, so two map entries with the same level
    /// name throw an ArgumentException.
    /// </summary>
    private readonly Dictionary<string, MapLevelIcon> levelNameToIcon = new Dictionary<string, MapLevelIcon>();
    /// <summary>
    /// Holds only main levels whose island has an "Islands/&lt;name&gt;/Clouds" child.
    /// </summary>
    private readonly Dictionary<string, IslandClouds> levelNameToClouds = new Dictionary<string, IslandClouds>();
    private readonly List<MapBottle> generatedBottles = new List<MapBottle>();
    /// <summary>
    /// Indices of bottlePositions that currently hold a bottle. HashSet.Add returning false is what
    /// makes generation reject an occupied index.
    /// </summary>
    private readonly HashSet<int> occupiedBottlePositions = new HashSet<int>();
    /// <summary>
    /// Set by Show so that Awake leaves the object active.
    /// </summary>
    private bool shown;
    /// <summary>
    /// Set by TutorialSkip and consumed, once, by the next OnEnable.
    /// </summary>
    private bool tutorialSkip;

    #region Activation

    private void Awake()
    {
        // ExecuteInEditMode makes Awake run in the editor as well. Returning there keeps the map
        // visible while editing.
        if (!Application.isPlaying)
        {
            return;
        }

        // In play mode the map starts hidden unless Show has already been called.
        if (!shown)
        {
            gameObject.SetActive(false);
        }
    }

    public void Show()
    {
        // Must come before SetActive. If this is the object's first activation, Awake runs inside
        // that call and would deactivate the map again while shown is false.
        shown = true;
        mapCamera.PositionLocked = false;
        // Returns early when BuildMap has not run yet. BuildMap then calls it itself.
        ShowPendingLevelsToReveal();
        // Activation triggers OnEnable, which creates bottles and recomputes the camera bounds.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// With no argument, every icon is marked dirty. Otherwise only icons in the played level's
    /// world are marked, and only if they are that exact level or are still locked. Example: after
    /// playing a Tropic stunt, the other unlocked Tropic icons and every icon in other worlds stay
    /// untouched.
    /// </summary>
    public void MarkLevelIconsAsDirty(LevelIdentifier lastLevelPlayed = null)
    {
        foreach (MapLevelIcon icon in levelNameToIcon.Values)
        {
            LevelIdentifier level = icon.LevelIdentifier;

            bool shouldMarkCurrentWorldAsDirty = lastLevelPlayed == null || (lastLevelPlayed.world == level.world &&
                (lastLevelPlayed == level || !LevelManager.IsLevelUnlocked(level)));
            if (shouldMarkCurrentWorldAsDirty)
            {
                icon.MarkAsDirty();
            }
        }
    }

    private void OnEnable()
    {
        // Editor activations skip bottle generation and the progress changes below.
        if (!Application.isPlaying)
        {
            return;
        }
        // We need to generate the bottles here for the first Show, in which Awake won't be called at the moment of map generation yet
        GenerateBottlesIfNeeded();

        if (tutorialSkip)
        {
            // Tutorial skip path: closes open dialogs, unlocks the Tropic endless level, and marks
            // an unlockable endless level as seen with price 0. It then recomputes the pending
            // reveal and clears the flag so this block runs once.
            SingletonManager.StateManager.MenuManager.dialogs.CloseDialogs();
            SingletonManager.Progress.MarkLevelAsUnlocked(LevelManager.GetEndlessLevelIdentifier(World.Tropic));
            SingletonManager.Progress.MarkUnlockableEndlessLevelAsSeen(0);
            SingletonManager.Progress.UpdatePendingLevelToReveal();
            tutorialSkip = false;
        }

        // Recomputed on every enable because revealed worlds may have changed while the map was
        // hidden.
        UpdateCameraArea();

    }

    #endregion

    #region Building

    private void Start()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        // Built before subscribing, so RefreshEverything only ever runs on filled icon and cloud
        // dictionaries.
        BuildMap();

        State.Messenger.syncProgress += OnSyncProgress;
        SetInitialCameraPosition();
    }

    private void OnSyncProgress(bool progressChanged)
    {
        // Syncs that report no change leave the map as it is.
        if (progressChanged)
        {
            RefreshEverything();
        }
    }

    private void BuildMap()
    {
        // Every level icon is parented to this container, which sits at the map's local origin.
        Transform levelsContainer = new GameObject("Levels").transform;
        levelsContainer.parent = transform;
        levelsContainer.localPosition = Vector3.zero;
        foreach (MapData.MapArea mapArea in ConfigurationManager.MapData.levels)
        {
            // An island child named after the main level gives the offset for all level locations
            // in this area. If no such child exists, the offset is zero.
            Transform islandClouds = MiscUtils.FindChildByName(transform, mapArea.mainLevel.levelName);
            Vector3 islandPosition = islandClouds != null ? islandClouds.localPosition : Vector3.zero;

            LevelIdentifier mainLevelIdentifier = LevelManager.GetLevelIdentifier(mapArea.mainLevel.levelName);
            TextKey levelName = Language.GetLevelName(mainLevelIdentifier);
            MapEndlessLevelIcon mainLevel = CreateMapLevel(levelsContainer, mapEndlessLevelIcon.gameObject,
                mapArea.mainLevel.location + islandPosition, Language.GetText(levelName)).GetComponent<MapEndlessLevelIcon>();
            mainLevel.Initialize(mapCamera, mainLevelIdentifier, levelName, mapArea.color, mapArea.mainLevel.previewParameters);
            levelNameToIcon.Add(mainLevelIdentifier.levelName, mainLevel);

            Transform clouds = transform.Find("Islands/" + mainLevelIdentifier.levelName + "/Clouds");
            if (clouds != null)
            {
                IslandClouds islandCloud = clouds.gameObject.GetComponent<IslandClouds>();
                // The clouds reuse the main icon's unlock requirements and the preview background.
                islandCloud.Initialize(mainLevelIdentifier, mainLevel.UnlockRequirements, mapArea.mainLevel.previewParameters.background);
                levelNameToClouds.Add(mainLevelIdentifier.levelName, islandCloud);
            }

            // Counts only Stunt entries, so racing levels do not take a number. Example:
            // stuntLevels [Stunt, Racing, Stunt] label the stunts 1 and 2.
            int stuntNumber = 1;
            foreach (MapData.MapLocationParameters stunt in mapArea.stuntLevels)
            {
                LevelIdentifier level = LevelManager.GetLevelIdentifier(stunt.levelName);

                // stuntNumber stays 1 until the first stunt has been placed. This flags a locked
                // Tropic entry up to and including the first stunt.
                if (level.world == World.Tropic && stuntNumber == 1 && !LevelManager.IsLevelUnlocked(level))
                {
                    ShouldBounceTropic = true;
                }

                switch (level.levelType)
                {
                    case LevelType.Stunt:
                        MapStuntLevelIcon stuntLevel = CreateMapLevel(levelsContainer, mapStuntLevelIcon.gameObject,
                            stunt.location + islandPosition, level.levelName).GetComponent<MapStuntLevelIcon>();
                        stuntLevel.Initialize(mapCamera, level, Language.Literal(stuntNumber.ToString("f0")),
                            mapArea.color, stunt.previewParameters);
                        levelNameToIcon.Add(level.levelName, stuntLevel);
                        stuntNumber++;
                        break;
                    case LevelType.Racing:
                        MapRacingLevelIcon racingLevelIcon = CreateMapLevel(levelsContainer, mapRacingLevelIcon.gameObject,
                            stunt.location + islandPosition, level.levelName).GetComponent<MapRacingLevelIcon>();
                        // Racing icons get no label and a black color instead of the area color.
                        racingLevelIcon.Initialize(mapCamera, level, Language.Empty, Color.black, stunt.previewParameters);
                        levelNameToIcon.Add(level.levelName, racingLevelIcon);
                        break;
                }
            }
        }
        // Initialized must be true before the call below, which returns early otherwise. This
        // handles a Show that ran before Start.
        Initialized = true;
        ShowPendingLevelsToReveal();
    }

    private GameObject CreateMapLevel(Transform parent, GameObject prefab, Vector3 position, string locationName)
    {
        // Parented after instantiation. localPosition is then relative to the Levels container.
        GameObject go = (GameObject)Instantiate(prefab);
        go.name = locationName;

        go.transform.parent = parent;
        go.transform.localPosition = position;
        return go;
    }

    private void SetInitialCameraPosition()
    {
        bool tropicUnlocked = SingletonManager.Progress.IsLevelUnlocked(LevelManager.GetLevelIdentifier("Tropic"));
        bool mountainsUnlocked = SingletonManager.Progress.IsLevelUnlocked(LevelManager.GetLevelIdentifier("Mountains"));
        // Height 1 when Tropic is still locked or Mountains is unlocked. Height 0 only in the
        // middle stage. Example: Tropic unlocked and Mountains locked gives 0.
        float heightFactor = !tropicUnlocked || mountainsUnlocked ? 1f : 0f;
        if (ConfigurationManager.TestedLevelMode == ConfigurationManager.LevelMode.EndlessOnly)
        {
            // The EndlessOnly test mode always starts at full height.
            heightFactor = 1f;
        }
        mapCamera.LookAt(mapCamera.InitialCameraPosition, heightFactor, true, false, null);
    }

    #endregion

    #region Progress management

    public void RefreshEverything()
    {
        // Marks every icon dirty (no argument) before each icon updates below.
        MarkLevelIconsAsDirty();

        LevelIdentifier tropicChallenge1 = ConfigurationManager.MapData.GetChallengeLevelInPosition(World.Tropic, 1);
        // Same rule as BuildMap's first-stunt check: bounce while Tropic challenge 1 is locked.
        ShouldBounceTropic = !LevelManager.IsLevelUnlocked(tropicChallenge1);
        foreach (MapLevelIcon icon in levelNameToIcon.Values)
        {
            icon.UpdateIcon();
        }

        foreach (IslandClouds islandClouds in levelNameToClouds.Values)
        {
            islandClouds.UpdateClouds();
        }

        mapCamera.EnableGestures();
        mapCamera.PositionLocked = false;
        // Reveals wait until the energy tutorial is completed.
        if (SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.Energy))
        {
            SingletonManager.Progress.EnsureNotStuck();
            SingletonManager.Progress.UpdatePendingLevelToReveal();

            ShowPendingLevelsToReveal();
        }

        // Bottles are destroyed and rebuilt, reusing the bottle manager's seed and count for the
        // refreshed progress.
        DestroyCurrentBottles();
        GenerateBottlesIfNeeded();
        UpdateCameraArea();
    }

    public void RefreshIcon(LevelIdentifier levelIdentifier)
    {
        // A level without an icon is ignored.
        MapLevelIcon levelIcon = GetLevelIcon(levelIdentifier);
        if (levelIcon == null)
        {
            return;
        }
        levelIcon.UpdateIcon();
    }
    #endregion

    #region Reveal levels

    private void ShowPendingLevelsToReveal()
    {
        // Before BuildMap there are no icons to move to or reveal.
        if (!Initialized)
        {
            return;
        }

        GameProgress progress = SingletonManager.Progress;
        // When nothing is pending, a new unlockable endless level becomes pending if its name is
        // not empty and UpdateUnlockableEndlessLevelToShow returns true.
        if (progress.pendingLevelToReveal == null && progress.NewUnlockableEndlessLevel != string.Empty && SingletonManager.Progress.UpdateUnlockableEndlessLevelToShow())
        {
            progress.pendingLevelToReveal = LevelManager.GetLevelIdentifier(progress.NewUnlockableEndlessLevel);
        }

        // With nothing to reveal, only the attention hints run: the Tropic bounce and the focus on
        // Tropic.
        if (progress.pendingLevelToReveal == null)
        {
            BounceTropicIfNeeded();
            FocusInTropicIfPlayerNeedsMoreDistanceToUnlockSecondStunt();
        }
        else
        {
            mapCamera.mapPanel.HideLevelPanel(false, false);
            mapCamera.DisableGestures();
            // Gestures stay disabled through the 0.5 second delay and the whole reveal chain.
            SingletonManager.TimeManager.NotifyAfter(0.5f, RevealNextLevel);
        }
    }

    /// <summary>
    /// Returns unless Tropic challenge 2 is locked, is not yet unlockable with current progress,
    /// and challenge 1 has at least 3 stars. In that case, after 0.5 seconds, the Tropic endless
    /// icon pulses and the camera flies to it at height 0. Example: 3 stars on challenge 1 with
    /// challenge 2 still out of reach.
    /// </summary>
    private void FocusInTropicIfPlayerNeedsMoreDistanceToUnlockSecondStunt()
    {
        MapData mapData = ConfigurationManager.MapData;
        LevelIdentifier tropicLevelIdentifier = LevelManager.GetEndlessLevelIdentifier(World.Tropic);

        LevelIdentifier tropicChallenge2 = mapData.GetChallengeLevelInPosition(World.Tropic, 2);
        if (LevelManager.IsLevelUnlocked(tropicChallenge2) || SingletonManager.Progress.IsLevelUnlockable(tropicLevelIdentifier, mapData.GetUnlockRequirements(tropicChallenge2)) ||
            SingletonManager.Progress.StarsAchievedInLevel(mapData.GetChallengeLevelInPosition(World.Tropic, 1)) < 3)
        {
            return;
        }

        SingletonManager.TimeManager.NotifyAfter(0.5f, () =>
        {
            StartPulsingLevelIcon(tropicLevelIdentifier);
            MoveToLevel(tropicLevelIdentifier, 0f, false, null);
        });
    }

    private void RevealNextLevel()
    {
        // Runs from a timer, so the map may have been hidden meanwhile. Returning before clearing
        // keeps the pending level for the next Show.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        LevelIdentifier level = SingletonManager.Progress.pendingLevelToReveal;

        GameProgress progress = SingletonManager.Progress;
        // Cleared before any dialog or camera move starts, so later refreshes do not schedule the
        // same level again.
        progress.pendingLevelToReveal = null;

        if (level == null)
        {
            mapCamera.EnableGestures();
            return;
        }

        // Endless levels take one of three paths. Tropic locks the camera, marks the level seen at
        // price 0 and shows an unlock bubble. Another world already revealed as locked is marked
        // seen at its price and shows a "bubble.canunlockworld.<world>" line. Otherwise the camera
        // flies there, the clouds are dismissed, and then the icon is revealed.
        if (level.levelType == LevelType.Endless)
        {
            if (level.world == World.Tropic)
            {
                mapCamera.PositionLocked = true;

                SingletonManager.Progress.MarkUnlockableEndlessLevelAsSeen(0);

                TextKey dialogKey = new TextKey("bubble.unlocktropic");
                SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(SpeechCharacter.Franky, UIScreenPosition.Left,
                    dialogEvent => RevealEndlessLevel(level, mapCamera.EnableGestures), dialogKey);
            }
            else
            {
                if (SingletonManager.Progress.LockedLevelHasBeenRevealed(level))
                {
                    SingletonManager.Progress.MarkUnlockableEndlessLevelAsSeen(ConfigurationManager.EconomyParameters.GetEndlessLevelPrice(level));

                    TextKey dialogKey = new TextKey("bubble.canunlockworld." + level.world.ToString().ToLower());
                    SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(SpeechCharacter.Franky, UIScreenPosition.Left,
                        dialogEvent => RevealEndlessLevel(level, mapCamera.EnableGestures), dialogKey);
                }
                else
                {
                    MoveToLevel(level, 1f, false, levelIcon => DismissClouds(level, () => RevealEndlessLevel(level, mapCamera.EnableGestures)));
                }
            }
        }
        else
        {
            LevelUnlockRequirements unlockRequirements = ConfigurationManager.MapData.GetUnlockRequirements(level);
            // A stunt whose previous stunt number is 0 is the first in its world and gets the
            // unlock animation.
            bool firstStunt = level.levelType == LevelType.Stunt && unlockRequirements.previousStuntLevelNumber == 0;
            ShouldBounceTropic = false;

            // The intro speech is optional. The key is the lower-cased level name, and the level
            // is shown right away when no text exists.
            string dialogText = "bubble.levelintro." + level.levelName.ToLower();
            if (Language.HasText(dialogText))
            {
                SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(SpeechCharacter.EvilDoctor, UIScreenPosition.Right,
                    dialogEvent => ShowChallengeLevel(level, firstStunt), new TextKey(dialogText));
            }
            else
            {
                ShowChallengeLevel(level, firstStunt);
            }
        }
    }

    /// <summary>
    /// Marks the level seen at its price, unlocks it and pushes progress before the camera, clouds
    /// and reveal chain. This matches the unrevealed-world branch of RevealNextLevel.
    /// </summary>
    public void RevealAndUnlockEndlessLevel(LevelIdentifier levelIdentifier)
    {
        SingletonManager.Progress.MarkUnlockableEndlessLevelAsSeen(ConfigurationManager.EconomyParameters.GetEndlessLevelPrice(levelIdentifier));
        SingletonManager.Progress.MarkLevelAsUnlocked(levelIdentifier);
        SingletonManager.ProgressManager.UpdateProgress();
        MoveToLevel(levelIdentifier, 1f, false, levelIcon => DismissClouds(levelIdentifier, () => RevealEndlessLevel(levelIdentifier, mapCamera.EnableGestures)));
    }

    private void ShowChallengeLevel(LevelIdentifier level, bool firstStuntInWorld)
    {
        bool mountainsUnlocked = SingletonManager.Progress.IsLevelUnlocked(LevelManager.GetLevelIdentifier("Mountains"));
        // Height 0.4 once Mountains is unlocked, otherwise 0.
        float factor = mountainsUnlocked ? 0.4f : 0f;

        if (firstStuntInWorld)
        {
            SingletonManager.StateManager.MenuManager.mapPanel.HideLevelPanel(false, false);
            MoveToLevel(level, factor, false, levelIcon =>
            {
                // A non-stunt icon ends the chain here, with no unlock.
                MapStuntLevelIcon stuntLevel = levelIcon as MapStuntLevelIcon;
                if (stuntLevel == null)
                {
                    return;
                }

                stuntLevel.RevealAndUnlock();

                GoogleAnalyticsHelper.LogEventWithExperienceAndPlaytime(GoogleAnalyticsCategory.Progress, "UnlockLevel", GoogleAnalyticsHelper.GetLevelTrackingName(level));
            });
        }
        else
        {
            // A racing level without a race configuration only gets gestures back and is not
            // shown.
            if (level.levelType == LevelType.Racing && LevelManager.GetRaceConfiguration(level) == null)
            {
                mapCamera.EnableGestures();
                return;
            }
            
            MoveToLevel(level, factor, false, levelIcon =>
            {
                // Marked revealed only after the camera arrives. The panel then opens and gestures
                // return.
                SingletonManager.Progress.MarkUnlockableLevelAsRevealed(level);

                levelIcon.OpenLevelPanel();
                mapCamera.EnableGestures();
            });
        }
    }

    public void MoveToLevel(LevelIdentifier levelIdentifier, float heightFactor, bool forceReleaseTouchToEnableGesturesAfterFinished, Action<MapLevelIcon> onFinished)
    {
        MapLevelIcon levelIcon = GetLevelIcon(levelIdentifier);
        if (levelIcon == null)
        {
            // Unknown levels return before gestures are disabled, and the callback is not run.
            return;
        }

        mapCamera.DisableGestures();
        mapCamera.mapPanel.HideLevelPanel(true);
        // The callback receives the icon that the camera moved to. Callers use it to reveal or
        // open that icon.
        mapCamera.LookAt(levelIcon.transform.localPosition, heightFactor, false, forceReleaseTouchToEnableGesturesAfterFinished, () => onFinished.SafeInvoke(levelIcon));
    }

    public void RevealEndlessLevel(LevelIdentifier levelIdentifier, Action onFinished)
    {
        // Moves at height 0 with forced touch release. After arrival the icon reveals itself, and
        // the camera bounds grow to include the newly revealed world.
        MoveToLevel(levelIdentifier, 0f, true, levelIcon =>
        {
            levelIcon.Reveal(true, onFinished);
            UpdateCameraArea();
        });
    }

    private void UpdateCameraArea()
    {
        // Area 0 is always visible. Each later area is added only once its main level has been
        // revealed while locked. Example: area 0 spans x 0..10 and a revealed area spans x 8..20,
        // giving x 0..20.
        Rect visibleArea = ConfigurationManager.MapData.levels[0].areaCamera;
        int levelsSize = ConfigurationManager.MapData.levels.Count;
        for (int level = 1; level < levelsSize; level++)
        {
            MapData.MapArea world = ConfigurationManager.MapData.levels[level];
            if (!SingletonManager.Progress.LockedLevelHasBeenRevealed(LevelManager.GetLevelIdentifier(world.mainLevel.levelName)))
            {
                continue;
            }

            visibleArea.xMin = Mathf.Min(visibleArea.xMin, world.areaCamera.xMin);
            visibleArea.yMin = Mathf.Min(visibleArea.yMin, world.areaCamera.yMin);
            visibleArea.xMax = Mathf.Max(visibleArea.xMax, world.areaCamera.xMax);
            visibleArea.yMax = Mathf.Max(visibleArea.yMax, world.areaCamera.yMax);
        }
        mapCamera.UpdateVisibleArea(visibleArea);
    }

    public void DisableLevel(LevelIdentifier levelIdentifier)
    {
        MapLevelIcon levelIcon = GetLevelIcon(levelIdentifier);
        if (levelIcon == null)
        {
            return;
        }

        // The icon is hidden, not destroyed, so it stays in the dictionary.
        levelIcon.gameObject.SetActive(false);

        // Closes the level panel only if it is showing this level.
        if (mapCamera.mapPanel.currentSelectedLevel == levelIdentifier)
        {
            mapCamera.mapPanel.HideLevelPanel(true);
        }
    }

    public MapLevelIcon GetLevelIcon(LevelIdentifier level)
    {
        MapLevelIcon levelIcon;
        // Looks up by levelName only.
        if (levelNameToIcon.TryGetValue(level.levelName, out levelIcon))
        {
            return levelIcon;
        }

        if (SingletonManager.debug)
        {
            Debug.Log("Level " + level.levelName + " not found in map");
        }
        return null;
    }

    public void StopEndlessLevelsIconsPulsing()
    {
        // Stops the pulse on the endless icon of every world whose endless level has been played.
        Array values = Enum.GetValues(typeof(World));
        foreach (object world in values)
        {
            LevelIdentifier level = LevelManager.GetEndlessLevelIdentifier((World)(int)world);
            if (LevelManager.LevelHasBeenPlayed(level))
            {
                GetLevelIcon(level).StopPulsing();
            }
        }
    }

    public void StartPulsingLevelIcon(LevelIdentifier level)
    {
        MapLevelIcon levelIcon = GetLevelIcon(level);
        if (levelIcon != null)
        {
            levelIcon.StartPulsing();
        }
    }

    public void BounceTropicIfNeeded()
    {
        // Pulses the Tropic endless icon only while the flag is set, the map dialog is hidden, and
        // the mode is not EndlessOnly.
        if (ShouldBounceTropic && mapCamera.mapPanel.mapDialog.IsHidden &&
            ConfigurationManager.TestedLevelMode != ConfigurationManager.LevelMode.EndlessOnly)
        {
            StartPulsingLevelIcon(LevelManager.GetEndlessLevelIdentifier(World.Tropic));
        }
    }

    public void DismissClouds(LevelIdentifier levelIdentifier, Action onFinished)
    {
        // Gestures are disabled first. onFinished is handed to the island's clouds and runs when
        // their dismissal completes.
        mapCamera.DisableGestures();
        IslandClouds islandClouds;
        if (levelNameToClouds.TryGetValue(levelIdentifier.levelName, out islandClouds))
        {
            islandClouds.DismissClouds(true, onFinished);
        }
    }

    #endregion Reveal levels
    #region Bottles

    public void GenerateBottlesIfNeeded(bool testing = false)
    {
        MapBottlesManager bottlesManager = SingletonManager.Progress.BottlesManager;
        // The manager decides the count from the bottles already on the map.
        int bottlesToGenerate = bottlesManager.BottlesToGenerate(testing, generatedBottles.Count);
        if (bottlesToGenerate <= 0)
        {
            return;
        }

        int bottlePositionsCount = bottlePositions.Count;
        GameObject bottlePrefab = Resources.Load<GameObject>("MapBottle");
        // A fixed seed gives System.Random the same index sequence, so a rebuild with the same
        // seed and area repeats the same choices.
        System.Random random = new System.Random(bottlesManager.GetBottlesSeed());
        for (int i = 0; i < bottlesToGenerate; i++)
        {
            int bottlePositionIndex = 0;
            bool validPositionFound = false;
            int iterations = 0;

            // Since we don't know how many repetitions the random will need to find a valid random position, 
            // we will limit it to MaxBottleRandomIterations. Otherwise it could freeze for a while in extreme cases
            while (!validPositionFound)
            {
                iterations++;
                if (iterations >= MaxBottleRandomIterations)
                {
                    return;
                }

                bottlePositionIndex = random.Next(0, bottlePositionsCount);
                // A position counts only when the camera's current visible area contains it and
                // its index is not occupied.
                if (mapCamera.IsInsideVisibleArea(bottlePositions[bottlePositionIndex]))
                {
                    // False when the index already holds a bottle, which forces another draw.
                    validPositionFound = occupiedBottlePositions.Add(bottlePositionIndex);
                }
            }

            GameObject bottleGO = Instantiate(bottlePrefab) as GameObject;
            Transform bottleTransform = bottleGO.transform;
            bottleTransform.parent = transform;
            Vector3 chosenPosition = bottlePositions[bottlePositionIndex];
            bottleTransform.localPosition = chosenPosition;

            MapBottle mapBottle = bottleGO.GetComponent<MapBottle>();
            generatedBottles.Add(mapBottle);
            mapBottle.Initialize(CollectBottleReward, mapCamera, bottlePositionIndex);

            // Only bottles at height 0 (within 0.001) animate. Each tweener starts at a random
            // phase, so the bottles do not move in step.
            if (Math.Abs(chosenPosition.y) < 0.001f)
            {
                UITweener[] tweeners = mapBottle.bottleSprite.GetComponents<UITweener>();
                foreach (UITweener tweener in tweeners)
                {
                    tweener.phase = UnityEngine.Random.Range(0f, 1f);
                    tweener.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Called by MapBottle on click, before the bottle destroys itself. Freeing the index lets a
    /// later generation reuse that position.
    /// </summary>
    private void CollectBottleReward(MapBottle bottle)
    {
        generatedBottles.Remove(bottle);
        occupiedBottlePositions.Remove(bottle.positionIndex);
        SingletonManager.Progress.BottlesManager.CollectBottleReward(bottle);
    }

    public void DestroyCurrentBottles()
    {
        // Clears both collections, so the next generation starts with every position free.
        foreach (MapBottle mapBottle in generatedBottles)
        {
            Destroy(mapBottle.gameObject);
        }
        generatedBottles.Clear();
        occupiedBottlePositions.Clear();
    }
    #endregion
    
    public void TutorialSkip()
    {
        // The flag is forced on and the Tropic world's icons are marked dirty before the pulse.
        // The unlock itself happens in the next OnEnable.
        ShouldBounceTropic = true;
        MarkLevelIconsAsDirty(LevelManager.GetEndlessLevelIdentifier(World.Tropic));
        BounceTropicIfNeeded();
        tutorialSkip = true;
    }
}
