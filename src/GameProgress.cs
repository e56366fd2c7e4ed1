/*
 * Keeps one player's saved progress: coins, keys, experience, lives, the limited offer, bird
 * upgrades, per-level best flights, collected keys, tutorials, play statistics and achievement
 * badges. Deserialize rebuilds it from JSON and falls back to older field layouts. SerializeDiff
 * writes either everything or only the fields that differ from a reference progress. Coins and
 * keys are held XOR-encoded, and the low bits of UpdateTime carry a fingerprint of currency and
 * upgrades that is recomputed on every load and save. Each level's unlock state is encoded in its
 * best-flight score through fixed thresholds, and many methods read global managers, so several
 * calls check Application.isPlaying.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Debug = UnityEngine.Debug;

/// <summary>
/// This class holds most of the information that can be saved or synced.
/// </summary>
public class GameProgress
{
    /// <summary>
    /// GuessFormat maps a file to one of these values, and Deserialize treats any value below
    /// CurrentFormat, including FormatUndefined for a missing field, as an older local file.
    /// </summary>
    private const int FormatUndefined = 0;
    private const int FormatV1 = 1;
    private const int FormatV2 = 2;
    private const int FormatV3 = 3;
    private const int FormatV4 = 4;
    private const int FormatV5 = 5;
    /// <summary>
    /// SerializeDiff always writes this value, so raising it makes files written before the change
    /// load with the fingerprint check disabled.
    /// </summary>
    private const int CurrentFormat = FormatV5;
    /// <summary>
    /// FirstBird is never reported as locked by IsBirdLocked, the public constructor gives it an
    /// upgrades entry, and UpgradeBird unlocks it for free if that entry is missing.
    /// </summary>
    public const BirdType FirstBird = BirdType.Franky;
    /// <summary>
    /// These strings are the JSON keys shared by Deserialize, SerializeDiff and
    /// CleanupJsonObjectForServer, so renaming one stops existing saves from loading that field.
    /// </summary>
    private const string HasLocalChangesFieldName = "hasLocalChanges";
    private const string VersionFieldName = "version";
    private const string UpdateTimeFieldName = "updateTime";
    private const string RegistrationDayFieldName = "registrationDay";
    /// <summary>
    /// The plain life level is still written next to the lifeManager object, and Deserialize reads
    /// it only when the lifeManager key is absent, for example after CleanupJsonObjectForServer has
    /// removed that key.
    /// </summary>
    private const string LifeLevelFieldName = "lifeLevel";
    private const string LifeManagerFieldName = "lifeManager";
    private const string OffersExpirationDateFieldName = "offersExpirationDate";
    private const string BottlesManagerFieldName = "bottlesManager";
    private const string DailyRewardManagerFieldName = "dailyReward";
    private const string CoinsFieldName = "coins";
    private const string KeysFieldName = "keys";
    private const string CoinMultiplierFieldName = "coinMultiplier";
    private const string ExtraWingsFieldName = "extraWings";
    private const string ExperienceFieldName = "experience";
    private const string TransactionsFieldName = "transactions";
    private const string BestFlightsFieldName = "bestFlights";
    private const string CollectedKeysFieldName = "collectedKeys";
    private const string BirdUpgradesFieldName = "birdUpgrades";
    private const string CompletedTutorialsFieldName = "completedTutorials";
    private const string LevelStatisticsFieldName = "levelStatistics";
    private const string MinimumPriceOfNewBirdShownName = "minimumPriceOfNewBirdShown";
    private const string NewUnlockableBirdTypeName = "newUnlockableBirdType";
    private const string MinimumPriceOfNewEndlessLevelShownName = "minimumPriceOfNewEndlessLevelShown";
    private const string NewUnlockableEndlessLevelName = "newUnlockableEndlessLevel";
    private const string OutOfWingsCountName = "outOfWingsCount";
    private const string AbSeedFieldName = "abSeed";
    private const string AchievementsBadgeCountFieldName = "achievementsBadgeCount";
    private const string VideosSharedCountFieldName = "videosShared";
    /// <summary>
    /// This key is only read, never written: Deserialize converts its per-level seconds into
    /// LevelStats when no levelStatistics key exists.
    /// </summary>
    private const string TotalPlaytimesFieldName = "totalPlaytimes";

    /// <summary>
    /// ClampEndlessLevelFlights rewrites any endless best flight whose levelVersion is below this
    /// threshold.
    /// </summary>
    public const int LevelVersionJune2015 = 14400000;
    /// <summary>
    /// Cap applied by ClampEndlessLevelFlights to both the distance and the score of those older
    /// endless flights.
    /// </summary>
    private const int MaxDistanceAllowedForOldVersion = 5000;
    private const string FormatFieldName = "format";
    /// <summary>
    /// The Coins setter adds the Add constant and then XORs with the Xor constant, and the getter
    /// undoes both in reverse order; the Keys pair below works the same way.
    /// </summary>
    private const int ObfuscatedCoinAdd = 1316594163;
    private const int ObfuscatedCoinXor = 1923398711;
    private const int ObfuscatedKeyAdd = 1585556756;
    private const int ObfuscatedKeyXor = 520629446;
    /// <summary>
    /// UpdateResults rejects any distance above this value, and BestDistanceInLevel caps stored
    /// distances at it.
    /// </summary>
    private const float LongestPossibleDistance = 1000000f;
    /// <summary>
    /// One hour, 3600 seconds: UpdateResults rejects longer flights, and BestTimeInLevel caps
    /// stored times at it.
    /// </summary>
    private const float LongestPossiblePlayTime = 60 * 60f;
    /// <summary>
    /// ShouldConsumeLives is true only above this experience, and UpdateResults refills all lives
    /// on the flight that first crosses it.
    /// </summary>
    private const int BeginnerExperienceThreshold = 250;

    /// <summary>
    /// EnsureNotStuck tops coins up to this amount when the Tropic endless level is still locked.
    /// </summary>
    private const int TropicLevelPrice = 20;

    /// <summary>
    /// Keyed by store transaction identifier; PurchasedProduct uses it to ignore repeated
    /// purchases, and any entry makes IsBeginner false.
    /// </summary>
    private readonly Dictionary<string, PurchaseValue> transactions = new Dictionary<string, PurchaseValue>();

    /// <summary>
    /// Keyed by level name, and holds both the best result and the unlock state: scores of -50,
    /// -20, -10 and 0 mark revealed-locked, revealed-unlockable, unlocked and played, while real
    /// results set higher scores.
    /// </summary>
    private readonly Dictionary<string, OwnFlightData> bestFlights = new Dictionary<string, OwnFlightData>();

    /// <summary>
    /// Keys already collected per level name, so a key can count toward Keys only once.
    /// </summary>
    private readonly Dictionary<string, KeySet> collectedKeys = new Dictionary<string, KeySet>();

    /// <summary>
    /// Having an entry for a bird is what marks it unlocked; its value stores the attribute upgrade
    /// levels.
    /// </summary>
    private readonly Dictionary<BirdType, BirdUpgrades> allBirdUpgrades = new Dictionary<BirdType, BirdUpgrades>();

    /// <summary>
    /// ReadAsProgress uses the absence of TutorialType.Energy as the sign that the tutorials must
    /// be backfilled.
    /// </summary>
    public readonly HashSet<TutorialType> completedTutorials = new HashSet<TutorialType>();

    /// <summary>
    /// Accumulated playtime and session count per level name.
    /// </summary>
    private readonly Dictionary<string, LevelStats> levelStatistics = new Dictionary<string, LevelStats>();

    /// <summary>
    /// GetAchievementBadgesCollected inserts 0 for an unknown type, so reading also adds entries
    /// that are later serialized.
    /// </summary>
    private readonly Dictionary<AchievementType, int> achievementsBadgeCount = new Dictionary<AchievementType, int>();

    /// <summary>
    /// A value of -1 is kept when the loaded JSON has no abSeed key.
    /// </summary>
    public int abSeed = -1;

    private int clearKeys;
    private int clearCoins;

    // These values make sure that the player cannot modify the keys/coins without using a hex editor.
    private int obfuscatedKeys = ObfuscatedKeyAdd ^ ObfuscatedKeyXor;
    /// <summary>
    /// Both initializers are the encoded form of zero, so Coins and Keys read 0 before anything is
    /// assigned.
    /// </summary>
    private int obfuscatedCoins = ObfuscatedCoinAdd ^ ObfuscatedCoinXor;

    /// <summary>
    /// Replaced as a whole by Deserialize; LifeLevel, TimeToNextLife and TimeToFullLife all derive
    /// from it.
    /// </summary>
    private LifeManager lifeManager;
    /// <summary>
    /// Holds only an expiration time and is replaced rather than changed by ActivateLimitedOffer
    /// and DeactivateLimitedOffer.
    /// </summary>
    private OffersManager offersManager;

    /// <summary>
    /// Balances recorded by MarkUnlockableBirdAsSeen and MarkUnlockableEndlessLevelAsSeen and
    /// passed back to the EconomyParameters lookups as the minimum price to show.
    /// </summary>
    private int minimumPriceOfNewBirdShown;
    private int minimumPriceOfNewEndlessLevelShown;

    /// <summary>
    /// Not serialized; UpdatePendingLevelToReveal and ExistsPendingLevelToReveal set it, and
    /// IsNewItemAvailable reports levels while it is non-null.
    /// </summary>
    public LevelIdentifier pendingLevelToReveal;
    /// <summary>
    /// The raw counter, which VideosSharedCount clamps to zero when read.
    /// </summary>
    private int videosSharedCount;
    private int outOfWingsCount;

    /// <summary>
    /// Creates a new GameProgress object with no data in it.
    /// </summary>
    public GameProgress()
    {
        // Starts at Version empty, registration today, FirstBird unlocked, multiplier 1, full
        // lives and fresh bottle and daily reward managers.
        Version = string.Empty;

        RegistrationDay = GetCurrentDay();

        allBirdUpgrades[FirstBird] = new BirdUpgrades();
        CoinMultiplier = 1;
        ExtraWings = 0;
        lifeManager = new LifeManager(LifeManager.MaximumLifeCount);
        // The offer expiry is set a year in the past, so OfferTimeLeft starts negative and no
        // offer is active.
        offersManager = new OffersManager(DateTime.UtcNow.AddYears(-1));
        BottlesManager = new MapBottlesManager();
        DailyRewardManager = new DailyRewardManager();
        NewUnlockableBirdType = BirdType.Undefined;
        NewUnlockableEndlessLevel = string.Empty;

        // This runs last so the fingerprint in UpdateTime covers the starting currency and the
        // FirstBird upgrades entry.
        UpdateTimestamp();
    }

    /// <summary>
    /// Only fields read by Deserialize are set here; everything else keeps its initializer, so
    /// allBirdUpgrades starts empty rather than holding FirstBird.
    /// </summary>
    private GameProgress(JSONObject jsonObject, bool fromServer)
    {
        Deserialize(jsonObject, fromServer);
    }

    public bool HasLocalChanges { get; set; }

    /// <summary>
    /// Not serialized; PurchasedProduct sets it, and it is never cleared here.
    /// </summary>
    public bool HasUnsynchronizedPurchases { get; set; }

    public string Version { get; private set; }

    /// <summary>
    /// Only the ticks above the low 20 bits reflect the clock; UpdateTimestamp stores the
    /// fingerprint in bits 4 to 19 and a dirty value in bits 0 to 3.
    /// </summary>
    public DateTime UpdateTime { get; set; }

    public int RegistrationDay { get; private set; }

    public float LifeLevel
    {
        get { return lifeManager.ResourceAmount; }
    }

    /// <summary>
    /// The setter is private, so outside code changes the balance through AddCoins, CollectCoin or
    /// purchases.
    /// </summary>
    public int Coins
    {
        get
        {
            // XOR is reversible so obfuscate = value ^ x, then value = obfuscate ^ x
            return (obfuscatedCoins ^ ObfuscatedCoinXor) - ObfuscatedCoinAdd;
        }

        private set
        {
            clearCoins = value;
            // Addition and XOR both run unchecked, so a sum that wraps past int.MaxValue still
            // decodes back to the same value in the getter.
            obfuscatedCoins = (clearCoins + ObfuscatedCoinAdd) ^ ObfuscatedCoinXor;
        }
    }

    public int Keys
    {
        get
        {
            // XOR is reversible so obfuscate = value ^ x, then value = obfuscate ^ x
            return (obfuscatedKeys ^ ObfuscatedKeyXor) - ObfuscatedKeyAdd;
        }

        private set
        {
            clearKeys = value;
            // Encoded the same way as coins, with its own constant pair.
            obfuscatedKeys = (clearKeys + ObfuscatedKeyAdd) ^ ObfuscatedKeyXor;
        }
    }

    public int Experience { get; set; }

    public int CoinMultiplier { get; set; }

    public int ExtraWings { get; set; }

    public MapBottlesManager BottlesManager { get; private set; }

    public DailyRewardManager DailyRewardManager { get; private set; }

    public BirdType NewUnlockableBirdType { get; private set; }

    public string NewUnlockableEndlessLevel { get; private set; }

    // To determine if the current progress is a beginner or not.
    public bool IsBeginner
    {
        // True only for a progress with zero experience and no recorded purchases.
        get { return Experience == 0 && transactions.Count == 0; }
    }

    public bool HasTransactions
    {
        get { return transactions.Count > 0; }
    }

    public float TimeToNextLife
    {
        get
        {
            // 1 - LifeLevel + floor(LifeLevel) is the missing fraction of the current life, so a
            // LifeLevel of 2.25 gives 0.75 of LifeRecoveryTimeInSeconds and a whole 2.0 gives a
            // full recovery period.
            return LifeLevel >= LifeManager.MaximumLifeCount
                       ? 0f
                       : (1f - LifeLevel + Mathf.Floor(LifeLevel)) *
                         LifeManager.LifeRecoveryTimeInSeconds;
        }
    }


    public float TimeToFullLife
    {
        // The number of missing lives times the recovery period; for example 1.5 lives short gives
        // 1.5 periods.
        get { return (LifeManager.MaximumLifeCount - LifeLevel) * LifeManager.LifeRecoveryTimeInSeconds; }
    }

    public float OfferTimeLeft
    {
        // Turns negative once the offer has expired, and is also negative from construction until
        // ActivateLimitedOffer is called.
        get { return (float) (offersManager.ExpirationDateTime - System.DateTime.UtcNow).TotalSeconds; }
    }

    public int VideosSharedCount
    {
        // A stored negative count reads as 0.
        get { return Math.Max(videosSharedCount, 0); }
    }

    /// <summary>
    /// Backfills the four first tutorials on progress that lacks the Energy tutorial and marks it
    /// for saving, then caps the best flights of older endless levels.
    /// </summary>
    public static GameProgress ReadAsProgress(JSONObject jsonObject, bool fromServer = false)
    {
        GameProgress readProgress = new GameProgress(jsonObject, fromServer);
        if (!readProgress.completedTutorials.Contains(TutorialType.Energy))
        {
            readProgress.completedTutorials.Add(TutorialType.Story);
            readProgress.completedTutorials.Add(TutorialType.Controls);
            readProgress.completedTutorials.Add(TutorialType.Coins);
            readProgress.completedTutorials.Add(TutorialType.Energy);
            readProgress.HasLocalChanges = true;
            // This must follow adding Energy, because EnsureNotStuck returns early when that
            // tutorial is missing.
            readProgress.EnsureNotStuck();
        }
        // Reads SingletonManager.StateManager for every world, so that manager must exist before a
        // progress is loaded this way.
        readProgress.ClampEndlessLevelFlights();
        return readProgress;
    }

    /// <summary>
    /// Unlike ReadAsProgress, no tutorial backfill or flight capping is done, so the state stays as
    /// the server sent it.
    /// </summary>
    public static GameProgress ReadAsServerState(JSONObject jsonObject)
    {
        return new GameProgress(jsonObject, false);
    }

    public static int GetCurrentDay()
    {
        // Whole days in local time since a fixed epoch, truncated by the int cast.
        return (int) (DateTime.Now - new DateTime(2000, 1, 1)).TotalDays;
    }

    /// <summary>
    /// Rebuilds UpdateTime from the current UTC time, a 16-bit fingerprint of Keys, Coins,
    /// CoinMultiplier, ExtraWings and bird upgrades, and four dirty bits; loading marks a file
    /// read, and fromServer clears the dirty bits.
    /// </summary>
    internal void UpdateTimestamp(bool loading = false, bool fromServer = false)
    {
        // Ticks are taken from the previous UpdateTime so the earlier fingerprint and dirty bits
        // can still be read before being replaced.
        long ticks = UpdateTime.Ticks;
        // Ticks shifted right by 4 and cut to 16 bits are exactly bits 4 to 19, where the previous
        // call stored its fingerprint.
        ushort timestampBits = (ushort) (ticks >> 4);

        // calculate fingerprint
        JSONObject jsonObject = new JSONObject
        {
            Keys,
            Coins,
            CoinMultiplier,
            ExtraWings,
            SerializationUtils.SerializeDiffFromDictionary(allBirdUpgrades, null)
        };

        // Hashes the fingerprint inputs, then XORs the high half onto the low half to fold the
        // result into 16 bits.
        uint storedDataHash = jsonObject.Hash();
        ushort fingerprintBits = (ushort) (storedDataHash ^ (storedDataHash >> 16));

        // Subtraction binds tighter than &, so the mask is (0 - 1) & 15 = 15 when fromServer is
        // false and (1 - 1) & 15 = 0 when it is true; a server load therefore drops the earlier
        // dirty bits.
        long dirtyTicks = (ticks ^ (ticks >> 5) ^ (ticks >> 10)) & (Convert.ToInt32(fromServer) - 1 & 15);
        // Sets bit 0 only on a non-server load whose stored fingerprint differs from the
        // recomputed one, then mixes the result with shifted fingerprint bits before only the low
        // four are kept.
        long dirtyFingerprint = (dirtyTicks | Convert.ToInt32(!fromServer && loading && !(timestampBits == fingerprintBits)))
                       ^ (fingerprintBits >> 1)
                       ^ (fingerprintBits >> 6);
        // Clearing the low 20 bits of the current time leaves room for the fingerprint, shifted
        // into bits 4 to 19, and the dirty value in bits 0 to 3.
        long combinedTicks = (DateTime.UtcNow.Ticks & (-1048576)) | (fingerprintBits << 4) | (dirtyFingerprint & 15);

        UpdateTime = new DateTime(combinedTicks, DateTimeKind.Utc);
    }

    /// <summary>
    /// Sets flag bits in the low four bits of UpdateTime when changed is true and keeps the rest of
    /// the timestamp.
    /// </summary>
    public void TrackChanges(bool changed, int flag)
    {
        // track changes by very silently adding a tiny XOR to the end time
        long ticks = UpdateTime.Ticks;
        // The low bits are mixed with shifted ticks, ORed with flag and then mixed again, so with
        // changed false the mixes cancel and the bits stay as they were.
        long dirtyFingerprint = ((ticks ^ (ticks >> 5) ^ (ticks >> 10)) |
                                 Convert.ToInt32(changed) * flag) ^ (ticks >> 5) ^ (ticks >> 10);
        // Only the low four bits change; the fingerprint and the time bits stay as they were.
        UpdateTime = new DateTime((ticks & ~15L) | (dirtyFingerprint & 15), DateTimeKind.Utc);
    }

    public void UpdateVersion(string newVersion)
    {
        Version = newVersion;
        // Called as a server update, so the dirty bits are cleared along with the new version.
        UpdateTimestamp(false, true);
    }

    /// <summary>
    /// Reads every field, handling both current keys and older ones, then refreshes the fingerprint
    /// before reading fields that it does not cover.
    /// </summary>
    private void Deserialize(JSONObject jsonObject, bool fromServer)
    {
        int format = GuessFormat(jsonObject);
        // A missing format field gives FormatUndefined, so it also counts as older local data.
        bool loadingLocalGameState =
            format < CurrentFormat;

        HasLocalChanges = jsonObject.GetBool(HasLocalChangesFieldName, false);
        // A missing version key reads as an empty string.
        Version = jsonObject.GetField(VersionFieldName).str ?? string.Empty;
        UpdateTime = SerializationUtils.ReadUtcTime(jsonObject.GetField(UpdateTimeFieldName).str);
        RegistrationDay = (int) jsonObject.GetField(RegistrationDayFieldName).n;
        // Older data held only a numeric life level, so the LifeManager is built from that number
        // when no lifeManager object is present.
        lifeManager = jsonObject.HasField(LifeManagerFieldName)
                          ? new LifeManager(jsonObject.GetField(LifeManagerFieldName))
                          : new LifeManager(jsonObject.GetField(LifeLevelFieldName).n);
        offersManager =
            new OffersManager(SerializationUtils.ReadUtcTime(jsonObject.GetField(OffersExpirationDateFieldName).str));

        // A missing bottles or daily reward object gives a new default manager instead of null.
        BottlesManager = jsonObject.HasField(BottlesManagerFieldName)
                             ? new MapBottlesManager(jsonObject.GetField(BottlesManagerFieldName))
                             : new MapBottlesManager();

        DailyRewardManager = jsonObject.HasField(DailyRewardManagerFieldName)
                             ? new DailyRewardManager(jsonObject.GetField(DailyRewardManagerFieldName))
                             : new DailyRewardManager();

        // The values pass through the setters, so currency is encoded as it is loaded.
        Coins = (int) jsonObject.GetField(CoinsFieldName).n;
        Keys = (int) jsonObject.GetField(KeysFieldName).n;
        // Clamped to 1 or 2, so a stored 5 reads as 2 and a stored 0 as 1.
        CoinMultiplier = Mathf.Clamp((int) jsonObject.GetField(CoinMultiplierFieldName).n, 1, 2);
        ExtraWings = (int) jsonObject.GetField(ExtraWingsFieldName).n;
        Experience = (int) jsonObject.GetField(ExperienceFieldName).n;
        // Fills the readonly collections in place; with the private constructor they start empty,
        // so only loaded entries remain.
        SerializationUtils.DeserializeToDictionary(jsonObject.GetField(TransactionsFieldName), transactions,
                                                   SerializationUtils.ParseStringKey);
        SerializationUtils.DeserializeToDictionary(jsonObject.GetField(BestFlightsFieldName), bestFlights,
                                                   SerializationUtils.ParseStringKey);
        SerializationUtils.DeserializeToDictionary(jsonObject.GetField(CollectedKeysFieldName), collectedKeys,
                                                   SerializationUtils.ParseStringKey);
        SerializationUtils.DeserializeToDictionary(jsonObject.GetField(BirdUpgradesFieldName), allBirdUpgrades,
                                                   SerializationUtils.ParseEnumKey<BirdType>);
        SerializationUtils.DeserializeToValueDictionary(jsonObject.GetField(AchievementsBadgeCountFieldName),
                                                        achievementsBadgeCount,
                                                        SerializationUtils.ParseEnumKey<AchievementType>, 
                                                        (elem) => (int)elem.n);
        SerializationUtils.DeserializeToSet(jsonObject.GetField(CompletedTutorialsFieldName), completedTutorials,
                                            SerializationUtils.ReadEnum<TutorialType>);
        // Older data kept only total seconds per level; each value is parsed from a string with
        // int.Parse and becomes a LevelStats when the newer levelStatistics key is absent.
        if (jsonObject.HasField(TotalPlaytimesFieldName)
            && !jsonObject.HasField(LevelStatisticsFieldName))
        {
            Dictionary<string, int> totalPlaytimes = new Dictionary<string, int>();
            SerializationUtils.DeserializeToValueDictionary(jsonObject.GetField(TotalPlaytimesFieldName),
                totalPlaytimes, 
                SerializationUtils.ParseStringKey,
                (elem) => int.Parse(elem.str));
            levelStatistics.Clear();
            foreach (KeyValuePair<string, int> totalTimePair in totalPlaytimes)
            {
                levelStatistics[totalTimePair.Key] = new LevelStats(totalTimePair.Value);
            }
        }
        else
        {
            //deserialize new level stats
            SerializationUtils.DeserializeToDictionary(jsonObject.GetField(LevelStatisticsFieldName),
                                                       levelStatistics,
                                                       SerializationUtils.ParseStringKey);
        }
        // We need to do hack detection iff this update is from the file. We always trust other sources.
        // For old formats, do not do hack detection because we don't have the fingerprint check, therefore
        // the hack detection is ineffective while it may get activated accidentally.
        UpdateTimestamp(!fromServer && !loadingLocalGameState, fromServer || loadingLocalGameState);

        // These fields are outside the fingerprint, so reading them after UpdateTimestamp does not
        // affect it, while currency and upgrades had to be loaded before it.
        minimumPriceOfNewBirdShown = (int) jsonObject.GetField(MinimumPriceOfNewBirdShownName).n;
        NewUnlockableBirdType = jsonObject.GetEnum(NewUnlockableBirdTypeName, BirdType.Undefined);
        minimumPriceOfNewEndlessLevelShown = (int) jsonObject.GetField(MinimumPriceOfNewEndlessLevelShownName).n;
        // A missing name reads as an empty string, which IsNewItemAvailable treats as no level to
        // show.
        NewUnlockableEndlessLevel = jsonObject.GetField(NewUnlockableEndlessLevelName).str ?? string.Empty;
        outOfWingsCount = (int) jsonObject.GetField(OutOfWingsCountName).n;
        videosSharedCount = (int) jsonObject.GetField(VideosSharedCountFieldName).n;
        // Without this key abSeed keeps its initializer of -1.
        if (jsonObject.HasField(AbSeedFieldName))
        {
            abSeed = (int) jsonObject.GetField(AbSeedFieldName).n;
        }
    }

    /// <summary>
    /// A string format field gives FormatV1, a number is used as given, and any other type,
    /// including a missing field, gives FormatUndefined.
    /// </summary>
    private static int GuessFormat(JSONObject jsonObject)
    {
        JSONObject formatField = jsonObject.GetField(FormatFieldName);
        switch (formatField.type)
        {
            case JSONObject.Type.STRING:
                return FormatV1;
            case JSONObject.Type.NUMBER:
                return (int) formatField.n;
            default:
                return FormatUndefined;
        }
    }
    
    /// <summary>
    /// Passing no reference makes SerializeDiff write every field.
    /// </summary>
    public JSONObject Serialize() {
        return SerializeDiff(null);
    }

    /// <summary>
    /// With a reference, only changed scalars and changed collection entries are written;
    /// hasLocalChanges, format, version, updateTime, lifeLevel and lifeManager are always included.
    /// </summary>
    public JSONObject SerializeDiff(GameProgress reference)
    {
        // The fingerprint is refreshed first so the written updateTime matches the currency and
        // upgrades being saved.
        UpdateTimestamp();
        JSONObject jsonObject = new JSONObject(JSONObject.Type.OBJECT);

        jsonObject.AddField(HasLocalChangesFieldName, HasLocalChanges);
        jsonObject.AddField(FormatFieldName, CurrentFormat);
        jsonObject.AddField(VersionFieldName, Version);
        jsonObject.AddField(UpdateTimeFieldName, SerializationUtils.WriteUtcTime(UpdateTime));
        if (reference == null || reference.RegistrationDay != RegistrationDay)
        {
            jsonObject.AddField(RegistrationDayFieldName, RegistrationDay);
        }

        // Written even when unchanged, so every diff also carries the current life state.
        jsonObject.AddField(LifeLevelFieldName, LifeLevel);
        jsonObject.AddField(LifeManagerFieldName, lifeManager.Serialize());
        if (reference == null || reference.offersManager.ExpirationDateTime != offersManager.ExpirationDateTime)
        {
            jsonObject.AddField(
                OffersExpirationDateFieldName,
                SerializationUtils.WriteUtcTime(offersManager.ExpirationDateTime));
        }

        MapBottlesManager bottlesManagerReference = reference != null ? reference.BottlesManager : null;
        // The nested manager writes its own diff, and AddFieldIfNotEmpty drops it when nothing
        // differs.
        jsonObject.AddFieldIfNotEmpty(BottlesManagerFieldName, BottlesManager.SerializeDiff(bottlesManagerReference));

        DailyRewardManager dailyRewardManagerReference = reference != null ? reference.DailyRewardManager : null;
        jsonObject.AddFieldIfNotEmpty(DailyRewardManagerFieldName,
                                      DailyRewardManager.SerializeDiff(dailyRewardManagerReference));

        if (reference == null || Coins != reference.Coins)
        {
            jsonObject.AddField(CoinsFieldName, Coins);
        }

        if (reference == null || Keys != reference.Keys)
        {
            jsonObject.AddField(KeysFieldName, Keys);
        }

        if (reference == null || CoinMultiplier != reference.CoinMultiplier)
        {
            jsonObject.AddField(CoinMultiplierFieldName, CoinMultiplier);
        }

        if (reference == null || ExtraWings != reference.ExtraWings)
        {
            jsonObject.AddField(ExtraWingsFieldName, ExtraWings);
        }

        if (reference == null || Experience != reference.Experience)
        {
            jsonObject.AddField(ExperienceFieldName, Experience);
        }

        Dictionary<string, PurchaseValue> transactionsReference = reference != null ? reference.transactions : null;
        jsonObject.AddFieldIfNotEmpty(TransactionsFieldName,
                                      SerializationUtils.SerializeDiffFromDictionary(transactions,
                                                                                     transactionsReference));

        Dictionary<string, OwnFlightData> bestFlightsReference = reference != null ? reference.bestFlights : null;
        jsonObject.AddFieldIfNotEmpty(BestFlightsFieldName,
                                      SerializationUtils.SerializeDiffFromDictionary(bestFlights, bestFlightsReference));
        Dictionary<string, KeySet> collectedKeysReference = reference != null ? reference.collectedKeys : null;
        jsonObject.AddFieldIfNotEmpty(CollectedKeysFieldName,
                                      SerializationUtils.SerializeDiffFromDictionary(collectedKeys,
                                                                                     collectedKeysReference));
        Dictionary<BirdType, BirdUpgrades> allBirdUpgradesReference = reference != null ? reference.allBirdUpgrades : null;
        jsonObject.AddFieldIfNotEmpty(BirdUpgradesFieldName,
                                      SerializationUtils.SerializeDiffFromDictionary(allBirdUpgrades,
                                                                                     allBirdUpgradesReference));
        HashSet<TutorialType> completedTutorialsReference = reference != null ? reference.completedTutorials : null;
        jsonObject.AddFieldIfNotEmpty(CompletedTutorialsFieldName,
                                      SerializationUtils.SerializeDiffFromSet(completedTutorials,
                                                                              completedTutorialsReference,
                                          SerializationUtils.CreateNameObject));

        Dictionary<string, LevelStats> levelStatisticsReference = reference != null ? reference.levelStatistics : null;
        jsonObject.AddFieldIfNotEmpty(LevelStatisticsFieldName,
                                      SerializationUtils.SerializeDiffFromDictionary(levelStatistics,
                                                                                     levelStatisticsReference));

        Dictionary<AchievementType, int> achievementsReference = reference != null ? reference.achievementsBadgeCount : null;
        jsonObject.AddFieldIfNotEmpty(AchievementsBadgeCountFieldName, 
            SerializationUtils.SerializeDiffFromValueDictionary(
                achievementsBadgeCount, achievementsReference, 
                (achievements) => new JSONObject(achievements)));

        if (reference == null || minimumPriceOfNewBirdShown != reference.minimumPriceOfNewBirdShown)
        {
            jsonObject.AddField(MinimumPriceOfNewBirdShownName, minimumPriceOfNewBirdShown);
        }

        if (reference == null || NewUnlockableBirdType != reference.NewUnlockableBirdType)
        {
            // Written as the enum name, which Deserialize reads back with GetEnum and a default of
            // Undefined.
            jsonObject.AddField(NewUnlockableBirdTypeName, NewUnlockableBirdType.ToString());
        }

        if (reference == null || minimumPriceOfNewEndlessLevelShown != reference.minimumPriceOfNewEndlessLevelShown)
        {
            jsonObject.AddField(MinimumPriceOfNewEndlessLevelShownName, minimumPriceOfNewEndlessLevelShown);
        }

        if (reference == null || NewUnlockableEndlessLevel != reference.NewUnlockableEndlessLevel)
        {
            jsonObject.AddField(NewUnlockableEndlessLevelName, NewUnlockableEndlessLevel);
        }

        if (reference == null || outOfWingsCount != reference.outOfWingsCount)
        {
            jsonObject.AddField(OutOfWingsCountName, outOfWingsCount);
        }

        if (reference == null || abSeed != reference.abSeed)
        {
            jsonObject.AddField(AbSeedFieldName, abSeed);
        }

        if (reference == null || videosSharedCount != reference.videosSharedCount)
        {
            jsonObject.AddField(VideosSharedCountFieldName, videosSharedCount);
        }

        return jsonObject;
    }

    /// <summary>
    /// Strips local-only keys before upload; because lifeManager is removed while lifeLevel stays,
    /// a server copy loads lives through the numeric fallback in Deserialize.
    /// </summary>
    public static void CleanupJsonObjectForServer(JSONObject jsonObject)
    {
        jsonObject.RemoveField(HasLocalChangesFieldName);
        jsonObject.RemoveField(FormatFieldName);
        jsonObject.RemoveField(LifeManagerFieldName);
        jsonObject.RemoveField(MinimumPriceOfNewBirdShownName);
        jsonObject.RemoveField(NewUnlockableBirdTypeName);
        jsonObject.RemoveField(MinimumPriceOfNewEndlessLevelShownName);
        jsonObject.RemoveField(NewUnlockableEndlessLevelName);
    }

    /// <summary>
    /// Gives a new player who has finished the Energy tutorial enough coins to unlock Tropic; any
    /// experience means the player is not considered stuck.
    /// </summary>
    public void EnsureNotStuck()
    {
        if (Experience > 0)
        {
            return;
        }

        if (!completedTutorials.Contains(TutorialType.Energy))
        {
            return;
        }

        // Only levelName is used by IsLevelUnlocked, so the version 0 in this identifier has no
        // effect.
        if (!IsLevelUnlocked(new LevelIdentifier("Tropic", 0, LevelType.Endless, Generation.World.Tropic)))
        {
            // With 7 coins this adds 13 to reach 20; with 25 coins Math.Max gives 0 and nothing
            // changes.
            AddCoins(Math.Max(0, TropicLevelPrice - Coins), true);
        }
    }

    /// <summary>
    /// A negative amount refills lives, which RefillLives, IncreaseWingsTank and
    /// CollectLevelUpReward rely on.
    /// </summary>
    public bool ConsumeLives(int livesToConsume = 1)
    {
        return lifeManager.ConsumeResources(livesToConsume);
    }

    public bool ShouldConsumeLives()
    {
        return Experience > BeginnerExperienceThreshold;
    }

    public void RefillLives(bool isFreeRefill)
    {
        LogProgress("refill_wings", isFreeRefill.ToString(), string.Empty);
        // Consuming minus the maximum count refills the tank.
        ConsumeLives(-LifeManager.MaximumLifeCount);
    }

    public void IncreaseWingsTank(int extraWings)
    {
        this.ExtraWings += extraWings;
        // ExtraWings grows before the refill, so the larger tank is filled in the same call.
        ConsumeLives(-LifeManager.MaximumLifeCount);
    }

    public void ActivateLimitedOffer()
    {
        // Starts the offer for OfferDurationInSeconds from now.
        offersManager = new OffersManager(
            System.DateTime.UtcNow.AddSeconds(OffersManager.OfferDurationInSeconds));
    }

    public void DeactivateLimitedOffer()
    {
        // Expiry set to now, so OfferTimeLeft is zero or less from here on.
        offersManager = new OffersManager(System.DateTime.UtcNow);
    }

    public void CollectLevelUpReward()
    {
        ConsumeLives(-LifeManager.MaximumLifeCount);
        AddKeys(ConfigurationManager.ProgressionParameters.keysGivenForLevelUp);
    }

    public int GetCurrentLevel()
    {
        return ConfigurationManager.ProgressionParameters.ExperienceToLevel(Experience);
    }

    public float GetCurrentFractionalLevel()
    {
        // The integer level plus the fraction earned toward the next one, for example 4 + 0.3 =
        // 4.3.
        return ConfigurationManager.ProgressionParameters.ExperienceToLevel(Experience) +
               ConfigurationManager.ProgressionParameters.GetFractionalExperienceGainedOnLevel(Experience);
    }

    public int GetTotalExperienceForCurrentLevel()
    {
        int currentLevel = GetCurrentLevel();
        // The experience span of the current level: the minimum for the next level minus the
        // minimum for this one.
        return ConfigurationManager.ProgressionParameters.LevelToMinimumExperience(currentLevel + 1) -
               ConfigurationManager.ProgressionParameters.LevelToMinimumExperience(currentLevel);
    }

    public int GetExperienceGainedOnCurrentLevel()
    {
        int currentLevel = GetCurrentLevel();
        // Experience already earned above the current level's minimum.
        return Experience - ConfigurationManager.ProgressionParameters.LevelToMinimumExperience(currentLevel);
    }

    /// <summary>
    /// Negative counts spend coins; the change message goes out only for non-zero amounts while the
    /// game is playing.
    /// </summary>
    public void AddCoins(int count, bool sendMessage = true)
    {
        this.Coins += count;
        if (sendMessage && count != 0 && Application.isPlaying)
        {
            SingletonManager.StateManager.messenger.CoinsChanged();
        }
    }

    public void CollectCoin()
    {
        // Each coin is worth CoinMultiplier, which Deserialize clamps to 1 or 2.
        AddCoins(CoinMultiplier);
    }

    public void AddKeys(int count, bool sendMessage = true)
    {
        Keys += count;
        if (sendMessage && count != 0 && Application.isPlaying)
        {
            SingletonManager.StateManager.messenger.KeysChanged();
        }
    }

    /// <summary>
    /// For a level already tracked, the keys added are whatever KeySet.AddKey returns for this id;
    /// the first key in a level creates the set and always adds 1.
    /// </summary>
    public void CollectKey(LevelIdentifier levelIdentifier, int id)
    {
        KeySet collectedKeysInLevel;
        if (collectedKeys.TryGetValue(levelIdentifier.levelName, out collectedKeysInLevel))
        {
            AddKeys(collectedKeysInLevel.AddKey(id));
        }
        else
        {
            collectedKeys[levelIdentifier.levelName] = new KeySet(id);
            AddKeys(1);
        }
    }

    /// <summary>
    /// Creates the level's set if needed and adds the sum of what AddKey returns for each id.
    /// </summary>
    public void RestoreKeys(LevelIdentifier levelIdentifier, IEnumerable<int> collectedKeyIds)
    {
        KeySet collectedKeysInLevel;
        if (!collectedKeys.TryGetValue(levelIdentifier.levelName, out collectedKeysInLevel))
        {
            collectedKeysInLevel = new KeySet();
            collectedKeys[levelIdentifier.levelName] = collectedKeysInLevel;
        }

        int keyValuesRestored = 0;
        foreach (int keyId in collectedKeyIds)
        {
            keyValuesRestored += collectedKeysInLevel.AddKey(keyId);
        }

        AddKeys(keyValuesRestored);
    }

    /// <summary>
    /// Without a set for the level nothing is returned; otherwise the keys subtracted are the sum
    /// of RemoveKey's results.
    /// </summary>
    public void ReturnKeys(LevelIdentifier levelIdentifier, IEnumerable<int> collectedKeyIds)
    {
        KeySet collectedKeysInLevel;
        if (!collectedKeys.TryGetValue(levelIdentifier.levelName, out collectedKeysInLevel))
        {
            return;
        }

        int removedKeyValue = 0;
        foreach (int keyId in collectedKeyIds)
        {
            removedKeyValue += collectedKeysInLevel.RemoveKey(keyId);
        }

        AddKeys(-removedKeyValue);
    }

    public void TrackOutOfWingsEvent()
    {
        outOfWingsCount++;
    }

    public void TrackVideosShared()
    {
        videosSharedCount++;
    }

    public bool IsBirdLocked(BirdType birdType)
    {
        // FirstBird counts as unlocked even when allBirdUpgrades has no entry for it.
        return birdType != FirstBird && !allBirdUpgrades.ContainsKey(birdType);
    }

    public int UnlockedBirdsCount()
    {
        // Counts upgrade entries, so FirstBird is included only once its entry exists.
        return allBirdUpgrades.Count;
    }

    public int GetFullyUpgradedBirdsCount()
    {
        int count = 0;
        Dictionary<BirdType, BirdUpgrades>.KeyCollection unlockedBirds = allBirdUpgrades.Keys;
        foreach (BirdType currentBird in unlockedBirds)
        {
            // A bird counts as fully upgraded when its experience fraction is approximately 1.
            if (Mathf.Approximately(BirdSelectionExperience.GetBirdExperience(currentBird, false), 1f))
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Does nothing, and charges no keys, if the bird is already unlocked.
    /// </summary>
    public void UnlockBird(BirdType type, int keyPrice)
    {
        if (allBirdUpgrades.ContainsKey(type))
        {
            return;
        }

        LogProgress("unlock_bird", type.ToString(), string.Empty);
        allBirdUpgrades[type] = new BirdUpgrades();
        AddKeys(-keyPrice);
    }

    public int GetUpgradeLevel(BirdType birdType, BirdAttribute birdAttribute)
    {
        BirdUpgrades upgrades;
        return allBirdUpgrades.TryGetValue(birdType, out upgrades) ? upgrades.GetLevel(birdAttribute) : 0;
    }

    /// <summary>
    /// A locked FirstBird is unlocked for free first; any other locked bird throws
    /// InvalidOperationException before anything is charged.
    /// </summary>
    public void UpgradeBird(BirdType birdType, BirdAttribute birdAttribute, int level, int coinPrice, int keyPrice)
    {
        BirdUpgrades upgrades;
        if (!allBirdUpgrades.TryGetValue(birdType, out upgrades))
        {
            if (birdType == FirstBird)
            {
                UnlockBird(birdType, 0);
            }
            else
            {
                throw new InvalidOperationException("Trying to upgrade the still locked bird " + birdType);
            }

            upgrades = allBirdUpgrades[birdType];
        }

        LogProgress("upgrade_bird", birdType.ToString(), birdAttribute + ";" + level);
        // The level is set before the coin and key prices are taken.
        upgrades.SetLevel(birdAttribute, level);
        AddCoins(-coinPrice);
        AddKeys(-keyPrice);
    }

    /// <summary>
    /// Adds an entry only when the level has none, so existing scores are never reset.
    /// </summary>
    private void CreateLevelIfNeeded(LevelIdentifier levelIdentifier)
    {
        if (bestFlights.ContainsKey(levelIdentifier.levelName))
        {
            return;
        }

        bestFlights[levelIdentifier.levelName] = new OwnFlightData();
    }

    public void MarkLockedLevelAsRevealed(LevelIdentifier levelIdentifier)
    {
        CreateLevelIfNeeded(levelIdentifier);
        OwnFlightData result;
        if (bestFlights.TryGetValue(levelIdentifier.levelName, out result))
        {
            // Mathf.Max only ever raises the score, so a level already unlockable, unlocked or
            // played keeps its higher state.
            result.score = Mathf.Max(-50f, result.score);
        }
    }

    /// <summary>
    /// Only used for debug levels.
    /// </summary>
    /// <param name="levelIdentifier">Level identifier.</param>
    public void HideLevel(LevelIdentifier levelIdentifier)
    {
        // Removing the entry makes every check on the level report it as hidden and locked.
        bestFlights.Remove(levelIdentifier.levelName);
    }

    public bool LockedLevelHasBeenRevealed(LevelIdentifier levelIdentifier)
    {
        // In EndlessOnly test mode every endless level counts as revealed.
        if (ConfigurationManager.TestedLevelMode == ConfigurationManager.LevelMode.EndlessOnly &&
            levelIdentifier.levelType == LevelType.Endless)
        {
            return true;
        }

        OwnFlightData result;
        return bestFlights.TryGetValue(levelIdentifier.levelName, out result) &&
               result.score >= -50f;
    }

    public void MarkUnlockableLevelAsRevealed(LevelIdentifier levelIdentifier)
    {
        CreateLevelIfNeeded(levelIdentifier);
        OwnFlightData result;
        if (bestFlights.TryGetValue(levelIdentifier.levelName, out result))
        {
            // Raises the score to at least -20, the revealed-unlockable threshold.
            result.score = Mathf.Max(-20f, result.score);
        }
    }

    public bool UnlockableLevelHasBeenRevealed(LevelIdentifier levelIdentifier)
    {
        OwnFlightData result;
        return bestFlights.TryGetValue(levelIdentifier.levelName, out result) &&
               result.score >= -20f;
    }

    /// <summary>
    /// Returns true only when the level moves into the unlocked state, and logs an extra world
    /// unlock for endless levels.
    /// </summary>
    public bool MarkLevelAsUnlocked(LevelIdentifier levelIdentifier)
    {
        CreateLevelIfNeeded(levelIdentifier);
        OwnFlightData result;
        if (bestFlights.TryGetValue(levelIdentifier.levelName, out result))
        {
            if (result.score >= -10f)
            {
                return false;
            }

            if (levelIdentifier.levelType == LevelType.Endless)
            {
                LogProgress("unlock_world", levelIdentifier.world.ToString(), string.Empty);
            }

            LogProgress("unlock_level", levelIdentifier.levelName, string.Empty);
            // The score is set exactly to -10, the lowest unlocked value, so it stays below the
            // played threshold of 0.
            result.score = -10f;
            return true;
        }

        return false;
    }

    public bool IsLevelUnlocked(LevelIdentifier levelIdentifier)
    {
        // A null identifier counts as locked.
        if (levelIdentifier == null)
        {
            return false;
        }

        OwnFlightData result;
        return bestFlights.TryGetValue(levelIdentifier.levelName, out result) &&
               result.score >= -10f;
    }

    /// <summary>
    /// A minimum XP level or star requirement of 0 means no requirement, while the coin price and
    /// endless distance are always compared.
    /// </summary>
    public bool IsLevelUnlockable(
        LevelIdentifier endlessLevelIdentifier,
        LevelUnlockRequirements unlockRequirements)
    {
        return Coins >= unlockRequirements.coinsPrice
               && (unlockRequirements.minimumXpLevel == 0 || GetCurrentLevel() >= unlockRequirements.minimumXpLevel)
               && (BestDistanceInLevel(endlessLevelIdentifier) >= unlockRequirements.requiredDistanceInEndlessLevel)
               && (unlockRequirements.requiredStarsInStuntLevels == 0
                   || SingletonManager.LevelManager.StarsAchievedInWorld(endlessLevelIdentifier.world) >=
                   unlockRequirements.requiredStarsInStuntLevels);
    }

    /// <summary>
    /// Only an existing entry is raised to 0; a level with no entry stays without one.
    /// </summary>
    public void MarkLevelAsPlayed(LevelIdentifier levelIdentifier)
    {
        OwnFlightData result;
        if (bestFlights.TryGetValue(levelIdentifier.levelName, out result))
        {
            result.score = Mathf.Max(0f, result.score);
        }
    }

    public bool LevelHasBeenPlayed(LevelIdentifier levelIdentifier)
    {
        OwnFlightData result;
        return bestFlights.TryGetValue(levelIdentifier.levelName, out result) &&
               result.score >= 0f;
    }

    /// <summary>
    /// Returns true when the new flight becomes the best; experience, coins and trophies are
    /// granted before that comparison, so they are earned even when the result is not stored.
    /// </summary>
    public bool UpdateResults(
        LevelIdentifier levelIdentifier, float distance, float timeInSeconds,
        int starsAchieved, BirdType birdType)
    {
        // Flights over the distance or one-hour limits are rejected before any reward.
        if (distance > LongestPossibleDistance || timeInSeconds > LongestPossiblePlayTime)
        {
            return false;
        }

        if (!bestFlights.ContainsKey(levelIdentifier.levelName))
        {
            // Tropic is unlocked on its first result; any other level without an entry is
            // rejected.
            if (levelIdentifier.levelName == "Tropic")
            {
                // When saving the game for the first time, the tropic level result expects
                // to be present
                MarkLevelAsUnlocked(levelIdentifier);
            }
            else
            {
                return false;
            }
        }

        OwnFlightData worseResult = bestFlights[levelIdentifier.levelName];
        OwnFlightData currentFlightData = null;
        // Outside play mode the replay manager is not read and the replay is empty.
        string replay = Application.isPlaying ? SingletonManager.ReplayManager.SavedReplay : string.Empty;
        int oldExperience = Experience;
        switch (levelIdentifier.levelType)
        {
            case LevelType.Endless:
                currentFlightData = OwnFlightData.EndlessLevel(levelIdentifier.version, distance, replay, birdType);
                // Experience is floor(distance) times xpPerMeter, so 123.7 metres at 2 per metre
                // gives 246.
                Experience += Mathf.FloorToInt(distance) * ConfigurationManager.ProgressionParameters.xpPerMeter;
                break;
            case LevelType.Stunt:
                EconomyParameters.LevelEconomyParameters worldEconomyParams =
                    ConfigurationManager.EconomyParameters.GetWorldEconomyParams(levelIdentifier.world);
                LevelUnlockRequirements unlockRequirements =
                    ConfigurationManager.MapData.GetUnlockRequirements(levelIdentifier);
                int oldStarsAchieved = worseResult.starsAchieved;

                // Rewards are paid only for stars newly earned: going from 1 to 3 stars pays for
                // stars 2 and 3.
                if (oldStarsAchieved < starsAchieved)
                {
                    for (int i = oldStarsAchieved + 1; i <= starsAchieved; i++)
                    {
                        Experience += worldEconomyParams.GetXpRewardForStuntStars(i, unlockRequirements);
                        // Coins changes through the property directly, so no CoinsChanged message
                        // is sent here.
                        Coins += worldEconomyParams.GetCoinsRewardForStuntStars(i, unlockRequirements);
                    }
                }

                currentFlightData = OwnFlightData.StuntLevel(levelIdentifier.version, timeInSeconds,
                                                             starsAchieved, replay, birdType);
                break;
            case LevelType.Racing:
                // Trophies come from the stored best flight, so a race that was not finished keeps
                // the earlier count.
                int oldTrophyAchieved = worseResult.Trophies;
                bool playerHasCrossedTheLine = starsAchieved > 0;
                if (!playerHasCrossedTheLine)
                {
                    // The player didn't finish the race, save only the accumulated time and don't update the
                    // trophies or give rewards.

                    currentFlightData = OwnFlightData.RacingLevel(
                        levelIdentifier.version,
                        timeInSeconds,
                        oldTrophyAchieved,
                        replay,
                        birdType);
                }
                else
                {
                    RacingLevelConfiguration raceConfiguration =
                        LevelManager.GetRaceConfiguration(levelIdentifier);
                    // Without a race configuration the trophy count is kept unchanged and no
                    // reward is given.
                    if (raceConfiguration == null)
                    {
                        currentFlightData = OwnFlightData.RacingLevel(
                            levelIdentifier.version,
                            timeInSeconds,
                            oldTrophyAchieved,
                            replay,
                            birdType);
                    }
                    else
                    {
                        int newTrophyAchieved =
                            raceConfiguration.CalculateNextTrophyAchieved(timeInSeconds, oldTrophyAchieved);
                        currentFlightData = OwnFlightData.RacingLevel(
                            levelIdentifier.version,
                            timeInSeconds,
                            newTrophyAchieved,
                            replay,
                            birdType);
                        // Give experience reward to the player on each trophy achieved.
                        for (int i = oldTrophyAchieved; i < newTrophyAchieved; i++)
                        {
                            Experience += raceConfiguration.GetExperienceRewardForTrophy(i);
                        }

                        // Override score if trophies do increase, because the score is the criteria to replace
                        // the current best result with a new result.
                        if (worseResult.score > currentFlightData.score &&
                            newTrophyAchieved > oldTrophyAchieved)
                        {
                            currentFlightData = OwnFlightData.RacingLevel(
                                worseResult.levelVersion,
                                worseResult.timeInSeconds,
                                newTrophyAchieved,
                                worseResult.replay,
                                birdType);
                        }

                        break; // exit the racing case if raceConfiguration != null
                    }
                }

                break; // normal racing case end
            default:
                return false;
        }

        // Crossing the beginner threshold on this flight refills every life.
        if (oldExperience < BeginnerExperienceThreshold
            && Experience >= BeginnerExperienceThreshold)
        {
            lifeManager.ConsumeResources(-LifeManager.MaximumLifeCount);
        }

        // Only a strictly higher old score keeps the old flight, so an equal score is replaced.
        bool oldIsTheBest = worseResult.score > currentFlightData.score;
        if (DebugManager.publishAllFlights)
        {
            oldIsTheBest = false;
        }

        if (oldIsTheBest)
        {
            return false;
        }

        bestFlights[levelIdentifier.levelName] = currentFlightData;
        return true;
    }

    /// <summary>
    /// Adds a flight to an existing level's stats, or starts new stats from this one session.
    /// </summary>
    public void AccumulatePlaytime(LevelIdentifier levelIdentifier, int secondsPlayed)
    {
        if (levelStatistics.ContainsKey(levelIdentifier.levelName))
        {
            levelStatistics[levelIdentifier.levelName].AddFlight(secondsPlayed);
        }
        else
        {
            levelStatistics[levelIdentifier.levelName] = new LevelStats(secondsPlayed);
        }
    }

    public long GetAccumulatedPlayTime(LevelIdentifier levelIdentifier)
    {
        LevelStats playTimeValue;
        // A level with no stats reads as 0 seconds and 0 attempts.
        return levelStatistics.TryGetValue(levelIdentifier.levelName, out playTimeValue)
                   ? playTimeValue.playtime : 0L;
    }

    public int GetNumberOfAttempts(LevelIdentifier levelIdentifier)
    {
        LevelStats playTimeValue;
        return levelStatistics.TryGetValue(levelIdentifier.levelName, out playTimeValue)
                   ? playTimeValue.sessionCount : 0;
    }

    /// <summary>
    /// Sums playtime over every level in levelStatistics.
    /// </summary>
    public long GetTotalPlayTime()
    {
        long totalPlaytime = 0L;
        foreach (LevelStats timePerLevelName in levelStatistics.Values)
        {
            totalPlaytime += timePerLevelName.playtime;
        }

        return totalPlaytime;
    }

    /// <summary>Retrieves best level record, or null if there is none.</summary>
    internal OwnFlightData BestFlightDataInLevel(LevelIdentifier levelIdentifier)
    {
        OwnFlightData result;
        return bestFlights.TryGetValue(levelIdentifier.levelName, out result) ? result : null;
    }

    public float BestDistanceInLevel(LevelIdentifier levelIdentifier)
    {
        OwnFlightData result;
        // A missing level reads 0, and stored distances are capped at LongestPossibleDistance.
        return bestFlights.TryGetValue(levelIdentifier.levelName, out result)
                   ? Mathf.Min(LongestPossibleDistance, result.distance)
                   : 0f;
    }

    public float BestTimeInLevel(LevelIdentifier levelIdentifier)
    {
        OwnFlightData result;
        return bestFlights.TryGetValue(levelIdentifier.levelName, out result)
                   ? Mathf.Min(LongestPossiblePlayTime, result.timeInSeconds)
                   : 0f;
    }

    /// <summary>
    /// Returns the most advanced stage reached in the endless level of the relative world
    /// </summary>
    public int StageReachedInWorld(Generation.World world)
    {
        LevelIdentifier endlessLevel = LevelManager.GetEndlessLevelIdentifier(world);
        return StageReachedInLevel(endlessLevel);
    }

    /// <summary>
    /// Non-endless levels always report stage 0; endless levels feed the best distance into a
    /// CheckpointCalculator.
    /// </summary>
    public int StageReachedInLevel(LevelIdentifier levelIdentifier)
    {

        if (levelIdentifier.levelType != LevelType.Endless)
        {
            return 0;
        }
        else
        {
            CheckpointCalculator calculator = new CheckpointCalculator(levelIdentifier);
            float levelDistance = BestDistanceInLevel(levelIdentifier);
            calculator.Reset(levelDistance, levelIdentifier);
            return calculator.currentStage;
        }
    }

    public string BestFlightReplayInLevel(LevelIdentifier levelIdentifier)
    {
        OwnFlightData result;
        // A missing level gives a null replay rather than an empty string.
        return bestFlights.TryGetValue(levelIdentifier.levelName, out result) ? result.replay : null;
    }

    public int StarsAchievedInLevel(LevelIdentifier levelIdentifier)
    {
        OwnFlightData result;
        return bestFlights.TryGetValue(levelIdentifier.levelName, out result)
                   ? result.starsAchieved
                   : 0;
    }

    public int TrophiesAchievedInLevel(LevelIdentifier levelIdentifier)
    {
        if (levelIdentifier == null)
        {
            return 0;
        }

        OwnFlightData result;
        // Capped at the level's maximum trophy count, so stored trophies above it read as the
        // maximum.
        return bestFlights.TryGetValue(levelIdentifier.levelName, out result)
                   ? Mathf.Min(result.Trophies, LevelManager.GetMaxTrophies(levelIdentifier))
                   : 0;
    }

    public float ScoreForLevel(LevelIdentifier levelIdentifier)
    {
        if (levelIdentifier == null)
        {
            // -100 is below every state threshold, so a null or unknown level reads as hidden and
            // locked.
            return -100f;
        }

        OwnFlightData result;
        return bestFlights.TryGetValue(levelIdentifier.levelName, out result)
                   ? result.score
                   : -100f;
    }

    /// <summary>
    /// Overwrites the star count without comparing, so it can also lower it; levels without an
    /// entry are ignored.
    /// </summary>
    public void UpdateGoalsAchievedInLevel(LevelIdentifier levelIdentifier, int newStarsAchieved)
    {
        OwnFlightData result;
        if (bestFlights.TryGetValue(levelIdentifier.levelName, out result))
        {
            result.starsAchieved = newStarsAchieved;
        }
    }

    public IEnumerable<int> GetCollectedKeyIndices(LevelIdentifier levelIdentifier)
    {
        // A level with no keys gives an empty array.
        return collectedKeys.ContainsKey(levelIdentifier.levelName)
                   ? collectedKeys[levelIdentifier.levelName].KeyIndices
                   : new int[0] /* No keys */;
    }

    public bool KnownTransaction(string transactionIdentifier)
    {
        return transactions.ContainsKey(transactionIdentifier);
    }

    /// <summary>
    /// Returns false and grants nothing for a transaction already recorded; a product with both
    /// coin and key values grants both.
    /// </summary>
    public bool PurchasedProduct(ProductData product, string transactionIdentifier)
    {
        if (transactions.ContainsKey(transactionIdentifier))
        {
            return false;
        }

        bool isCoinPurchase = product.coinValue > 0;
        if (isCoinPurchase)
        {
            CoinsPurchased(product.coinValue);
        }

        bool isKeyPurchase = product.keyValue > 0;
        if (isKeyPurchase)
        {
            KeysPurchased(product.keyValue);
        }

        // The transaction is recorded after granting so any repeat of the same identifier is
        // ignored.
        transactions[transactionIdentifier] = product.GetValue();
        HasUnsynchronizedPurchases = true;

        return true;
    }

    private void CoinsPurchased(int quantity)
    {
        LogProgress("purchase_coins", quantity.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    string.Empty);
        AddCoins(quantity, true);
        SingletonManager.StateManager.messenger.CoinsChanged();
    }

    private void KeysPurchased(int quantity)
    {
        LogProgress("purchase_keys", quantity.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    string.Empty);
        AddKeys(quantity, true);
        SingletonManager.StateManager.messenger.KeysChanged();
    }

    /// <summary>
    /// Does nothing outside play mode; otherwise logs a local-time timestamp together with the
    /// current experience, coins and keys.
    /// </summary>
    public void LogProgress(string action, string actionData1, string actionData2)
    {
        if (!Application.isPlaying)
        {
            return;
        }

        string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        SingletonManager.ProgressManager.LogProgress(
            timestamp, Experience, Coins, Keys, action, actionData1, actionData2);
    }

    public static void CloseProgressLog()
    {
    }

    /// <summary>
    /// An endless level that the current XP level allows takes priority; a challenge level is
    /// chosen only when none is found.
    /// </summary>
    public void UpdatePendingLevelToReveal()
    {
        pendingLevelToReveal = ConfigurationManager.EconomyParameters.GetNewEndlessLevelWithLowerXpRequirement(
            this,
            GetCurrentLevel());

        if (pendingLevelToReveal == null)
        {
            pendingLevelToReveal = ConfigurationManager.MapData.GetNewChallengeLevelToReveal(this);
        }
    }

    /// <summary>
    /// Uses the given XP level and, when needed, a challenge level limited to the world's reached
    /// stage; it also replaces pendingLevelToReveal.
    /// </summary>
    public bool ExistsPendingLevelToReveal(Generation.World world, int xpLevel)
    {
        pendingLevelToReveal = ConfigurationManager.EconomyParameters.GetNewEndlessLevelWithLowerXpRequirement(this, xpLevel);

        if (pendingLevelToReveal == null)
        {
            int stage = StageReachedInWorld(world);
            pendingLevelToReveal = ConfigurationManager.MapData.GetNewChallengeLevelToRevealInWorld(this, world, stage);
        }


        return pendingLevelToReveal != null;
    }

    public void UpdateUnlockableItemsToShow()
    {
        UpdateUnlockableBirdToShow();
        UpdateUnlockableEndlessLevelToShow();
    }

    public bool UpdateUnlockableEndlessLevelToShow()
    {
        // The current coin balance and the last seen price are passed to choose the level to show;
        // an empty result means none.
        NewUnlockableEndlessLevel = ConfigurationManager.EconomyParameters.NewUnlockableEndlessLevelNameWithLowerPrice(
            this,
            minimumPriceOfNewEndlessLevelShown,
            Coins);
        return (NewUnlockableEndlessLevel != string.Empty);
    }

    /// <summary>
    /// Update the variables that hold the price of the next bird with 
    /// lower price. We need two comparisons because when the player
    /// closes the popup without clicking to see the details of a
    /// new bird, the minimum price for the new bird should not be
    /// updated. We will still show it next time.
    /// </summary>
    public void UpdateUnlockableBirdToShow()
    {
        // Same lookup for birds, but keyed on the key balance and returning nothing.
        NewUnlockableBirdType = ConfigurationManager.EconomyParameters.NewUnlockableBirdTypeWithLowerPrice(
            this,
            minimumPriceOfNewBirdShown,
            Keys);
    }

    /// <summary>
    /// Clears the shown level and stores the given coin amount as the new minimum price for later
    /// lookups.
    /// </summary>
    public void MarkUnlockableEndlessLevelAsSeen(int coins)
    {
        NewUnlockableEndlessLevel = string.Empty;
        minimumPriceOfNewEndlessLevelShown = coins;
    }

    public void MarkUnlockableBirdAsSeen(int keys)
    {
        // Clears the shown bird and stores the given key amount as the new minimum price.
        NewUnlockableBirdType = BirdType.Undefined;
        minimumPriceOfNewBirdShown = keys;
    }

    public bool IsNewItemAvailable(UnlockableItemAvailable.ItemType itemType)
    {
        switch (itemType)
        {
            case UnlockableItemAvailable.ItemType.Birds:
                return NewUnlockableBirdType != BirdType.Undefined;
            case UnlockableItemAvailable.ItemType.Levels:
                // Levels count as new when an unlockable endless level is named or a level is
                // waiting to be revealed.
                return NewUnlockableEndlessLevel != string.Empty || pendingLevelToReveal != null;
            default:
                return false;
        }
    }

    public void SetAchievementBadgesCollected(AchievementType type, int badgesCollected)
    {
        achievementsBadgeCount[type] = badgesCollected;
    }

    public int GetAchievementBadgesCollected(AchievementType type)
    {
        int badgesCollected;
        if (achievementsBadgeCount.TryGetValue(type, out badgesCollected))
        {
            return badgesCollected;
        }

        // A missing type is stored as 0 before returning, so it will appear in later saves.
        achievementsBadgeCount[type] = 0;
        return 0;
    }

    /// <summary>
    /// Clears goals on every stored flight through DeleteGoalsAchieved.
    /// </summary>
    public void DeleteAllGoalsAchieved()
    {
        foreach (KeyValuePair<string, OwnFlightData> nameLevelDataPair in bestFlights)
        {
            nameLevelDataPair.Value.DeleteGoalsAchieved();
        }
    }

    public static void DeleteLogFile()
    {
    }

    public int GetCurrentVideoCoinPayout()
    {
        EconomyParameters economyParameters = ConfigurationManager.EconomyParameters;
        // The payout grows with level and stops at the cap: base 10, increment 5 at level 4 gives
        // 30, which a cap of 25 reduces to 25.
        return Math.Min(economyParameters.coinPayoutBase + GetCurrentLevel() * economyParameters.coinPayoutIncrement,
                        economyParameters.coinPayoutCap);
    }

    /// <summary>
    /// Goes through every World value, skips worlds whose mapped level is not endless or has no
    /// flight, and updates endless flights recorded before the version threshold.
    /// </summary>
    private void ClampEndlessLevelFlights()
    {
        foreach (Generation.World world in Enum.GetValues(typeof(Generation.World)))
        {
            LevelIdentifier endlessLevelIdentifier =
                SingletonManager.StateManager.mapDataParameters.GetEndlessLevelFromWorld(world);
            if (endlessLevelIdentifier.levelType != LevelType.Endless)
            {
                continue;
            }

            OwnFlightData levelIdentifierOwnFlightData = BestFlightDataInLevel(endlessLevelIdentifier);
            if (levelIdentifierOwnFlightData == null)
            {
                continue;
            }

            if (levelIdentifierOwnFlightData.levelVersion < LevelVersionJune2015)
            {
                if (SingletonManager.debug)
                {
                    Debug.Log("Fixing flights for level " + endlessLevelIdentifier.levelName);
                }

                // The flight is moved to the current level version, so it is updated only once.
                levelIdentifierOwnFlightData.levelVersion = endlessLevelIdentifier.version;
                // Distances at or above the cap are clamped, the score is set to the same value,
                // and the replay is cleared.
                if (levelIdentifierOwnFlightData.distance >= MaxDistanceAllowedForOldVersion)
                {
                    levelIdentifierOwnFlightData.distance = MaxDistanceAllowedForOldVersion;
                    levelIdentifierOwnFlightData.score = MaxDistanceAllowedForOldVersion;
                    levelIdentifierOwnFlightData.replay = string.Empty;
                }

                // Marked as changed so the updated flights are written on the next save.
                HasLocalChanges = true;
            }
        }
    }
}
