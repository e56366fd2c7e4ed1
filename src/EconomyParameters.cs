/*
 * Holds the game's tunable economy values: refill and reward amounts, star requirements, and
 * per-bird and per-world price and reward lists. It is a Unity ScriptableObject that can be
 * overridden from JSON. UpdateConfiguration keeps a server JSON object in ServerOverrides and
 * passes it to Deserialize, which hands each scalar to SerializationUtils by key. Deserialize then
 * merges per-bird and per-world JSON entries into list items already present, matched by bird type
 * or world. Lookups scan the lists in order and take the first match. Upgrade prices come from two
 * IUpgradeableAttribute curves, and RoundToNice snaps derived prices and rewards to multiples of
 * 5, 25 or 50.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// This is an entry point to all variations that can be reached for a user
/// based on economic experimentation.
/// 
/// WARNING : Do not rename this class (static instance dependency in
/// LevelManager)
/// </summary>
public class EconomyParameters : ScriptableObject, ISerializeJSON<EconomyParameters>
{
    /* This continues fixed, doesn't change with experiment. Goal is to avoid
     * the rewards display grid from having odd numbers.
     */
    public int fullWingRefillPrice = 5;
    public int numberOfWingsRewarded = 2;
    public int facebookReward = 5;
    public int bigCoinsValue = 25;
    
    // In coins
    public int coinPayoutBase;
    /// <summary>
    /// coinPayoutBase above has no initializer, so it is 0 unless the asset or Deserialize sets it;
    /// the three coin payout values are only stored and serialized in this class.
    /// </summary>
    public int coinPayoutIncrement = 50;
    public int coinPayoutCap = 1000;
    
    /// <summary>
    /// Being static, this value is shared by every instance and is not saved in the
    /// ScriptableObject asset; Deserialize on any instance overwrites it, and SerializeDiff writes
    /// it back out.
    /// </summary>
    static public float starsRequiredPerPreviousLevel = 2.33f;
    
    // props to parameters of GetStarRequired
    static private int missedStarsAllowedInitially = 5;
    /// <summary>
    /// Both bounds default to 5, so the Lerp in GetStarsRequired gives 5 missed stars at every
    /// level until JSON changes one of them.
    /// </summary>
    static private int missedStarsAllowedFinally = 5;
    
    /// <summary>
    /// Deserialize only merges into entries already in these lists and never adds or removes any;
    /// if two entries share a bird type or world, lookups return the first.
    /// </summary>
    public List<BirdEconomyParameters> birdParameters;
    public List<LevelEconomyParameters> levelParameters;

    /// <summary>
    /// Holds the last non-empty JSON passed to UpdateConfiguration, and becomes null after an empty
    /// one; only this class can set it.
    /// </summary>
    public JSONObject ServerOverrides { get; private set; }

    /// <summary>
    /// Returns the endless level price of the first world entry whose world equals levelId.world;
    /// -1 stands for no matching entry.
    /// </summary>
    public int GetEndlessLevelPrice(LevelIdentifier levelId)
    {
        foreach (LevelEconomyParameters levelParams in levelParameters)
        {
            if (levelParams.world == levelId.world)
            {
                return levelParams.priceEndlessLevel;
            }
        }
        return -1;
    }

    /// <summary>
    /// Same first-match scan as GetEndlessLevelPrice, returning the instant-unlock key price or -1
    /// when no entry has this world.
    /// </summary>
    public int GetWorldInstantUnlockKeyPrice(Generation.World world)
    {
        foreach (LevelEconomyParameters levelParams in levelParameters)
        {
            if (levelParams.world == world)
            {
                return levelParams.keyPriceToUnlockInstantly;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the entry itself rather than a copy of its values, so callers that change it change
    /// this asset's data; null means no entry for the world.
    /// </summary>
    public LevelEconomyParameters GetWorldEconomyParams(Generation.World world)
    {
        foreach (LevelEconomyParameters levelParams in levelParameters)
        {
            if (levelParams.world == world)
            {
                return levelParams;
            }
        }
        return null;
    }

    /// <summary>
    /// First entry with this bird type, or null; the caller must handle null before asking it for
    /// attribute curves.
    /// </summary>
    public BirdEconomyParameters GetBirdEconomyParams(BirdType birdType)
    {
        foreach (BirdEconomyParameters birdParams in birdParameters)
        {
            if (birdParams.birdType == birdType)
            {
                return birdParams;
            }
        }
        return null;
    }

    /// <summary>
    /// Picks the cheapest still-locked bird whose price lies in (keysMin, keysMax], with the lower
    /// bound excluded. For example, with keysMin 10, keysMax 30 and locked birds priced 10, 20 and
    /// 25, the bird at 10 is skipped and the one at 20 wins. Because the comparison is a strict
    /// &lt;, a tie keeps the earlier list entry. BirdType.Undefined is returned when nothing
    /// qualifies.
    /// </summary>
    internal BirdType NewUnlockableBirdTypeWithLowerPrice(GameProgress progress, int keysMin, int keysMax)
    {
        BirdType cheapestBirdType = BirdType.Undefined;
        int lowestPrice = int.MaxValue;
        foreach (BirdEconomyParameters birdParams in birdParameters)
        {
            if (birdParams.birdPrice > keysMin && birdParams.birdPrice <= keysMax && birdParams.birdPrice < lowestPrice && progress.IsBirdLocked(birdParams.birdType))
            {
                lowestPrice = birdParams.birdPrice;
                cheapestBirdType = birdParams.birdType;
            }
        }
        return cheapestBirdType;
    }

    /// <summary>
    /// Works like the bird search but on coin prices of endless levels that are not yet unlocked,
    /// returning the level name or string.Empty when none fits (coinsMin, coinsMax].
    /// </summary>
    internal string NewUnlockableEndlessLevelNameWithLowerPrice(GameProgress progress, int coinsMin, int coinsMax)
    {
        string cheapestLevelName = string.Empty;
        int lowestPrice = int.MaxValue;
        foreach (LevelEconomyParameters levelParams in levelParameters)
        {
            LevelIdentifier endlessLevelId = LevelManager.GetEndlessLevelIdentifier(levelParams.world);
            if (levelParams.priceEndlessLevel > coinsMin && levelParams.priceEndlessLevel <= coinsMax && levelParams.priceEndlessLevel < lowestPrice && !progress.IsLevelUnlocked(endlessLevelId))
            {
                // A world equal to the enum's default value skips the reveal check; every other
                // world's endless level must already have been revealed while locked to be
                // offered.
                if (endlessLevelId.world == default(Generation.World) || progress.LockedLevelHasBeenRevealed(endlessLevelId))
                {
                    lowestPrice = levelParams.priceEndlessLevel;
                    cheapestLevelName = endlessLevelId.levelName;
                }
            }
        }
        return cheapestLevelName;
    }

    /// <summary>
    /// Finds the endless level with the lowest XP requirement at or below xpLevel that has not yet
    /// been revealed; null when none fits, and the earlier entry wins on equal requirements.
    /// </summary>
    internal LevelIdentifier GetNewEndlessLevelWithLowerXpRequirement(GameProgress progress, int xpLevel)
    {
        LevelIdentifier newLevelId = null;
        int lowestXpLevel = int.MaxValue;
        foreach (LevelEconomyParameters levelParams in levelParameters)
        {
            LevelIdentifier endlessLevelId = LevelManager.GetEndlessLevelIdentifier(levelParams.world);
            if (levelParams.xpLevelToUnlockEndlessLevel <= xpLevel && levelParams.xpLevelToUnlockEndlessLevel < lowestXpLevel && !progress.LockedLevelHasBeenRevealed(endlessLevelId))
            {
                lowestXpLevel = levelParams.xpLevelToUnlockEndlessLevel;
                newLevelId = endlessLevelId;
            }
        }
        return newLevelId;
    }

    /// <summary>
    /// Upgrade levels are 1-based, running from 1 to GetMaxLevel(), and both implementations return
    /// -1 for a level outside that range.
    /// </summary>
    public interface IUpgradeableAttribute
    {
        int GetPrice(int upgradeLevel);
        int GetMaxLevel();
    }

    [System.Serializable]
    public class IncrementalUpgradeableAttribute : IUpgradeableAttribute, ISerializeJSON<IncrementalUpgradeableAttribute>
    {
        public int upgradeCount = 10;
        public int startingPrice = 10;
        public int firstIncrement = 10;
        public int cumulativeIncrement = 20;
        public IncrementalUpgradeableAttribute (JSONObject jsonObject)
        {
            Deserialize(jsonObject);
        }

        public int GetMaxLevel(){
            return upgradeCount;
        }

        /// <summary>
        /// Each step adds an increment that itself grows by cumulativeIncrement. With the defaults
        /// 10, 10 and 20, levels 1 to 4 cost 10, 20, 60 and 110. Unlike the linear curve, the
        /// result is not passed through RoundToNice.
        /// </summary>
        public int GetPrice(int upgradeLevel) {
            if (upgradeLevel <= 0 || upgradeLevel > upgradeCount) {
                return -1;
            }
            int price = startingPrice;
            int increment = firstIncrement;
            for (int i = 1; i < upgradeLevel; ++i) {
                price += increment;
                increment += cumulativeIncrement;
            }
            return price;
        }

        /// <summary>
        /// All four keys are read unconditionally, so a JSON object replaces every value, including
        /// the field initializers, when called from the constructor.
        /// </summary>
        public void Deserialize(JSONObject jsonObject)
        {
            upgradeCount = (int)jsonObject.GetField("upgradeCount").n;
            startingPrice = (int)jsonObject.GetField("startingPrice").n;
            firstIncrement = (int)jsonObject.GetField("firstIncrement").n;
            cumulativeIncrement = (int)jsonObject.GetField("cumulativeIncrement").n;
        }

        public JSONObject Serialize()
        {
            return SerializeDiff(null);
        }

        /// <summary>
        /// Writes the same four keys that Deserialize reads, so the output can be fed straight back
        /// into the constructor.
        /// </summary>
        public JSONObject SerializeDiff(IncrementalUpgradeableAttribute reference)
        {
            JSONObject json = new JSONObject();
            json.AddField("upgradeCount", upgradeCount);
            json.AddField("startingPrice", startingPrice);
            json.AddField("firstIncrement", firstIncrement);
            json.AddField("cumulativeIncrement", cumulativeIncrement);
            return json;
        }
    }

    [System.Serializable]
    public class LinearUpgradeableAttribute : IUpgradeableAttribute, ISerializeJSON<LinearUpgradeableAttribute>
    {
        public int upgradeCount;
        public List<int> pricePoints;
        /// <summary>
        /// The defaults are set before Deserialize so that JSON without a pricePoints array leaves
        /// a usable curve running from 50 to 1000.
        /// </summary>
        public LinearUpgradeableAttribute (JSONObject jsonObject)
        {
            upgradeCount = 10;
            pricePoints = new List<int> {50, 1000};
            Deserialize(jsonObject);
        }

        public int GetMaxLevel(){
            return upgradeCount;
        }

        /// <summary>
        /// Maps the level to t = (level-1)/(upgradeCount-1), splits [0,1] into equal segments
        /// between consecutive price points, interpolates inside the segment that holds t, and
        /// rounds the result. With the defaults (10 levels, points 50 and 1000), level 5 gives t =
        /// 4/9, which yields 472.2 and then 475 after rounding to 25. Level 1 gives 50 and level 10
        /// gives 1000.
        /// </summary>
        public int GetPrice(int upgradeLevel)
        {
            if (upgradeLevel <= 0 || upgradeLevel > upgradeCount || pricePoints.Count <= 0)
            {
                return -1;
            }
            // Percentage in the upgrade levels 
            float percentageInUpgradeLevels = (upgradeLevel - 1.0f)/(upgradeCount - 1.0f);
            int pricePointCount = pricePoints.Count;
            float percentageInPricePoints = 1.0f/(pricePointCount-1);
            int previousPricePoint = pricePoints[0];
            for (int i = 1; i < pricePointCount; ++i)
            {
                // When t lies past this segment's end, the segment's end becomes the next start
                // and the loop moves on. A t exactly on a boundary stays in the earlier segment
                // with a lerp factor of 1. For example, with three points, t = 0.5 returns
                // pricePoints[1].
                if (percentageInUpgradeLevels > i*percentageInPricePoints)
                {
                    previousPricePoint = pricePoints[i];
                    continue;
                }
                return RoundToNice(Mathf.Lerp(
                    previousPricePoint, 
                    pricePoints[i], 
                    (percentageInUpgradeLevels - (i-1)*percentageInPricePoints)/percentageInPricePoints));
            }
            // Reached when the loop does not run, as with a single price point.
            return -1;
        }

        public void Deserialize(JSONObject jsonObject)
        {
            upgradeCount = (int)jsonObject.GetField("upgradeCount").n;
            // We store the price points inline if and only if we want to
            // override the data stored by default on the device.
            JSONObject pricePointField = jsonObject.GetField("pricePoints");
            if (pricePointField.IsNull)
            {
                return;
            }
            // A present array replaces the whole list rather than merging by index.
            pricePoints = new List<int>();
            foreach(JSONObject jsonPricePoint in pricePointField.list) {
                pricePoints.Add((int)jsonPricePoint.n);
            }
        }

        public JSONObject Serialize()
        {
            return SerializeDiff(null);
        }

        /// <summary>
        /// Always writes pricePoints, so reading this output back replaces whatever list the device
        /// holds.
        /// </summary>
        public JSONObject SerializeDiff(LinearUpgradeableAttribute reference)
        {
            JSONObject json = new JSONObject();
            json.AddField("upgradeCount", upgradeCount);
            JSONObject jsonPricePoints = JSONObject.arr;
            foreach(int pricePoint in pricePoints)
            {
                jsonPricePoints.Add(pricePoint);
            }
            json.AddField("pricePoints", jsonPricePoints);
            return json;
        }
    }

    [System.Serializable]
    public class BirdEconomyParameters : ISerializeJSON<BirdEconomyParameters>
    {
        public BirdType birdType = BirdType.Undefined;

        public int birdPrice = 5;

        public LinearUpgradeableAttribute basicParameter;

        public IncrementalUpgradeableAttribute specialityParameter;

        public BirdEconomyParameters(JSONObject jsonObject)
        {
            Deserialize(jsonObject);
        }

        /// <summary>
        /// The four basic attributes share one linear curve, while Speciality uses the incremental
        /// curve. Any other value, or a curve that was never set, gives null.
        /// </summary>
        public IUpgradeableAttribute GetAttributeParams(BirdAttribute upgradeType)
        {
            switch(upgradeType)
            {
            case BirdAttribute.Rotation:
            case BirdAttribute.Speed:
            case BirdAttribute.Energy:
            case BirdAttribute.Magnetism:
                return basicParameter;
            case BirdAttribute.Speciality:
                return specialityParameter;
            }
            return null;
        }

        /// <summary>
        /// birdType is passed by ref, so it keeps its current value unless StoreEnumIfValid writes
        /// it; the remaining fields go through Merge.
        /// </summary>
        public void Deserialize(JSONObject jsonObject)
        {
            SerializationUtils.StoreEnumIfValid<BirdType>(jsonObject.GetField("birdType"), ref birdType);
            Merge(jsonObject);
        }

        public JSONObject Serialize()
        {
            return SerializeDiff(null);
        }

        public JSONObject SerializeDiff(BirdEconomyParameters reference)
        {
            JSONObject json = new JSONObject();
            json.AddField("birdType", birdType.ToString());
            json.AddField("birdPrice", birdPrice);
            if (basicParameter != null)
            {
                json.AddField("basicParameter", basicParameter.Serialize());
            }
            if (specialityParameter != null)
            {
                json.AddField("specialityParameter", specialityParameter.Serialize());
            }
            return json;
        }

        /// <summary>
        /// Each attribute object is updated in place when it exists and created when it does not,
        /// and a missing key leaves it untouched. Updating in place lets a linear curve keep its
        /// price points when the JSON omits them.
        /// </summary>
        public void Merge(JSONObject jsonObject)
        {
            SerializationUtils.ReadIfExists(
                jsonObject,
                ref birdPrice,
                "birdPrice");
            if (jsonObject.HasField("basicParameter")) {
                if (basicParameter != null) {
                    basicParameter.Deserialize(jsonObject.GetField("basicParameter"));
                } else {
                    basicParameter = new LinearUpgradeableAttribute(jsonObject.GetField("basicParameter"));
                }
            }
            if (jsonObject.HasField("specialityParameter")) {
                if (specialityParameter != null) {
                    specialityParameter.Deserialize(jsonObject.GetField("specialityParameter"));
                } else {
                    specialityParameter = new IncrementalUpgradeableAttribute(jsonObject.GetField("specialityParameter"));
                }
            }
        }
    }

    [Serializable]
    public class LevelEconomyParameters : ISerializeJSON<LevelEconomyParameters>
    {
        /// <summary>
        /// StarReward uses this to scale rewards, doubling the amount for Experience and leaving it
        /// unchanged for Coins.
        /// </summary>
        private enum RewardType
        {
            Experience,
            Coins
        }

        /// <summary>
        /// Key for every world lookup in the outer class and for matching JSON entries in its
        /// Deserialize.
        /// </summary>
        public Generation.World world;

        public int priceEndlessLevel = 10;
        public int xpLevelToUnlockEndlessLevel = 0;
        public int keyPriceToUnlockInstantly = 50;

        // Target settings
        [Header("Distance Targets")]
        public float initialTargetDistance;
        public float targetIncreaseDistance;

        // Award settings
        [Header("Stunt Stars Rewards")]
        public int firstReward = 50;
        public int rewardIncrease = 25;

        public LevelEconomyParameters(JSONObject jsonObject)
        {
            Deserialize(jsonObject);
        }

        public int GetXpRewardForStuntStars(int starIndex, LevelUnlockRequirements unlockRequirements)
        {
            return StarReward(starIndex, unlockRequirements, RewardType.Experience);
        }

        /// <summary>
        /// The level's base is firstReward + previousStuntLevelNumber * rewardIncrease, and stars
        /// 1, 2 and 3 take 20%, 30% and 50% of it. Any other starIndex gives 0. For example, with
        /// the defaults at level 2 the base is 100: star 1 gives 20 coins or 40 XP, and star 3
        /// gives 50 coins or 100 XP.
        /// </summary>
        private int StarReward(int starIndex, LevelUnlockRequirements unlockRequirements, RewardType rewardType)
        {
            int levelNumber = unlockRequirements.previousStuntLevelNumber;
            float levelReward = firstReward + levelNumber * rewardIncrease;
            float starReward = 0f;
            switch (starIndex)
            {
            case 1:
                starReward = levelReward * 0.2f;
                break;
            case 2:
                starReward = levelReward * 0.3f;
                break;
            case 3:
                starReward = levelReward * 0.5f;
                break;
            }
            float coeffRewardType = (rewardType == RewardType.Coins ? 1 : 2);
            return RoundToNice(starReward * coeffRewardType);
        }

        public int GetCoinsRewardForStuntStars(int starIndex, LevelUnlockRequirements unlockRequirements)
        {
            return StarReward(starIndex, unlockRequirements, RewardType.Coins);
        }

        /// <summary>
        /// world is set only here and never in Merge, so the outer Deserialize can match entries by
        /// world and then merge without renaming them.
        /// </summary>
        public void Deserialize(JSONObject jsonObject)
        {
            SerializationUtils.StoreEnumIfValid<Generation.World>(jsonObject.GetField("world"), ref world);
            Merge(jsonObject);
        }

        public void Merge(JSONObject jsonObject){
            SerializationUtils.ReadIfExists(jsonObject, ref priceEndlessLevel, "priceEndlessLevel");
            SerializationUtils.ReadIfExists(jsonObject, ref xpLevelToUnlockEndlessLevel, "xpLevelToUnlockEndlessLevel");
            SerializationUtils.ReadIfExists(jsonObject, ref keyPriceToUnlockInstantly, "keyPriceToUnlockInstantly");
            SerializationUtils.ReadIfExists(jsonObject, ref initialTargetDistance, "initialTargetDistance");
            SerializationUtils.ReadIfExists(jsonObject, ref targetIncreaseDistance, "targetIncreaseDistance");
            SerializationUtils.ReadIfExists(jsonObject, ref firstReward, "firstReward");
            SerializationUtils.ReadIfExists(jsonObject, ref rewardIncrease, "rewardIncrease");
        }

        public JSONObject Serialize()
        {
            return SerializeDiff(null);
        }

        /// <summary>
        /// Writes world as its enum name, matching what Deserialize reads back through
        /// StoreEnumIfValid.
        /// </summary>
        public JSONObject SerializeDiff(LevelEconomyParameters reference){
            JSONObject json = new JSONObject();
            json.AddField("world", world.ToString());
            json.AddField("priceEndlessLevel", priceEndlessLevel);
            json.AddField("xpLevelToUnlockEndlessLevel", xpLevelToUnlockEndlessLevel);
            json.AddField("keyPriceToUnlockInstantly", keyPriceToUnlockInstantly);
            json.AddField("initialTargetDistance", initialTargetDistance);
            json.AddField("targetIncreaseDistance", targetIncreaseDistance);
            json.AddField("firstReward", firstReward);
            json.AddField("rewardIncrease", rewardIncrease);
            return json;
        }
    }

    /// <summary>
    /// The allowance of missed stars moves from the initial to the final value as the level number
    /// approaches challengeLevelsCount. The 1.0f factor forces float division, and Mathf.Lerp
    /// clamps t to [0,1]. For example, at level 4 of 10 with both bounds at 5, the allowance is 5
    /// and 12 - 5 = 7 stars are required. At level 1, 3 - 5 = -2, so the floor of 1 applies.
    /// </summary>
    static public int GetStarsRequired(int previousStuntLevelNumber, int challengeLevelsCount)
    {
        // Stars Required for previousStuntLevelNumber
        int missedStarsAllowed = Mathf.RoundToInt(Mathf.Lerp(missedStarsAllowedInitially, missedStarsAllowedFinally, 1.0f*previousStuntLevelNumber/challengeLevelsCount));
        int maxStars = previousStuntLevelNumber*3;
        // security: never require fewer stars than the level number
        return Math.Max(previousStuntLevelNumber, maxStars - missedStarsAllowed);
    }

    /// <summary>
    /// The step is chosen by the size of the unrounded value: 97 becomes 95, 472.2 becomes 475 and
    /// 1024 becomes 1000. Mathf.RoundToInt sends exact halves to the even integer.
    /// </summary>
    private static int RoundToNice(float value)
    {
        // Round to nice number
        int roundAmount;
        if (value < 100)
        {
            roundAmount = 5;
        }
        else if (value < 1000)
        {
            roundAmount = 25;
        }
        else
        {
            roundAmount = 50;
        }
        return Mathf.RoundToInt(value/roundAmount)*roundAmount;
    }

	/// <summary>
	/// An empty or non-list JSON clears ServerOverrides but does not undo values merged by earlier
	/// calls.
	/// </summary>
	public void UpdateConfiguration(JSONObject jsonObject)
    {

        if (jsonObject.list == null || jsonObject.list.Count == 0) {
            this.ServerOverrides = null;
            return;
        }
        this.ServerOverrides = jsonObject;
        this.Deserialize(jsonObject);
    }

    /// <summary>
    /// This also writes the three static fields, which affects every instance. In the merge loops,
    /// each existing entry takes the first JSON entry with the same key and ignores JSON entries
    /// that match nothing. A bird entry whose type is missing or not accepted compares as
    /// Undefined.
    /// </summary>
    public void Deserialize(JSONObject jsonObject)
    { 
        // Levels
        SerializationUtils.ReadIfExists(jsonObject, ref starsRequiredPerPreviousLevel, "starsRequiredPerPreviousLevel");
        SerializationUtils.ReadIfExists(jsonObject, ref missedStarsAllowedInitially, "missedStarsAllowedInitially");
        SerializationUtils.ReadIfExists(jsonObject, ref missedStarsAllowedFinally, "missedStarsAllowedFinally");

        // Monetization
        SerializationUtils.ReadIfExists(jsonObject, ref fullWingRefillPrice, "fullWingRefillPrice");
        SerializationUtils.ReadIfExists(jsonObject, ref numberOfWingsRewarded, "numberOfWingsRewarded");
        SerializationUtils.ReadIfExists(jsonObject, ref facebookReward, "facebookReward");
        SerializationUtils.ReadIfExists(jsonObject, ref bigCoinsValue, "bigCoinsValue");
        SerializationUtils.ReadIfExists(jsonObject, ref coinPayoutBase, "coinPayoutBase");
        SerializationUtils.ReadIfExists(jsonObject, ref coinPayoutIncrement, "coinPayoutIncrement");
        SerializationUtils.ReadIfExists(jsonObject, ref coinPayoutCap, "coinPayoutCap");

        JSONObject birdParamJSONO = jsonObject.GetField("birdParameters");
        if (!birdParamJSONO.IsNull) 
        {
            foreach (BirdEconomyParameters birdParams in birdParameters) 
            {
                foreach (JSONObject field in birdParamJSONO.list) 
                {
                    BirdType birdType = BirdType.Undefined;
                    SerializationUtils.StoreEnumIfValid<BirdType>(field.GetField("birdType"), ref birdType);
                    if (birdType == birdParams.birdType) 
                    {
                        birdParams.Merge(field);
                        break;
                    }
                }
            }
        }

        JSONObject levelParamJSONO = jsonObject.GetField("levelParameters");
        if (!levelParamJSONO.IsNull) {
            foreach (LevelEconomyParameters levelParams in levelParameters) {
                foreach (JSONObject field in levelParamJSONO.list) {
                    Generation.World world = SerializationUtils.ReadEnum<Generation.World>(field.GetField("world"));
                    if (world == levelParams.world) {
                        levelParams.Merge(field);
                        break;
                    }
                }
            }
        }
    }

    public JSONObject Serialize()
    {
        return SerializeDiff(null);
    }

    /// <summary>
    /// Writes every field and nests each list entry's own Serialize output, so the result can be
    /// fed back into Deserialize.
    /// </summary>
    public JSONObject SerializeDiff(EconomyParameters reference){
        JSONObject json = new JSONObject();

        // Levels
        json.AddField("starsRequiredPerPreviousLevel", starsRequiredPerPreviousLevel);
        json.AddField("missedStarsAllowedInitially", missedStarsAllowedInitially);
        json.AddField("missedStarsAllowedFinally", missedStarsAllowedFinally);

       // Monetization
        json.AddField("fullWingRefillPrice", fullWingRefillPrice);
        json.AddField("numberOfWingsRewarded", numberOfWingsRewarded);
        json.AddField("facebookReward", facebookReward);
        json.AddField("bigCoinsValue", bigCoinsValue);
        json.AddField("coinPayoutBase", coinPayoutBase);
        json.AddField("coinPayoutIncrement", coinPayoutIncrement);
        json.AddField("coinPayoutCap", coinPayoutCap);

        JSONObject birdTypeGDsJSONO = new JSONObject(JSONObject.Type.ARRAY);
        foreach (BirdEconomyParameters birdTypeGD in birdParameters) {
            birdTypeGDsJSONO.Add(birdTypeGD.Serialize());
        }
        json.AddField("birdParameters", birdTypeGDsJSONO);

        JSONObject levelParametersJSONO = new JSONObject(JSONObject.Type.ARRAY);
        foreach (LevelEconomyParameters levelParams in levelParameters) {
            levelParametersJSONO.Add(levelParams.Serialize());
        }
        json.AddField("levelParameters", levelParametersJSONO);
        return json;
    }
}
