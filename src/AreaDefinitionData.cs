/*
 * Holds one area's generation settings as serializable fields and resolves each item kind's
 * parameters against a LevelParameters the caller passes in. Each getter checks its override flag
 * and returns either the area's own field or the matching level field, so both the area's object
 * and the level's field need to be filled. Ice cubes and pillars have no flag and no level lookup.
 */
using System.Collections.Generic;
using Generation;
using Generation.Decorations;

// The part of an area definition that generation reads: its length, order, ground generators, decorations,
// cave and wind settings, and per item kind either the level's parameters or, when overridden, the area's own.
[System.Serializable]
public partial class AreaDefinitionData
{
    public int sortOrder;
    /// <summary>
    /// Built from 1 and 4 at construction; a serialized value replaces it when the area is loaded.
    /// </summary>
    public Range lengthInSegments = new Range(1, 4);
    public List<GeneratorDefinition> generators = new List<GeneratorDefinition>();
    /// <summary>
    /// No getter here reads this flag, so code that uses decorations must check it itself.
    /// </summary>
    public bool overrideDecorations;
    public List<DecorationAsset> decorations = new List<DecorationAsset>();
    public CeilingParameters ceilingParameters = new CeilingParameters();
    public WindParameters windParameters = new WindParameters();
    /// <summary>
    /// The initializer also creates the nested movableParameters, so a newly constructed area
    /// starts with it set; the pillar and black hole fields do the same.
    /// </summary>
    public IceCubeParameters iceCubeObstacleParameters = new IceCubeParameters { movableParameters = new MovableHazardParameters() };
    public PillarParameters pillarParameters = new PillarParameters { movableParameters = new MovableHazardParameters() };

    /// <summary>
    /// Every override flag defaults to false, so a new area uses the level's values until the flag
    /// is set; the field after each flag is kept even while unused.
    /// </summary>
    public bool overrideAirbombs;
    public AirbombParameters airbombs = new AirbombParameters();
    public bool overrideBalloons;
    public BalloonParameters balloons = new BalloonParameters();
    public bool overrideBlackHoles;
    public BlackHoleParameters blackHoles = new BlackHoleParameters { movableParameters = new MovableHazardParameters() };
    public bool overrideBoosts;
    public BoostParameters boosts = new BoostParameters();
    public bool overrideCoins;
    public CoinParameters coins = new CoinParameters();
    public bool overrideEnergy;
    public EnergyParameters energy = new EnergyParameters();
    public bool overrideIslandCoins;
    public CoinParameters islandCoins = new CoinParameters();
    public bool overrideKeys;
    public KeyParameters keys = new KeyParameters();
    public bool overridePoisonSprayers;
    public PoisonSprayerParameters poisonSprayers = new PoisonSprayerParameters();
    public bool overrideRollingHazards;
    public RollingHazardParameters rollingHazards = new RollingHazardParameters();
    public bool overrideShields;
    public ShieldParameters shields = new ShieldParameters();
    public bool overrideSlowMotions;
    public SlowMotionParameters slowMotions = new SlowMotionParameters();
    public bool overrideSuperMagnets;
    public SuperMagnetParameters superMagnets = new SuperMagnetParameters();
    public bool overrideTeleports;
    public TeleportParameters teleports = new TeleportParameters();

    /// <summary>
    /// The level is only read when the flag is false, so a null level throws only for kinds that
    /// are not overridden.
    /// </summary>
    public AirbombParameters GetAirbombParameters(LevelParameters level) { return overrideAirbombs ? airbombs : level.airbombParameters; }
    public BalloonParameters GetBalloonParameters(LevelParameters level) { return overrideBalloons ? balloons : level.balloonParameters; }
    public BlackHoleParameters GetBlackHoleParameters(LevelParameters level) { return overrideBlackHoles ? blackHoles : level.blackHoleParameters; }
    public BoostParameters GetBoostParameters(LevelParameters level) { return overrideBoosts ? boosts : level.boostParameters; }
    /// <summary>
    /// Ground coins and island coins share CoinParameters but fall back to different level fields,
    /// groundCoinParameters here and islandCoinParameters below.
    /// </summary>
    public CoinParameters GetCoinParameters(LevelParameters level) { return overrideCoins ? coins : level.groundCoinParameters; }
    public EnergyParameters GetEnergyParameters(LevelParameters level) { return overrideEnergy ? energy : level.energyParameters; }
    public CoinParameters GetIslandCoinParameters(LevelParameters level) { return overrideIslandCoins ? islandCoins : level.islandCoinParameters; }
    public KeyParameters GetKeyParameters(LevelParameters level) { return overrideKeys ? keys : level.keyParameters; }
    public PoisonSprayerParameters GetPoisonSprayerParameters(LevelParameters level) { return overridePoisonSprayers ? poisonSprayers : level.poisonSprayerParameters; }
    /// <summary>
    /// The level field used here is bushParameters, not a field named after rolling hazards.
    /// </summary>
    public RollingHazardParameters GetRollingHazardParameters(LevelParameters level) { return overrideRollingHazards ? rollingHazards : level.bushParameters; }
    public ShieldParameters GetShieldParameters(LevelParameters level) { return overrideShields ? shields : level.shieldParameters; }
    public SlowMotionParameters GetSlowMotionParameters(LevelParameters level) { return overrideSlowMotions ? slowMotions : level.slowMotionParameters; }
    public SuperMagnetParameters GetSuperMagnetParameters(LevelParameters level) { return overrideSuperMagnets ? superMagnets : level.superMagnetParameters; }
    public TeleportParameters GetTeleportParameters(LevelParameters level) { return overrideTeleports ? teleports : level.teleportParameters; }
    /// <summary>
    /// Returns the area's own object unconditionally and leaves level unused, so level values never
    /// apply to ice cubes or pillars.
    /// </summary>
    public IceCubeParameters GetIceCubeObstacleParameters(LevelParameters level) { return iceCubeObstacleParameters; }
    public PillarParameters GetPillarParameters(LevelParameters level) { return pillarParameters; }
}
