/*
 * Builds and maintains a 2D level as a chain of 32-unit-wide segments, each a SegmentView over a
 * model from SegmentManager2, indexed by floor(x / 32). Call InitPrefabs first, then the Load
 * coroutine: it resets counters, builds the segment manager and band-aid lookups, creates the
 * initial views synchronously, places a wind blocker with a camera limit, and starts a background
 * thread. Each play-mode Update then destroys segments behind the player and appends new ones up
 * to 150 units ahead, queuing them on that thread. In edit mode Update rebuilds the manager each
 * frame to debug-draw the level, and the mesh export iterators reuse that same manager field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Editor;
using Generation;
using Generation.Tutorial;
using UnityEngine;
using System.Linq;
using Generation.Level;

namespace Generation
{
    /// <summary>
    /// ExecuteInEditMode makes Update run in the editor too, where it takes the debug-drawing
    /// branch and returns before any play logic.
    /// </summary>
    [ExecuteInEditMode]
    public class LevelInstance : MonoBehaviour
    {
        private const float DistanceCheckResolution = 2.0f;
        /// <summary>
        /// Radius used by GetWithinAreaBandAid for every band-aid type except AntiCollectible, Zoom
        /// and Wind, which supply their own radius in data.floatValue.
        /// </summary>
        private const float NullZoneBandAidDefaultRadius = 3.0f;

        /// <summary>
        /// Invoked by CreateNewViews only on the first pass that sets loaded, so a Restart never
        /// calls it again.
        /// </summary>
        public delegate void LevelLoadedCallback();
        /// <summary>
        /// Raised after a segment's model is generated and its view updated. CreateNewViews sets it
        /// to null, so subscribers must subscribe again after every Load or Restart.
        /// </summary>
        public event Action<SegmentModel2> SegmentGenerated;
        
        public LevelParameters levelParameters = new LevelParameters();
        public LevelAssets levelAssets = new LevelAssets();
        [NonSerialized]
        public Prefabs prefabOverrides = new Prefabs();

        /// <summary>
        /// Cleared on Load and appended by CollectKey; List.Add does no duplicate check, so a
        /// repeated id is stored twice.
        /// </summary>
        public readonly List<int> collectedKeyIds = new List<int>();

        /// <summary>
        /// Static, so all instances share it. Load resets it to Default, and GenerateSegmentView
        /// sets LevelGeneration when it queues a segment on the background thread.
        /// </summary>
        public static LevelGenerationState levelGenerationState = LevelGenerationState.Default;

        /// <summary>
        /// Coins gained since the baseline taken at Load or at the last profile update, e.g. 120 at
        /// load and 135 now gives 15.
        /// </summary>
        public int CoinsCollected
        {
            get
            {
                return SingletonManager.Progress.Coins - this.initialCoinsCollected;
            }
        }

        public int KeysCollected
        {
            get
            {
                return SingletonManager.Progress.Keys - this.initialKeysCollected;
            }
        }

        /// <summary>
        /// Moves the baselines so CoinsCollected and KeysCollected count from the new balances
        /// instead of the values read at Load.
        /// </summary>
        public void UpdateInitialCollectedAmountAfterProfileUpdate(int coinBalance, int keyBalance)
        {
            this.initialCoinsCollected = coinBalance;
            this.initialKeysCollected = keyBalance;
        }

        /// <summary>
        /// Null until InitPrefabs runs; ClearUnusedPrefabs then nulls the entries the level cannot
        /// use.
        /// </summary>
        public Prefabs Prefabs { get; private set; }
        
        public SegmentManager2 segmentManager;
        /// <summary>
        /// Kept in ascending segment index order: GenerateNewSegments appends at the end and
        /// RemoveOldSegments trims from the front.
        /// </summary>
        private LinkedList<SegmentView> segmentViews;
        public CoinGroupManager2 coinGroupManager;

        public bool hasBeenMergedAlready = false;
        /// <summary>
        /// Set true only when the first CreateNewViews finishes and back to false in Unload; it
        /// blocks a second Load and keeps Update idle until the views exist.
        /// </summary>
        private bool loaded = false;
        /// <summary>
        /// Created once per load by GeneratePreventerWindAndResetCameraLimit. Update moves it next
        /// to the oldest kept segment, and every newly appended segment deactivates it.
        /// </summary>
        private Wind preventerWind;
        private int initialCoinsCollected;
        private int initialKeysCollected;
        /// <summary>
        /// Created at the end of Load; until then the deferred path in GenerateSegmentView has no
        /// thread to run on.
        /// </summary>
        internal BackgroundThread generatorThread;
        private MultiSegmentObjects multiSegmentObjects;
        private FollowPlayer followPlayerComponent;
        private CommonLevelSettings commonSettings;

        /// <summary>
        /// Debug counting range in world x; CalculateDebugCollectibles turns it into segment
        /// indices and GetKeyCountForSegment filters keys by it.
        /// </summary>
        [HideInInspector]
        public int debugCollectibleAmountStart;
        [HideInInspector]
        public int debugCollectibleAmountEnd = 1000;
        
        /// <summary>
        /// Maps a segment index to the band-aids whose radius reaches into that segment.
        /// InitializeBandAidDictionaries fills it once, and Unload does not clear it.
        /// </summary>
        [HideInInspector]
        public Dictionary<int, List<BandAid>> segmentIndexToNullZoneBandaids = new Dictionary<int, List<BandAid>>();
        [HideInInspector]
        public Dictionary<int, List<BandAid>> segmentIndexToZoomBandAid = new Dictionary<int, List<BandAid>>();

        public enum LevelGenerationState
        {
            Default,
            LevelGeneration,
            LevelInstantiation
        }

        public SegmentView LastSegment 
        {
            // LinkedList.Last is null on an empty list, so this and FirstSegment throw before
            // CreateNewViews has added a view.
            get { return segmentViews.Last.Value; }
        }

        public SegmentView FirstSegment
        {
            get { return segmentViews.First.Value; }
        }
        /// <summary>
        /// Set by LastCheckpointForTutorial and read by PlayerRespawnPosition to lower the respawn
        /// height while the tutorial tunnel limit is active.
        /// </summary>
        private bool insideTunnelRewind;
        public float initialXLimit
        {
            // Needs the preventer wind, which exists only between Load and Unload. With the wind
            // at x 17 this returns 19.
            get { return preventerWind.transform.position.x + 2; }
        }

        public int DebugCoins
        {
            get { return DebugCoinsGround + DebugCoinsIslands; }
        }

        public int DebugCoinsGround
        {
            get; set;
        }

        public int DebugCoinsIslands
        {
            get; set;
        }

        public int DebugKeys
        {
            get { return DebugKeysGround + DebugKeysIslands; }
        }

        public int DebugKeysGround
        {
            get; set;
        }

        public int DebugKeysIslands
        {
            get; set;
        }

        /// <summary>
        /// Static flag that is true only while the CreateNewViews loop builds the initial segments.
        /// </summary>
        public static bool GeneratingInitialViews
        {
            get; private set;
        }

        /// <summary>
        /// Load reads commonSettings, so this must run before Load. It loads the shared settings
        /// from Resources, merges the current world's prefabs into a new Prefabs object, then
        /// strips the ones the level cannot spawn.
        /// </summary>
        public void InitPrefabs()
        {
            commonSettings = Resources.Load<CommonLevelSettings>("Levels/CommonSettings");
            Prefabs = new Prefabs(commonSettings.prefabs, commonSettings.GetWorldSettings(levelParameters.world));
            
            ClearUnusedPrefabs();
        }

        /// <summary>
        /// A prefab is kept when any customization band-aid has the matching type or any area
        /// enables the matching generator. For example, with no Coin band-aid and no area enabling
        /// either coins or island coins, the coin prefab is nulled.
        /// </summary>
        void ClearUnusedPrefabs()
        {
            var areas = GetAreas();

            var bandAidTypes = new HashSet<BandAidType>();
            // Collects the distinct band-aid types placed in this level's customization data; each
            // check below consults this set first.
            foreach (var level in levelParameters.customizationData)
            {
                bandAidTypes.Add(level.type);
            }
            
            if (!bandAidTypes.Contains(BandAidType.Coin)
                && !areas.Any(definition => definition.areaDefinitionData.GetCoinParameters(levelParameters).enabled)
                && !areas.Any(definition => definition.areaDefinitionData.GetIslandCoinParameters(levelParameters).enabled))
            {
                Prefabs.coin = null;
            }
            
            // Big coins come only from band-aids, so no area parameter can keep this prefab.
            if (!bandAidTypes.Contains(BandAidType.BigCoin))
            {
                Prefabs.bigCoin = null;
            }
            
            if (!bandAidTypes.Contains(BandAidType.Boost)
                && !areas.Any(definition => definition.areaDefinitionData.GetBoostParameters(levelParameters).enabled))
            {
                Prefabs.boost = null;
            }
            
            if (!bandAidTypes.Contains(BandAidType.Shield)
                && !areas.Any(definition => definition.areaDefinitionData.GetShieldParameters(levelParameters).enabled))
            {
                Prefabs.shield = null;
            }
            
            if (!bandAidTypes.Contains(BandAidType.SlowMotion)
                && !areas.Any(definition => definition.areaDefinitionData.GetSlowMotionParameters(levelParameters).enabled))
            {
                Prefabs.slowMotion = null;
            }
            
            if (!bandAidTypes.Contains(BandAidType.SuperMagnet)
                && !areas.Any(definition => definition.areaDefinitionData.GetSuperMagnetParameters(levelParameters).enabled))
            {
                Prefabs.superMagnet = null;
            }
            
            if (!bandAidTypes.Contains(BandAidType.Teleport)
                && !areas.Any(definition => definition.areaDefinitionData.GetTeleportParameters(levelParameters).enabled))
            {
                Prefabs.teleport = null;
            }
            
            // One Bombs check controls both bomb prefabs, so a level with either kind keeps both.
            if (!bandAidTypes.Contains(BandAidType.Bombs)
                && !areas.Any(definition => definition.areaDefinitionData.GetAirbombParameters(levelParameters).enabled))
            {
                Prefabs.airbomb = null;
                Prefabs.homingbomb = null;
            }
            
            if (!bandAidTypes.Contains(BandAidType.Energy)
                && !areas.Any(definition => definition.areaDefinitionData.GetEnergyParameters(levelParameters).enabled))
            {
                Prefabs.energy = null;
            }
            
            if (!bandAidTypes.Contains(BandAidType.Key)
                && !areas.Any(definition => definition.areaDefinitionData.GetKeyParameters(levelParameters).enabled))
            {
                Prefabs.key = null;
            }

            if (!bandAidTypes.Contains(BandAidType.Balloon)
                && !areas.Any(definition => definition.areaDefinitionData.GetBalloonParameters(levelParameters).enabled))
            {
                Prefabs.balloon = null;
            }

            // Milestones exist only in Endless levels, whatever the band-aids or areas say.
            if (levelParameters.levelType != LevelType.Endless)
            {
                Prefabs.milestone = null;
            }
            
            if (!bandAidTypes.Contains(BandAidType.Poison)
                && !areas.Any(definition => definition.areaDefinitionData.GetPoisonSprayerParameters(levelParameters).enabled))
            {
                Prefabs.poisonSprayer = null;
            }
            
            // Either a Bush or a Rock band-aid keeps the shared rolling hazard prefab.
            if (!bandAidTypes.Contains(BandAidType.Bush)
                && !bandAidTypes.Contains(BandAidType.Rock)
                && !areas.Any(definition => definition.areaDefinitionData.GetRollingHazardParameters(levelParameters).enabled))
            {
                Prefabs.rollingHazard = null;
            }
            
            if (!bandAidTypes.Contains(BandAidType.BlackHole)
                && !areas.Any(definition => definition.areaDefinitionData.GetBlackHoleParameters(levelParameters).enabled))
            {
                Prefabs.blackHole = null;
            }
            
            if (!bandAidTypes.Contains(BandAidType.IceCubes)
                && !areas.Any(definition => definition.areaDefinitionData.GetIceCubeObstacleParameters(levelParameters).enabled))
            {
                Prefabs.iceCubeContainer = null;
                Prefabs.iceCubeSoft = null;
                Prefabs.iceCubeSoftEnd = null;
                Prefabs.iceCubeHard = null;
                Prefabs.iceCubeHardEnd = null;
            }
            
            if (!bandAidTypes.Contains(BandAidType.Pillar)
            && !areas.Any(definition => definition.areaDefinitionData.GetPillarParameters(levelParameters).enabled))
            {
                Prefabs.pillarCubeContainer = null;
                Prefabs.pillarCubeSoft = null;
                Prefabs.pillarCubeSoftEnd = null;
                Prefabs.pillarCubeHard = null;
                Prefabs.pillarCubeHardEnd = null;
            }
        }
        
        /// <summary>
        /// Editor context-menu action that sets enabled to false on all sixteen generator parameter
        /// sets of every area. The next InitPrefabs then drops those prefabs unless band-aids still
        /// need them.
        /// </summary>
        [ContextMenu("Disable All Generated Items")]
        public void DisableAllGeneratedItems()
        {
            var areas = GetAreas();

            foreach (var area in areas)
            {
                var data = area.areaDefinitionData;
                
                data.GetAirbombParameters(levelParameters).enabled = false;
                data.GetBalloonParameters(levelParameters).enabled = false;
                data.GetBlackHoleParameters(levelParameters).enabled = false;
                data.GetBoostParameters(levelParameters).enabled = false;
                data.GetRollingHazardParameters(levelParameters).enabled = false;
                data.GetCoinParameters(levelParameters).enabled = false;
                data.GetEnergyParameters(levelParameters).enabled = false;
                data.GetIslandCoinParameters(levelParameters).enabled = false;
                data.GetKeyParameters(levelParameters).enabled = false;
                data.GetIceCubeObstacleParameters(levelParameters).enabled = false;
                data.GetPillarParameters(levelParameters).enabled = false;
                data.GetPoisonSprayerParameters(levelParameters).enabled = false;
                data.GetShieldParameters(levelParameters).enabled = false;
                data.GetSlowMotionParameters(levelParameters).enabled = false;
                data.GetSuperMagnetParameters(levelParameters).enabled = false;
                data.GetTeleportParameters(levelParameters).enabled = false;
            }
        }

        /// <summary>
        /// Order matters: areas are gathered before SegmentManager2 is built, the view list exists
        /// before CreateNewViews, and the camera component is fetched before the wind code writes
        /// to it. The initial views are generated synchronously, and the background thread starts
        /// only after they are done.
        /// </summary>
        public IEnumerator Load(LevelLoadedCallback levelLoadedCallback)
        {
            // A second Load without Unload in between logs an error and does nothing.
            if (loaded)
            {
                Debug.LogError("Trying to load level that was already loaded!");
                yield break;
            }

            // Baselines for CoinsCollected and KeysCollected, taken from the persistent progress
            // totals.
            initialCoinsCollected = SingletonManager.Progress.Coins;
            initialKeysCollected = SingletonManager.Progress.Keys;
            collectedKeyIds.Clear();
            
            hasBeenMergedAlready = false;
            levelGenerationState = LevelGenerationState.Default;

            var worldSettings = commonSettings.GetWorldSettings(levelParameters.world);
            levelAssets.Initialize(worldSettings);
            levelParameters.playlistName = worldSettings.playlistName;
            levelParameters.areas = GetAreas();

            segmentManager = new SegmentManager2(levelParameters, levelAssets);

            // The dictionaries survive Unload, so filling them only when empty stops a reload from
            // adding every band-aid a second time.
            if (segmentIndexToNullZoneBandaids.Count == 0)
            {
                InitializeBandAidDictionaries();
            }
            
            segmentViews = new LinkedList<SegmentView>();

            LoadingIndicator.SetProgress(0.6f);
            // Yields one frame so the loading indicator can show the new progress before view
            // generation starts.
            yield return null;

            yield return StartCoroutine(CreateNewViews(levelLoadedCallback));
            
            followPlayerComponent = SingletonManager.MainCamera.GetComponent<FollowPlayer>();

            GeneratePreventerWindAndResetCameraLimit();

            generatorThread = new BackgroundThread(System.Threading.ThreadPriority.Lowest);
            generatorThread.Start();
        }

        /// <summary>
        /// Assumes Load has run, since it stops generatorThread and walks segmentViews without null
        /// checks.
        /// </summary>
        public void Unload()
        {
            levelAssets.Unload();
            generatorThread.Stop();
            if (preventerWind != null)
            {
                GameObject.Destroy(preventerWind.gameObject);
                preventerWind = null;
            }

            if (multiSegmentObjects != null)
            {
                multiSegmentObjects.Clear();
                Destroy(multiSegmentObjects.gameObject);
                multiSegmentObjects = null;
            }

            DestroyExistingViews();

            loaded = false;
        }

        /// <summary>
        /// Creates a view for one index and links it after the current last view. Callers append
        /// the result to segmentViews themselves, after this returns. Generation runs synchronously
        /// when asked, outside play mode, or in editor debug; otherwise the model is built on the
        /// background thread.
        /// </summary>
        SegmentView GenerateSegmentView(int segmentIndex, bool immediately, float? lastVisiblePosition = null)
        {
            // Runs before the segment's model is fetched, letting the coin group manager react to
            // this index first.
            coinGroupManager.SegmentUpdated(segmentIndex);

            var segmentGameObject = new GameObject();
            segmentGameObject.name = string.Format("Segment {0}(waiting)", segmentIndex);
            var segmentView = segmentGameObject.AddComponent<SegmentView>();
            segmentView.Initialize(Prefabs, levelAssets.groundRendering, multiSegmentObjects);

            segmentView.model = segmentManager.SegmentModel(segmentIndex);

            if (immediately || !LevelManager.IsPlaying || (SingletonManager.debug && Application.isEditor))
            {
                segmentView.model.EnsureGenerated();

                // A segment ending at or before the visible limit only gets FinaliseGeneration,
                // and no event is raised. For example, a player at x 350 gives a limit of 168: a
                // segment whose LastX is 160 is finalised, while one at 192 gets the full update.
                if (lastVisiblePosition == null || lastVisiblePosition < segmentView.LastX)
                {
                    segmentView.UpdateModelImmediatelyWithoutYielding();
                    SegmentGenerated.SafeInvoke(segmentView.model);
                }
                else
                {
                    segmentView.FinaliseGeneration();
                }
            }
            else
            {
                if (generatorThread == null)
                {
                    Debug.LogError("Trying to generate level using a background thread without loading the level first. Things will fail.");
                }

                // Errors from earlier background jobs are collected and logged here on the calling
                // thread.
                var errors = generatorThread.GetErrors();
                if (!string.IsNullOrEmpty(errors))
                {
                    Debug.LogError(errors);
                }

                levelGenerationState = LevelGenerationState.LevelGeneration;

                // EnsureGenerated runs on the worker; afterCompletion then updates the view and
                // raises SegmentGenerated.
                Action function = segmentView.model.EnsureGenerated;
                Action afterCompletion = () =>
                {
                    segmentView.OnModelGenerated();
                    SegmentGenerated.SafeInvoke(segmentView.model);
                };

                generatorThread.Run(function, afterCompletion);
            }

            if (segmentViews.Count > 0)
            {
                // The previous tail gets its NextSegmentView link before the caller appends the
                // new view, which is why appending must come after this call.
                segmentViews.Last.Value.NextSegmentView = segmentView;
            }

            return segmentView;
        }

        /// <summary>
        /// Zoom band-aids are always indexed, while AntiCollectible and avoidable types are indexed
        /// only in Endless levels. Each one is listed under every segment its range x ± floatValue
        /// overlaps. For example, x 100 and radius 10 cover 90 to 110, which is floor(2.81) = 2
        /// through floor(3.43) = 3.
        /// </summary>
        void InitializeBandAidDictionaries()
        {
            Dictionary<int, List<BandAid>> bandAidDictionary;
            foreach (var bandAid in levelParameters.customizationData)
            {
                if (bandAid.type == BandAidType.Zoom)
                {
                    bandAidDictionary = segmentIndexToZoomBandAid;
                }
                //Used for null-zone situations
                else if (  (bandAid.type == BandAidType.AntiCollectible
                            || BandAid.IsAvoidable(bandAid.type))
                        && levelParameters.levelType == LevelType.Endless)                
                {
                    bandAidDictionary = segmentIndexToNullZoneBandaids;
                }
                else {
                    continue;
                }
                
                float minX, maxX;

                minX = bandAid.x - bandAid.data.floatValue;
                maxX = bandAid.x + bandAid.data.floatValue;
                
                // FloorToInt makes a range that starts below x 0 begin at index -1 or lower, e.g.
                // x 5 and radius 10 start at -5 / 32, which floors to -1.
                var minIndex = Mathf.FloorToInt(minX / 32f);
                var maxIndex = Mathf.FloorToInt(maxX / 32f);
                for (var i = minIndex; i <= maxIndex; i++)
                {
                    if (bandAidDictionary.ContainsKey(i))
                    {
                        bandAidDictionary[i].Add(bandAid);
                    }
                    else
                    {
                        bandAidDictionary.Add(i, new List<BandAid>());
                        bandAidDictionary[i].Add(bandAid);
                    }
                }
            }
        }
        
        /// <summary>
        /// The centre sits at the band-aid's x and its height above the ground at that x; the test
        /// is strict less-than. For example, ground 10 and height 5 put the centre at y 15, so a
        /// point 2 right and 1 up is about 2.24 away and falls inside the default radius of 3.
        /// </summary>
        public bool GetWithinAreaBandAid(Vector3 point, BandAid bandAid)
        {
            float bandAidX;
            bandAidX = bandAid.x;
            
            Vector2 pointBandAid;
            float distance;
            var bandPosY = segmentManager.GroundVertexAtX(bandAid.x);
            pointBandAid = new Vector2(bandAidX, bandPosY.point.y + bandAid.height);
            distance = bandAid.type == BandAidType.AntiCollectible
                    || bandAid.type == BandAidType.Zoom || bandAid.type == BandAidType.Wind ? bandAid.data.floatValue : NullZoneBandAidDefaultRadius;            
            // The Vector3 argument is converted to a Vector2 here, so its z is ignored.
            if (Vector2.Distance(point, pointBandAid) < distance)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Destroys views that end before lastVisibleX and are already generated, so segments still
        /// waiting on the background thread are kept.
        /// </summary>
        void RemoveOldSegments(float lastVisibleX)
        {
            var segmentNode = segmentViews.First;
            for (var i = 0; i < segmentViews.Count; i++)
            {
                // The next node is taken first because Remove detaches the current node and clears
                // its Next link.
                var nextNode = segmentNode.Next;

                if (segmentNode.Value.LastX < lastVisibleX && segmentNode.Value.IsGenerated())
                {
                    segmentNode.Value.SelfDestruct();
                    segmentViews.Remove(segmentNode);
                }

                segmentNode = nextNode;
            }
        }

        /// <summary>
        /// Appends consecutive indices until the last segment's LastX reaches the player x plus
        /// 150; jump mode makes them generate immediately. For example, a player at 300 with LastX
        /// 416 keeps adding segments until LastX is at least 450.
        /// </summary>
        void GenerateNewSegments() 
        {
            var checkedSegment = segmentViews.Last.Value;
            var lastX = checkedSegment.LastX;
            var lastPlayerX = SingletonManager.Player.transform.position.x;

            while (lastX < lastPlayerX + 150)
            {
                var newSegmentView = GenerateSegmentView(checkedSegment.index + 1, DebugManager.JumpMode);
                segmentViews.AddLast(newSegmentView);
                checkedSegment = newSegmentView;
                lastX = newSegmentView.LastX;

                // Every new segment hides the wind blocker; Update shows it again only while the
                // player is near the oldest segment.
                DisablePreventerWind();
            }
        }

        public void Update()
        {
            // Editor branch: it removes any object named Segments, rebuilds prefabs and the debug
            // drawing, and checks decorations every frame.
            if (!Application.isPlaying)
            {
                var inEditor = GameObject.Find("Segments");
                if (inEditor != null)
                {
                    DestroyImmediate(inEditor);
                }

                InitPrefabs();
                DebugDraw();
                CheckDecorations();

                OnValidate();
                return;
            }

            if (!loaded)
                return;

            if (!SingletonManager.Player)
                return;

            if (segmentViews == null || segmentViews.Count == 0)
            {
                if (SingletonManager.debug)
                {
                    Debug.LogWarning("LevelInstance.Update called but there are no segmentViews. This warning should be fixed at some point.");
                }
                return;
            }

            // Captured before RemoveOldSegments, so the wind placement below refers to the oldest
            // segment as it was at the start of this frame.
            var firstSegment = segmentViews.First.Value;
            var playerPosition = SingletonManager.Player.transform.position.x;

            RemoveOldSegments(GetLastVisibleX(playerPosition));
            GenerateNewSegments();

            // The wind is positioned only while the player is within 150 of the oldest segment's
            // end, e.g. with LastX 32 a player at 190 skips it and a player at 100 triggers it.
            if (playerPosition > firstSegment.LastX + 150) 
                return;

            var resetLimitPosition = firstSegment.transform.position + Vector3.right*32;
            EnablePreventerWindAndLimitCamera(resetLimitPosition);
        }
        
        /// <summary>
        /// Returns the x before which segments may be destroyed: 150 units of view plus one 32-unit
        /// segment of margin behind the player. For example, a player at 500 in an Endless level
        /// gives 318.
        /// </summary>
        public float GetLastVisibleX(float playerPosition)
        {
            switch (levelParameters.levelType)
            {
            //Progress with player
            case LevelType.Stunt:
            case LevelType.Racing:

                // When removeOldSegments is off, the limit is 0, so only segments ending before x
                // 0 can be removed.
                return levelParameters.removeOldSegments ? playerPosition - 150 - 32 : 0;

            //Level should remain unchanged from mission generation
            case LevelType.Tutorial:

                return this.LastCheckpointForTutorial(playerPosition, 32);

            default:
                return playerPosition - 150 - 32;
            }
        }
        
        /// <summary>
        /// Uses fixed tutorial checkpoints at x 150, 220, 390 and 560, each pulled back by the
        /// segment width, e.g. a player at 400 gives 390 - 32 = 358. The flag is cleared on every
        /// call and set only by the 220 checkpoint.
        /// </summary>
        private float LastCheckpointForTutorial(float playerPosition, float segmentWidth)
        {
            this.insideTunnelRewind = false;

            //End tunnel
            if (playerPosition > 560)
            {
                return 560 - segmentWidth;
            }
            
            //Holes & Slope
            if (playerPosition > 390)
            {
                return 390 - segmentWidth;
            }

            //Boost & Obstacles & Balloons
            if (playerPosition > 220 || this.segmentViews.Count > 0 && this.FirstSegment.FirstX > 150)
            {
                this.insideTunnelRewind = true;
                return 220 - segmentWidth;
            }
            
            //Start Tunnel
            if (playerPosition > 150)
            {
                // The start tunnel keeps two segments behind its checkpoint: 150 - 64 = 86.
                return 150 - segmentWidth * 2;
            }

            //Start
            return 0;
        }
        
        /// <summary>
        /// Editor-only check that logs a warning for each decoration without a sprite, giving the
        /// list index. Area decorations are checked only when the area overrides them, and their
        /// warning points at the area's GameObject.
        /// </summary>
        void CheckDecorations()
        {
            for (var index = 0; index < levelAssets.decorations.Count; index++)
            {
                var bg = levelAssets.decorations[index];
                if (bg.sprite == null)
                {
                    Debug.LogWarning("Decoration missing sprite (index: " + index + ")", this);
                }
            }
            
            for (var index = 0; index < levelAssets.frontPoolDecorations.Count; index++)
            {
                var bg = levelAssets.frontPoolDecorations[index];
                if (bg.sprite == null)
                {
                    Debug.LogWarning("Front pool decoration missing sprite (index: " + index + ")", this);
                }
            }
            
            for (var index = 0; index < levelAssets.backPoolDecorations.Count; index++)
            {
                var bg = levelAssets.backPoolDecorations[index];
                if (bg.sprite == null)
                {
                    Debug.LogWarning("Back pool decoration missing sprite (index: " + index + ")", this);
                }
            }
            
            foreach (var areaDefinition in GetAreas())
            {
                if (areaDefinition.areaDefinitionData.overrideDecorations)
                {
                    foreach (var decoration in areaDefinition.areaDefinitionData.decorations)
                    {
                        if (decoration.sprite == null)
                        {
                            Debug.LogWarning("Area decoration missing sprite (area: " + areaDefinition.name + ")", areaDefinition.gameObject);
                        }
                    }
                }
            }
        }

        #region Preventer wind
        
        void DisablePreventerWind()
        {
            if (preventerWind == null)
                return;

            preventerWind.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets the camera limit to 0 on every call but builds the wind only once, at the origin,
        /// rotated 90 degrees about Y. It needs Prefabs.windGenerator and followPlayerComponent to
        /// be set.
        /// </summary>
        void GeneratePreventerWindAndResetCameraLimit()
        {
            followPlayerComponent.minimumXPositionToLook = 0;

            if (preventerWind != null)
                return;

            preventerWind = ((GameObject)Instantiate(Prefabs.windGenerator, Vector3.zero, Quaternion.Euler(0, 90, 0))).GetComponent<Wind>();
            preventerWind.length = 15;
            preventerWind.width = 200;
            preventerWind.force = 100;
            preventerWind.stopperWind = true;
        }

        /// <summary>
        /// Moves the wind back by its length and up by half its width, then limits the camera to
        /// that x. For example, a first segment at the origin gives (32, 0); the wind moves to (17,
        /// 100), and the camera minimum becomes 17.
        /// </summary>
        public void EnablePreventerWindAndLimitCamera(Vector3 position)
        {
            if (preventerWind == null)
                return;

            position.x -= preventerWind.length;
            position.y += preventerWind.width / 2;
            preventerWind.transform.position = position;

            preventerWind.gameObject.SetActive(true);

            followPlayerComponent.minimumXPositionToLook = position.x;
        }
        
        #endregion preventer wind
        
        /// <summary>
        /// Runs only in the editor for non-Endless levels and needs segmentManager, which DebugDraw
        /// builds. It writes the finish x as the start x plus the truncated offset and sets y to
        /// the level's vertical position there. For example, start 10.7 and finish 200.4 give 200 -
        /// 10 = 190, so x becomes 200.
        /// </summary>
        public void UpdateFinishLine()
        {
            if (Application.isPlaying || levelParameters.levelType == LevelType.Endless)
            {
                return;
            }

            var startX = (int)levelParameters.playerPosition.x;
            var delta = (int)levelParameters.finishLine.x - startX;
            if (Mathf.Abs(delta - (levelParameters.finishLine.x - startX)) > 1
                || !levelParameters.finishLine.y.Equals(this.segmentManager.VerticalPositionAtX(delta + startX)))
            {
                levelParameters.finishLine.x = delta + startX;
                levelParameters.finishLine.y = this.segmentManager.VerticalPositionAtX(delta + startX);
            }
        }

        /// <summary>
        /// The first box is a tall, thin post (10 by 200) and the second a wide, flat bar (20 by
        /// 2), both centred on the finish line.
        /// </summary>
        public void DebugDrawFinishLine()
        {
            Color color = Color.red;
            DebugUtils.DrawBounds(new Bounds(levelParameters.finishLine, new Vector3(10, 200, 4)), color);
            DebugUtils.DrawBounds(new Bounds(levelParameters.finishLine, new Vector3(20, 2, 4)), color);
        }
        
        /// <summary>
        /// Rebuilds SegmentManager2 on every editor frame, then draws at most 100 segments from a
        /// start clamped to 0 through 500. For example, start 20 and end 300 draw indices 20 to
        /// 119; an end below the start draws none.
        /// </summary>
        void DebugDraw()
        {
            levelParameters.areas = GetAreas();
            this.segmentManager = new SegmentManager2(this.levelParameters, this.levelAssets);

            var startIndex = Mathf.Clamp(this.levelParameters.debugSegmentStart, 0, 500);
            var amount = Mathf.Min(this.levelParameters.debugSegmentEnd - startIndex, 100);
            var rangeCap = startIndex + amount;

            for (var i = startIndex; i < rangeCap; i++)
            {
                var segment = this.segmentManager.SegmentModel(i);
                segment.DebugDraw();
            }

            DebugDrawGrid();

            Vector3 playerPosition = InitialPlayerPosition();
            var playerPositionColor = new Color(1.0f, 0.5f, 0.5f);
            DebugUtils.DrawCross(playerPosition, playerPositionColor, 2.0f);
            Debug.DrawRay(playerPosition, Quaternion.Euler(0.0f, 0.0f, this.levelParameters.playerAngle) * Vector3.right * 5.0f, playerPositionColor);

            foreach (var area in levelParameters.areas)
            {
                area.DebugDraw();
            }

            if(levelParameters.levelType != LevelType.Endless)
            {
                DebugDrawFinishLine();
            }
        }

        void DebugDrawGrid()
        {
            var colorAlpha10 = new Color(1.0f, 1.0f, 1.0f, 0.1f);
            var colorAlpha30 = new Color(1.0f, 1.0f, 1.0f, 0.3f);

            for (var x = 0.0f; x <= 4000.0f; x += 100.0f)
            {
                // Lines at whole thousands (0, 1000, 2000 …) use the brighter 30% alpha.
                var color = Mathf.Approximately(x / 1000.0f, Mathf.Round(x / 1000.0f)) ? colorAlpha30 : colorAlpha10;
                var v = Vector3.right * x;
                Debug.DrawLine(v - Vector3.up * 500.0f, v + Vector3.up * 100.0f, color);
            }

            for (var y = -500.0f; y <= 100.0f; y += 100.0f)
            {
                var v = Vector3.up * y;
                Debug.DrawLine(v, v + Vector3.right * 4000.0f, colorAlpha10);
            }
        }

        #region Ground related logic

        /// <summary>
        /// Measures from the ground vertex at the position's x only, so it is a vertical-column
        /// distance, not the nearest ground anywhere.
        /// </summary>
        public float DistanceToGround(Vector3 position, bool includeIslands)
        {
            return this.segmentManager.GroundVertexAtX(position.x).DistanceTo(position);
        }

        public Vector2 GroundPoint(Vector2 position)
        {
            return this.segmentManager.GroundVertexAtX(position.x).point;
        }

        public Vector2 ClosestGroundNormal(Vector2 position, bool includeIslands)
        {
            return this.segmentManager.GroundVertexAtX(position.x).normal;
        }

        /// <summary>
        /// Bounds.min combines the lowest x and the lowest y of the range, so its x need not match
        /// where the lowest point lies.
        /// </summary>
        public Vector2 ApproximatelyLowestGroundPointInRange(float minX, float maxX)
        {
            var bounds = this.segmentManager.GetBoundsForRange(minX, maxX);
            return bounds.min;
        }

        #endregion ground related logic

        void OnEnable()
        {
            OnValidate();
        }

        void OnDisable()
        {
        }

        /// <summary>
        /// Rebuilds the views in place; because loaded stays true, CreateNewViews skips the load
        /// callback.
        /// </summary>
        void Restart()
        {
            if (!loaded)
                return;

            DestroyExistingViews();
            MiscUtils.ExecuteCoroutine(CreateNewViews(null));
        }

        /// <summary>
        /// Rebuilds per-load state: the event's subscribers, goal trackers, a new coin group
        /// manager and a new multi-segment container. It then builds ceil((player x + 150) / 32)
        /// segments synchronously, e.g. a player at 50 gives 6.25, rounded up to 7, indices 0 to 6.
        /// </summary>
        IEnumerator CreateNewViews(LevelLoadedCallback levelLoadedCallback)
        {
            SegmentGenerated = null;
            
            SingletonManager.StateManager.GoalManager.InitializeTrackers(this);
            
            coinGroupManager = new CoinGroupManager2();

            var multiSegmentObjectsGameObject = new GameObject("Multi-Segment Objects");
            multiSegmentObjects = multiSegmentObjectsGameObject.AddComponent<MultiSegmentObjects>();

            GeneratingInitialViews = true;
            int startCount = Mathf.CeilToInt((this.levelParameters.playerPosition.x + 150) / 32);

            for (int i = 0; i < startCount; i++)
            {
                // The limit does not depend on i, so every initial segment is clipped against the
                // same spawn-based value.
                float? lastVisiblePosition = null;

                float playerPosition = levelParameters.playerPosition.x;
                lastVisiblePosition = GetLastVisibleX(playerPosition);                
                
                // Ignore LastX clipping for tutorials as it should remain unchanged from mission generation
                if (levelParameters.levelType == LevelType.Tutorial)
                    lastVisiblePosition = null;

                var segmentView = GenerateSegmentView(i, true, lastVisiblePosition);
                segmentViews.AddLast(segmentView);

                float progress = i / (float)(startCount - 1);
                // Spreads the loading indicator over 0.6 to 0.8 across the initial segments.
                LoadingIndicator.SetProgress(0.6f + progress * 0.2f);

                yield return null;
            }

            GeneratingInitialViews = false;

            if (!loaded)
            {
                loaded = true;

                if (levelLoadedCallback != null) levelLoadedCallback();
            }
        }

        /// <summary>
        /// Destroys the views immediately rather than deferred, so CreateNewViews can rebuild them
        /// in the same frame.
        /// </summary>
        void DestroyExistingViews()
        {
            foreach (var view in segmentViews)
            {
                view.SelfDestructImmediately();
            }

            segmentViews.Clear();

            if (multiSegmentObjects != null)
            {
                Destroy(multiSegmentObjects.gameObject);
                multiSegmentObjects = null;
            }
        }

        internal Vector3 InitialPlayerPosition()
        {
            //Get a 3d coord of the ground point and add y offset of player position
            var pos = this.segmentManager.GroundVertexAtX(this.levelParameters.playerPosition.x).point + Vector2.up * this.levelParameters.playerPosition.y;
            return pos;
        }

        /// <summary>
        /// Places the respawn between the ground and ceiling at the spawn x: halfway normally, 15%
        /// up inside the tutorial tunnel. For example, ground 10 and ceiling 50 give 30, or 16 in
        /// the tunnel.
        /// </summary>
        internal Vector3 PlayerRespawnPosition()
        {
            var position = this.segmentManager.GroundVertexAtX(this.levelParameters.playerPosition.x).point;

            //Respawn position should be in the middle of bounds
            var bLerp = this.insideTunnelRewind ? 0.15f : 0.5f;
            var originY = position.y;
            var ceilingY = this.segmentManager.CeilingVertexAtX(position.x).point.y;
            position.y = Mathf.Lerp(originY, ceilingY, bLerp);

            return position;
        }

        /// <summary>
        /// Collects AreaDefinition components on this object and its active children, sorted by
        /// ascending sortOrder; Array.Sort is not stable, so areas with equal sortOrder have no
        /// fixed order.
        /// </summary>
        public List<AreaDefinition> GetAreas()
        {
            var areaDefinitions = GetComponentsInChildren<AreaDefinition>();

            Array.Sort(areaDefinitions, (a, b) => a.areaDefinitionData.sortOrder - b.areaDefinitionData.sortOrder);

            return new List<AreaDefinition>(areaDefinitions);
        }

        delegate void CollectibleCounter(SegmentModel2 segmentModel, List<int> counts);

        /// <summary>
        /// Five counters, one per path index, filled over segment indices floor(start / 32) through
        /// floor(end / 32) inclusive; the default range 0 to 1000 covers indices 0 to 31. Each
        /// requested model is created through the segment manager.
        /// </summary>
        List<int> CalculateDebugCollectibles(CollectibleCounter addCounts)
        {
            var counts = new List<int> { 0, 0, 0, 0, 0 };

            var firstIndex = Mathf.FloorToInt(debugCollectibleAmountStart / 32f);
            var onePastLastIndex = Mathf.FloorToInt(debugCollectibleAmountEnd / 32f);

            for (var i = firstIndex; i <= onePastLastIndex; i++)
            {
                addCounts(this.segmentManager.SegmentModel(i), counts);
            }

            return counts;
        }


        /// <summary>
        /// Counts keys whose provider x lies inside the debug range, including both ends, under
        /// their pathIndex, which must be 0 to 4 to fit the five counters.
        /// </summary>
        void GetKeyCountForSegment(SegmentModel2 segmentModel, List<int> counts)
        {   
            var allKeys = segmentModel.Get<KeyData>().keys;
            var keysInRange = allKeys.Where(key => key.providerPoint.position.x >= debugCollectibleAmountStart && key.providerPoint.position.x <= debugCollectibleAmountEnd);
            foreach (var key in keysInRange)
            {
                counts[key.pathIndex]++;
            }
        }

        /// <summary>
        /// Data saved with versionCode 0 gets its island ranges fixed once; stamping version 2
        /// afterwards keeps that from running again.
        /// </summary>
        public void OnValidate()
        {
            if (this.levelParameters.versionCode == 0)
            {
                this.levelParameters.islandParameters.FixRanges();
            }

            this.levelParameters.versionCode = 2;
        }

        /// <summary>
        /// Set while an export iterator runs and cleared only when it is enumerated to the end.
        /// </summary>
        public static LevelInstance LevelCurrentlyExportingMesh
        {
            get; private set;
        }
        
        public static int NumberOfSegmentsToExport { get; private set; }
        
        /// <summary>
        /// A lazy iterator: nothing happens until it is enumerated. It builds round(distance / 32)
        /// segments and writes their ground, island and ceiling meshes under one root, yielding
        /// progress from 0 to 1. For example, distance 1000 gives 31 segments with a step of 1/31.
        /// </summary>
        public IEnumerable<float> GenerateMeshForExport(float distance, Material material)
        {
            var root = new GameObject("GeneratedMesh");
            LevelCurrentlyExportingMesh = this;

            levelParameters.areas = GetAreas();
            var end = Mathf.RoundToInt(distance / 32);
            NumberOfSegmentsToExport = end;
            this.segmentManager = new SegmentManager2(this.levelParameters, this.levelAssets);

            var step = 1.0f / end;

            for (var i = 0; i < end; i++)
            {
                var segment = this.segmentManager.SegmentModel(i);
                segment.EnsureGenerated();

                ExportMesh(segment.Get<GroundMeshData>(), root, i, material);
                ExportMesh(segment.Get<IslandMeshData>(), root, i, material);
                ExportMesh(segment.Get<CeilingMeshData>(), root, i, material);

                yield return i * step;
            }

            LevelCurrentlyExportingMesh = null;
            NumberOfSegmentsToExport = 0;
            yield return 1.0f;
        }

        /// <summary>
        /// Same loop as GenerateMeshForExport, but it first prepares prefabs and world assets and
        /// creates a wall material instance for the duration, which is cleared at the end.
        /// </summary>
        public IEnumerable<float> GenerateMeshForDebugging(float distance, bool includeColliders)
        {
            var root = new GameObject("GeneratedDebugMesh");
            LevelCurrentlyExportingMesh = this;

            InitPrefabs();
            levelAssets.Initialize(commonSettings.GetWorldSettings(levelParameters.world));
            levelParameters.areas = GetAreas();
            var end = Mathf.RoundToInt(distance / 32);
            NumberOfSegmentsToExport = end;
            this.segmentManager = new SegmentManager2(this.levelParameters, this.levelAssets);
            var groundRendering = levelAssets.groundRendering;
            groundRendering.wallMaterialInstance = Instantiate(groundRendering.wallMaterial) as Material;

            var step = 1.0f / end;

            for (var i = 0; i < end; i++)
            {
                var segment = this.segmentManager.SegmentModel(i);
                segment.EnsureGenerated();

                ExportDebugMesh(segment.Get<GroundMeshData>(), root, i, false, includeColliders);
                ExportDebugMesh(segment.Get<IslandMeshData>(), root, i, true, includeColliders);
                ExportDebugMesh(segment.Get<CeilingMeshData>(), root, i, false, includeColliders);

                yield return i * step;
            }

            groundRendering.wallMaterialInstance = null;
            LevelCurrentlyExportingMesh = null;
            NumberOfSegmentsToExport = 0;
            yield return 1.0f;
        }

        /// <summary>
        /// Builds one object per shape through MeshHelpers; the optional thick colliders are named
        /// with the shape index and marked as island or not.
        /// </summary>
        private void ExportDebugMesh(MeshData meshData, GameObject root, int segmentIndex, bool isIsland, bool includeColliders)
        {
            var meshName = meshData.GetType().Name + "_" + segmentIndex;
            var shapeIndex = 0;
            foreach (var shape in meshData.shapes)
            {
                GameObject shapeGameObject;
                MeshHelpers.ShapeFromPoints(root, meshName, shape, levelAssets.groundRendering, out shapeGameObject);
                if (includeColliders)
                {
                    MiscUtils.ExecuteCoroutine(MeshHelpers.AssignThickCollisionMesh(
                        meshName + "_" + shapeIndex, shape.wall, shapeGameObject, isIsland));
                }
                shapeIndex += 1;
            }
        }

        /// <summary>
        /// Creates one child per shape from the surface data, positioned at the shape origin; all
        /// children from one segment share the same name.
        /// </summary>
        void ExportMesh(MeshData meshData, GameObject root, int segmentIndex, Material material)
        {
            foreach (var shape in meshData.shapes)
            {
                var child = new GameObject(meshData.GetType().Name + "_" + segmentIndex);
                child.transform.parent = root.transform;

                var meshFilter = child.AddComponent<MeshFilter>();
                var renderer = child.AddComponent<MeshRenderer>();

                renderer.sharedMaterial = material;

                var mesh = new Mesh();
                // Vertices are set before triangles because Unity rejects triangle indices that
                // point past the current vertex count.
                mesh.vertices = shape.surface.vertices;
                mesh.triangles = shape.surface.triangles;

                meshFilter.mesh = mesh;
                child.transform.localPosition = shape.surface.origo;
            }
        }

        /// <summary>
        /// Builds a fresh manager and requests CheckpointData for the first 400 segments (x 0 to
        /// 12800) so each one's checkpoint data is produced.
        /// </summary>
        public void GenerateCheckpoints()
        {
            levelParameters.areas = GetAreas();
            this.segmentManager = new SegmentManager2(this.levelParameters, this.levelAssets);
            for (var i = 0; i < 400; i++)
            {
                var segment = this.segmentManager.SegmentModel(i);
                segment.Get<CheckpointData>();
            }
        }        

        public void CollectKey(int keyId)
        {
            this.collectedKeyIds.Add(keyId);
        }

        /// <summary>
        /// Looks up the active mission by this level's identifier.
        /// </summary>
        public LevelMissionDefinition GetActiveMission()
        {
            return LevelManager.GetActiveLevelMission(levelParameters.Identifier);
        }
    }
}
