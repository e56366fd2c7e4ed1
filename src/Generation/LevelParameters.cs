/*
 * Stores the serialized settings of one generated level: start pose, seed, world and type,
 * mission, checkpoint data, hand-placed ground and islands, customization entries, and one
 * parameter block per collectible or hazard kind. Levels are laid out along x in segments of fixed
 * width, and the static helpers map a segment index to its x range. Each save made outside play
 * mode and outside a build stamps a new version, which becomes part of the level's identifier.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
[Serializable]
public class LevelParameters : ISerializationCallbackReceiver
{
    /// <summary>
    /// Segment width in world units. FirstXAtSegment and LastXAtSegment use 32 as a literal, so
    /// changing this constant alone does not move segment bounds.
    /// </summary>
    public const float SegmentWidth = 32f;
    public const float Resolution = 0.5f;
    public const float SegmentGenerationMargin = 150f;
    [HideInInspector]
    public int version;
    public float playerAngle;
    public float testStartDistance;
    public bool boostingStart;
    public float maximumAltitude;
    public int seed;
    public bool stuntLevelDebugMode;
    [HideInInspector]
    [Range(0.0f, 1f)]
    public float checkpointDescentFactor;
    [Range(0.0f, 3f)]
    [HideInInspector]
    public float checkpointAscentFactor;
    [Range(0.0f, 1f)]
    [HideInInspector]
    public float checkpointWindFactor;
    [HideInInspector]
    public bool useCustomGround;
    [HideInInspector]
    public bool useCustomIslands;
    private HashSet<BandAidType> activeBandAidTypeCache;
    [HideInInspector]
    public Vector2 finishLine;
    [HideInInspector]
    public float finishLineOffset;
    public Vector2 playerPosition = new Vector2(0.0f, 35f);
    public float collectibleStartDistance = 30f;
    public World world;
    public LevelType levelType;
    public bool removeOldSegments;
    public LevelMissionDefinition mission;
    [HideInInspector]
    public int versionCode;
    [NonSerialized]
    public string playlistName;
    [HideInInspector]
    public List<int> checkpointPositions = new List<int>();
    [NonSerialized]
    public List<int> generatedCheckpointPositions = new List<int>();
    [HideInInspector]
    public List<BandAid> customizationData = new List<BandAid>();
    [HideInInspector]
    public PointList customGround = new PointList();
    [HideInInspector]
    public List<PointList> customIslands = new List<PointList>();
    [HideInInspector]
    public CollectibleParameters collectibleParameters = new CollectibleParameters();
    [HideInInspector]
    public CoinParameters groundCoinParameters = new CoinParameters();
    [HideInInspector]
    public BalloonParameters balloonParameters = new BalloonParameters();
    [HideInInspector]
    public CoinParameters islandCoinParameters = new CoinParameters();
    [HideInInspector]
    public EnergyParameters energyParameters = new EnergyParameters();
    [HideInInspector]
    public KeyParameters keyParameters = new KeyParameters();
    [HideInInspector]
    public BoostParameters boostParameters = new BoostParameters();
    [HideInInspector]
    public ShieldParameters shieldParameters = new ShieldParameters();
    [HideInInspector]
    public SlowMotionParameters slowMotionParameters = new SlowMotionParameters();
    [HideInInspector]
    public SuperMagnetParameters superMagnetParameters = new SuperMagnetParameters();
    [HideInInspector]
    public TeleportParameters teleportParameters = new TeleportParameters();
    [HideInInspector]
    public DecorationParameters decorationParameters = new DecorationParameters();
    [HideInInspector]
    public IslandParameters islandParameters = new IslandParameters();
    [HideInInspector]
    public AirbombParameters airbombParameters = new AirbombParameters();
    [HideInInspector]
    public PoisonSprayerParameters poisonSprayerParameters = new PoisonSprayerParameters();
    [HideInInspector]
    public RollingHazardParameters bushParameters = new RollingHazardParameters();
    [HideInInspector]
    public BlackHoleParameters blackHoleParameters = new BlackHoleParameters();
    [NonSerialized]
    public string levelName = string.Empty;
    public bool generateKeys = true;

    public static bool ProjectIsBuilding = false;

    public int debugSegmentStart { get; set; }
    public int debugSegmentEnd { get; set; }

    public List<AreaDefinition> areas { get; internal set; }

    /// <summary>
    /// Built fresh on each read from name, version, type and world. The save-time version stamp is
    /// therefore part of what LevelManager compares when deciding whether to reuse the loaded
    /// level.
    /// </summary>
    public LevelIdentifier Identifier
    {
        get
        {
            return new LevelIdentifier(levelName, version, levelType, world);
        }
    }

    /// <summary>
    /// Left edge of a segment in world x. For example, segment 2 starts at 2 * 32 = 64.
    /// </summary>
    public static float FirstXAtSegment(int segmentIndex)
    {
        return segmentIndex * 32f;
    }

    /// <summary>
    /// Right edge, equal to the next segment's left edge. For example, segment 2 ends at 3 * 32 =
    /// 96, which is where segment 3 starts.
    /// </summary>
    public static float LastXAtSegment(int segmentIndex)
    {
        return (segmentIndex + 1) * 32f;
    }

    /// <summary>
    /// Answers from a set of types built once, on the first call, from customizationData as it is
    /// at that moment. Duplicate types collapse into one entry.
    /// </summary>
    public bool ContainsBandAid(BandAidType type)
    {
        if (activeBandAidTypeCache == null)
        {
            activeBandAidTypeCache = new HashSet<BandAidType>();
            foreach (BandAid bandAid in customizationData)
                activeBandAidTypeCache.Add(bandAid.type);
        }
        return activeBandAidTypeCache.Contains(type);
    }

    public void OnBeforeSerialize()
    {
        // Keeps the stamp fixed while the game runs (LevelManager.Start sets IsPlaying) and while
        // a build serializes assets, so only editor saves change it.
        if (LevelManager.IsPlaying || LevelParameters.ProjectIsBuilding)
            return;
        // Stamps the absolute number of whole seconds between now and a fixed reference date; the
        // cast drops the fractional part.
        version = (int) (DateTime.Now - new DateTime(2015, 1, 1)).Duration().TotalSeconds;
    }

    public void OnAfterDeserialize()
    {
    }
}

[Serializable]
public class PointList
{
    public List<Vector2> points = new List<Vector2>();
}
}
