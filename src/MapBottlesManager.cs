/*
 * Tracks a fractional bottle count that regrows over time up to a cap, and decides how many
 * bottles the map should spawn and what each opened bottle pays. A single static Configuration,
 * loaded from JSON through UpdateConfiguration, holds the rates and a keys-per-bottle probability
 * table that is built once at load. BottlesToGenerate and CollectBottleReward both read the
 * approximate epoch time. CollectBottleReward first records the opening, then rolls between keys
 * and coins and hands the amount to the bottle's animation, whose callback credits progress.
 * Serialize, SerializeDiff and Deserialize persist the two state fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class MapBottlesManager : ISerializeJSON<MapBottlesManager>
{
    /// <summary>
    /// Holds raw tuning values plus quantities derived from them; KeyRewardProbabilities stays null
    /// until Load has run.
    /// </summary>
    private class Configuration
    {
        public bool BottlesEnabled
        {
            // BottlesToGenerate returns 0 when this is false, so a zero keys probability also
            // stops coin bottles from appearing.
            get { return KeysRewardProbability > 0; }
        }

        /// <summary>
        /// Treated as seconds by BottlesPerDay, and also used as the divisor that turns elapsed
        /// epoch time into regrown bottles.
        /// </summary>
        public int BottleGenerationTime { get; private set; }
        public int MaxBottlesInMap { get; private set; }

        private float MeanKeysPerDay { get; set; }
        public int MaxKeysPerBottle { get; private set; }
        public int MinKeysPerBottle { get; private set; }
        public float KeysRewardProbability { get; private set; }
        public IList<float> KeyRewardProbabilities { get; private set; }

        public int CoinsPerXpLevel { get; private set; }

        // Keys distribution configuration

        private float BottlesPerDay
        {
            // Example: a generation time of 3600 gives 86400 / 3600 = 24 bottles per day.
            get { return (24 * 3600f) / BottleGenerationTime; }
        }
        private float MeanKeysPerBottle
        {
            // Keys per day spread over only the bottles that give keys; e.g. 12 keys a day, 24
            // bottles and probability 0.25 give 6 key bottles and a mean of 2 keys each.
            get { return MeanKeysPerDay / (BottlesPerDay * KeysRewardProbability); }
        }
        public int PossibleKeyRewards
        {
            // Count of distinct rewards, both ends included; min 1 and max 5 give 5 slots.
            get { return (MaxKeysPerBottle - MinKeysPerBottle) + 1; }
        }

        // Configuration

        public void Load(JSONObject jsonObject)
        {
            BottleGenerationTime = (int)jsonObject.GetField("bottleGenerationTime").n;
            MaxBottlesInMap = (int)jsonObject.GetField("maxBottlesInMap").n;
            MeanKeysPerDay = jsonObject.GetField("meanKeysPerDay").n;
            MaxKeysPerBottle = (int)jsonObject.GetField("maxKeysPerBottle").n;
            MinKeysPerBottle = (int)jsonObject.GetField("minKeysPerBottle").n;
            KeysRewardProbability = jsonObject.GetField("keysRewardProbability").n;
            CoinsPerXpLevel = (int) jsonObject.GetField("coinsPerXpLevel").n;

            // Must follow the assignments, because the probability table depends on every loaded
            // value.
            Refresh();
        }

        private void Refresh()
        {
            KeyRewardProbabilities = CalculateKeyRewardProbabilities();
        }

        // Keys probability distribution

        private float[] CalculateKeyRewardProbabilities()
        {
            // Slot i holds the chance of receiving MinKeysPerBottle + i keys; when an all-zero
            // array is returned, CalculateKeysReward always falls through to MaxKeysPerBottle.
            float[] probabilities = new float[PossibleKeyRewards];

            if (!BottlesEnabled)
            {
                return probabilities;
            }
            
            // Synthetize geometrical distribution that fits input data.

            if (!(MeanKeysPerBottle > MinKeysPerBottle) || !(MeanKeysPerBottle < MaxKeysPerBottle))
            {
                // Geometric weights over min..max can only produce a mean strictly between the two
                // ends, so no multiplier exists in this case and the table is left at zero.
                Debug.LogError("Current mean keys per round (" + MeanKeysPerBottle + ") impossible to reach with current min and max key reward values.");
                return probabilities;
            }
            
            // Ratio r between neighbouring slot weights: r below 1 favours small rewards, r above
            // 1 favours large ones.
            float probabilityMultiplier = CalculateKeyRewardProbabilityMultiplier();

            float probabilitySum = 0;
            // Builds weights 1, r, r², ... and their sum, then scales them to total 1. Example:
            // min 1, max 3, r 0.5 gives 1, 0.5, 0.25 (sum 1.75), which becomes 0.571, 0.286, 0.143
            // with a mean of about 1.57 keys.
            float probability = 1;
            for (int i = 0; i < PossibleKeyRewards; i++)
            {
                probabilitySum += probability;
                probabilities[i] = probability;
                probability *= probabilityMultiplier;
            }
            float invProbabilitySum = 1f / probabilitySum;
            for (int i = 0; i < PossibleKeyRewards; i++)
            {
                probabilities[i] *= invProbabilitySum;
            }
            
            return probabilities;
        }

        /// <summary>
        /// Searches for the r whose mean equals MeanKeysPerBottle. Each step moves half the
        /// distance between the last two tried values, upward when the mean is too low. It starts
        /// at 50 after 100, so it goes to 75 or 25, then moves by 12.5, and so on. Because the
        /// steps halve, every value it tries lies between 0 and 100.
        /// </summary>
        private float CalculateKeyRewardProbabilityMultiplier()
        {
            float lastValue = 100f;
            const float step = 1;

            float testValue = 50;
            float result = 1;
            
            while (Mathf.Abs(result) > 0.001f)
            {
                result = EvaluateKeyRewardProbabilityMultiplier(testValue, MeanKeysPerBottle);
                float newValue = testValue;
                
                // A negative error means the mean is below the target, so r rises; a positive
                // error lowers it.
                testValue += Math.Abs(testValue - lastValue) * 0.5f * (result < 0 ? step : -step);
                lastValue = newValue;
            }

            // After the loop, lastValue equals the value whose error fell within 0.001.
            return lastValue;
        }

        /// <summary>
        /// Computes the weighted mean reward for r = testValue and returns how far it is from the
        /// target. Example: r 1, min 1, max 3 gives (1+2+3)/3 = 2.
        /// </summary>
        private float EvaluateKeyRewardProbabilityMultiplier(float testValue, float expectedResult)
        {
            float result = MinKeysPerBottle;
            
            float probabilitySum = 1f;
            float probability = 1f;
            for (int i = 1; i < PossibleKeyRewards; i++)
            {
                probability *= testValue;
                result += (i + MinKeysPerBottle) * probability;
                probabilitySum += probability;
            }

            result /= probabilitySum;

            return result - expectedResult;
        }
    }

    private const string LastBottlesAmountKey = "lastBottlesAmount";
    private const string LastBottleOpeningTimeKey = "lastBottleOpeningTime";

    /// <summary>
    /// Shared by every instance, so a single UpdateConfiguration call changes the rewards for all
    /// of them.
    /// </summary>
    private static readonly Configuration Config = new Configuration();

    // Serialized
    private float lastBottlesAmount;
    /// <summary>
    /// lastBottlesAmount is the fractional count left at lastBottleOpeningTime; a time of 0 means
    /// no opening has been recorded yet.
    /// </summary>
    private long lastBottleOpeningTime;

    public MapBottlesManager()
    {
        lastBottlesAmount = 0;
    }

    public MapBottlesManager(JSONObject jsonObject)
    {
        Deserialize(jsonObject);
    }

    /// <summary>
    /// May return a negative number when the map already holds more bottles than the floored
    /// amount. Example: 1.5 stored plus two generation periods gives 3.5. That is capped at a
    /// maximum of 3, floored to 3, and minus 1 existing bottle leaves 2.
    /// </summary>
    public int BottlesToGenerate(bool testing, int currentBottlesCount)
    {
        long? currentTime = SingletonManager.TimeManager.ApproximateTimeSinceEpoch;
        if (!currentTime.HasValue || !Config.BottlesEnabled)
        {
            return 0;
        }

        // The first call only starts the clock and saves it, so bottles begin regrowing from this
        // moment.
        if (lastBottleOpeningTime == 0)
        {
            lastBottleOpeningTime = currentTime.Value;
            SingletonManager.ProgressManager.UpdateProgress();
            return 0;
        }

        int bottlesToGenerate = Mathf.FloorToInt(CurrentBottlesAmount(currentTime.Value)) - currentBottlesCount;

        // For Testing Map Screens in Editor
        if (testing)
        {
            // Forces a total of two bottles on the map whatever the elapsed time.
            bottlesToGenerate = 2 - currentBottlesCount;
        }

        return bottlesToGenerate;
    }

    /// <summary>
    /// Stays the same for every call within one generation period; time 7200 with a period of 3600
    /// gives 2.
    /// </summary>
    public int GetBottlesSeed()
    {
        long? currentTime = SingletonManager.TimeManager.ApproximateTimeSinceEpoch;
        if (!currentTime.HasValue)
        {
            return 0;
        }

        return Mathf.FloorToInt((float) currentTime.Value / Config.BottleGenerationTime);
    }

    public void CollectBottleReward(MapBottle bottle)
    {
        // Returns false only when the time is unknown; in that case coins are paid and the opening
        // is not recorded.
        bool keyOpening = UpdateLastOpenedBottle();
        if (!keyOpening)
        {
            bottle.AnimateCoins(CalculateCoinsReward(), ReceiveCoins);
            return;
        }

        // Keys are given when the roll falls below the probability; 0.3 gives keys on about 30% of
        // the key rolls.
        bool giveKeys = Random.Range(0.0f, 1.0f) < Config.KeysRewardProbability;
        if (giveKeys)
        {
            bottle.AnimateKeys(CalculateKeysReward(), ReceiveKeys);
        }
        else
        {
            bottle.AnimateCoins(CalculateCoinsReward(), ReceiveCoins);
        }
    }

    private void ReceiveKeys(int amount)
    {
        // Called back by the bottle's key animation with the amount chosen by CalculateKeysReward.
        SingletonManager.Progress.AddKeys(amount);
        SingletonManager.ProgressManager.UpdateProgress();

        if (GoogleAnalyticsHelper.Verbose)
        {
            GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Progress, "OpenedBottle", "Keys", amount);
        }
    }

    private void ReceiveCoins(int amount)
    {
        // Called back by the bottle's coin animation; analytics are logged only in verbose mode,
        // as for keys.
        SingletonManager.Progress.AddCoins(amount);
        SingletonManager.ProgressManager.SaveProgressState();

        if (GoogleAnalyticsHelper.Verbose)
        {
            GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Progress, "OpenedBottle", "Coins", amount);
        }
    }

    /// <summary>
    /// Takes the opened bottle away from the regrown amount and restarts the clock. Example: 2.4
    /// becomes a stored 1.4 at the current time, and an amount of 0.3 leaves -0.7, which must
    /// regrow before the next whole bottle.
    /// </summary>
    private bool UpdateLastOpenedBottle()
    {
        long? currentTime = SingletonManager.TimeManager.ApproximateTimeSinceEpoch;
        if (!currentTime.HasValue)
        {
            return false;
        }

        float currentBottleAmount = CurrentBottlesAmount(currentTime.Value);
        lastBottlesAmount = Mathf.Min(Config.MaxBottlesInMap, currentBottleAmount - 1);
        lastBottleOpeningTime = currentTime.Value;
        
        SingletonManager.ProgressManager.SaveProgressState();
        
        return true;
    }

    private float CurrentBottlesAmount(long currentTimeSinceEpoch)
    {
        // Stored amount plus elapsed periods, capped at MaxBottlesInMap; 1.5 plus 7200 / 3600
        // gives 3.5 before the cap.
        return Mathf.Min(Config.MaxBottlesInMap, lastBottlesAmount + ((float) (currentTimeSinceEpoch - lastBottleOpeningTime) / Config.BottleGenerationTime));
    }

    /// <summary>
    /// Inverse-CDF sampling over the table: slots are summed until the sum passes the roll.
    /// MaxKeysPerBottle is the fallback when rounding or an all-zero table keeps the sum from
    /// exceeding the roll.
    /// </summary>
    private int CalculateKeysReward()
    {
        float randomNumber = Random.Range(0.0f, 1.0f);
        float density = 0;
        for (int i = 0; i < Config.PossibleKeyRewards; i++)
        {
            density += Config.KeyRewardProbabilities[i];
            if (density > randomNumber)
            {
                return Config.MinKeysPerBottle + i;
            }
        }
        
        return Config.MaxKeysPerBottle;
    }

    private int CalculateCoinsReward()
    {
        // Example: 10 coins per level at level 7 gives 70.
        return Config.CoinsPerXpLevel * SingletonManager.Progress.GetCurrentLevel();
    }

    public void Deserialize(JSONObject jsonObject)
    {
        lastBottlesAmount = jsonObject.GetField(LastBottlesAmountKey).n;
        // A corrupt non-finite amount is reset to 0 rather than carried into CurrentBottlesAmount.
        lastBottlesAmount = float.IsNaN(lastBottlesAmount) || float.IsInfinity(lastBottlesAmount) ? 0 : lastBottlesAmount;
        string lastOpenedBottleString = jsonObject.GetField(LastBottleOpeningTimeKey).str;
        // The time is stored as a string so the full 64-bit value survives, which a float number
        // field could not hold exactly. A missing string resets it to 0, which restarts the clock.
        lastBottleOpeningTime = lastOpenedBottleString == null ? 0 : Int64.Parse(lastOpenedBottleString);
    }

    public JSONObject Serialize()
    {
        return SerializeDiff(null);
    }

    /// <summary>
    /// With a reference, only the fields that changed are written; the float is compared with
    /// Mathf.Approximately and the time exactly. A null reference writes both fields.
    /// </summary>
    public JSONObject SerializeDiff(MapBottlesManager reference)
    {
        JSONObject json = new JSONObject();

        if (reference == null || !Mathf.Approximately(reference.lastBottlesAmount, lastBottlesAmount))
        {
            json.AddField(LastBottlesAmountKey, lastBottlesAmount);
        }
        if (reference == null || reference.lastBottleOpeningTime != lastBottleOpeningTime)
        {
            json.AddField(LastBottleOpeningTimeKey, lastBottleOpeningTime.ToString());
        }

        return json;
    }

    public static void UpdateConfiguration(JSONObject configJson)
    {
        Config.Load(configJson);
    }
}
