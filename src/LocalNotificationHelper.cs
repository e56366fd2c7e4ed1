/*
 * Builds reminder texts from the player's progress and schedules them as Android local
 * notifications. Locked birds and locked endless levels are gathered by price, and unlocked
 * endless levels by distance to their next checkpoint. All three use sorted dictionaries, so the
 * first entry is the cheapest or closest. GenerateNotificationMessages turns the first two entries
 * of each into an ordered message list. ScheduleAndroidNotifications then replaces notification
 * ids 0 to 3 with up to three of those messages plus an optional wings-recovered reminder.
 */
using System;
using System.Collections.Generic;
using Generation;
using UnityEngine;

using Random = UnityEngine.Random;

class LocalNotificationHelper
{
    /// <summary>
    /// Returns without touching notifications until the state manager reports it is up and running.
    /// </summary>
    public static void UpdateLocalNotifications()
    {
        if (!State.StateManager.UpAndRunning)
            return;

        SortedDictionary<float, LevelIdentifier> levelsByDistanceToNextStage = 
            new SortedDictionary<float, LevelIdentifier>();
        SortedDictionary<int, LevelIdentifier> lockedLevelsByPrice = 
            new SortedDictionary<int, LevelIdentifier>();
        SortedDictionary<int, BirdType> lockedBirdsByPrice = 
            new SortedDictionary<int, BirdType>();

        CalculateDistancesToNextStage(lockedLevelsByPrice, levelsByDistanceToNextStage);
        CalculateBirdUnlockPrices(lockedBirdsByPrice);
        List<string> messages = 
            GenerateNotificationMessages (levelsByDistanceToNextStage, lockedLevelsByPrice, lockedBirdsByPrice);

        ScheduleAndroidNotifications (messages);
    }

    /// <summary>
    /// With no messages it returns before cancelling, so notifications already scheduled stay in
    /// place. Otherwise ids 0 to 3 are cancelled and resent at 1, 5 and 10 days. Math.Min reuses
    /// the last message when there are fewer than three, so with two messages ids 1 and 2 both get
    /// messages[1].
    /// </summary>
    static void ScheduleAndroidNotifications (List<string> messages)
    {
        int lastIndex = messages.Count - 1;
        if (lastIndex < 0)
            return;

        for (int n = 0; n < 4; n++)
            AndroidLocalNotification.CancelNotification (n);

        // Seconds in a day, so the delays passed to SendAndroidNotification are in seconds.
        long oneDay = 24 * 60 * 60;
        
        SendAndroidNotification (0, messages [0],							1 * oneDay);
        SendAndroidNotification (1, messages [Math.Min (1, lastIndex)], 	5 * oneDay);
        SendAndroidNotification (2, messages [Math.Min (2, lastIndex)],	10 * oneDay);
        // Id 3 is rescheduled only while LifeLevel is below 2, with the delay set to
        // TimeToFullLife truncated to whole seconds. Otherwise it stays cancelled.
        if (SingletonManager.Progress.LifeLevel < 2f)
            SendAndroidNotification (3, Language.GetText("notification.wingsrecovered"), 
                (long)SingletonManager.Progress.TimeToFullLife);
    }

    /// <summary>
    /// Every notification uses the same title, colour and icon; only id, text and delay vary.
    /// </summary>
    public static void SendAndroidNotification (int id, string message, long delay)
    {
        AndroidLocalNotification.SendNotification (id, delay, "Oddwings Escape", message,
            new Color32 (0, 0, 0, 0), true, true, true, "app_icon");
    }

    /// <summary>
    /// Copies each sorted dictionary into a list so entries can be indexed by rank. The order is
    /// fixed: the cheapest bird and level as available, then as soon available, then the closest
    /// fly-further goal, then the same four checks for the second-cheapest entries. For any one
    /// item the available and soon checks exclude each other, because available needs the price
    /// within the balance and soon needs a shortfall of at least 1.
    /// </summary>
    static List<string> GenerateNotificationMessages (SortedDictionary<float, LevelIdentifier> levelsByDistanceToNextStage,
                                                      SortedDictionary<int, LevelIdentifier> lockedLevelsByPrice,
                                                      SortedDictionary<int, BirdType> lockedBirdsByPrice)
    {
        List<string> messages = new List<string>();

        List<KeyValuePair<float, LevelIdentifier>> levels =
            new List<KeyValuePair<float, LevelIdentifier>>(levelsByDistanceToNextStage);
        List<KeyValuePair<int, LevelIdentifier>> lockedLevels =
            new List<KeyValuePair<int, LevelIdentifier>>(lockedLevelsByPrice);
        List<KeyValuePair<int, BirdType>> lockedBirds =
            new List<KeyValuePair<int, BirdType>>(lockedBirdsByPrice);

        if (lockedBirds.Count > 0)
            AddLockedBirdAvailableNotification(messages, lockedBirds[0].Value, lockedBirds[0].Key);
        if (lockedLevels.Count > 0)
            AddLockedLevelAvailableNotification(messages, lockedLevels[0].Value, lockedLevels[0].Key);
        if (lockedBirds.Count > 0)
            AddLockedBirdSoonAvailableNotification(messages, lockedBirds[0].Value, lockedBirds[0].Key);
        if (lockedLevels.Count > 0)
            AddLockedLevelSoonAvailableNotification(messages, lockedLevels[0].Value, lockedLevels[0].Key);

        if (levels.Count > 0)
        {
            KeyValuePair<float, LevelIdentifier> levelWithNextStage = levels[0];
            messages.Add(MessageFlyFurther(levelWithNextStage.Key, levelWithNextStage.Value.world));
        }

        if (lockedBirds.Count > 1)
            AddLockedBirdAvailableNotification(messages, lockedBirds[1].Value, lockedBirds[1].Key);
        if (lockedLevels.Count > 1)
            AddLockedLevelAvailableNotification(messages, lockedLevels[1].Value, lockedLevels[1].Key);
        if (lockedBirds.Count > 1)
            AddLockedBirdSoonAvailableNotification(messages, lockedBirds[1].Value, lockedBirds[1].Key);
        if (lockedLevels.Count > 1)
            AddLockedLevelSoonAvailableNotification(messages, lockedLevels[1].Value, lockedLevels[1].Key);

        return messages;
    }

    /// <summary>
    /// Maps price to bird for every locked bird; two locked birds with the same price overwrite
    /// each other, leaving the later one.
    /// </summary>
    static void CalculateBirdUnlockPrices(SortedDictionary<int, BirdType> lockedBirdsByPrice)
    {
        foreach (var birdEconomyParameters in ConfigurationManager.EconomyParameters.birdParameters)
        {
            if (!SingletonManager.Progress.IsBirdLocked (birdEconomyParameters.birdType))
                continue;
            lockedBirdsByPrice[birdEconomyParameters.birdPrice] = birdEconomyParameters.birdType;
        }
    }

    /// <summary>
    /// Locked endless levels go into the price map. Unlocked ones get the distance from the stored
    /// best to the next checkpoint, so a checkpoint at 1000 and a best of 850 give 150. Worlds with
    /// all challenges unlocked are left out, and equal distances or prices overwrite earlier
    /// entries.
    /// </summary>
    static void CalculateDistancesToNextStage(SortedDictionary<int, LevelIdentifier> lockedLevelsByPrice, SortedDictionary<float, LevelIdentifier> levelsByDistanceToNextStage)
    {
        foreach (var levelEconomyParameters in ConfigurationManager.EconomyParameters.levelParameters)
        {
            LevelIdentifier identifier = LevelManager.GetEndlessLevelIdentifier (levelEconomyParameters.world);
            if (identifier.levelType != LevelType.Endless)
                continue;
            CheckpointCalculator checkpoint = new CheckpointCalculator (identifier);
            if (!SingletonManager.Progress.IsLevelUnlocked (identifier))
            {
                lockedLevelsByPrice [levelEconomyParameters.priceEndlessLevel] = identifier;
                continue;
            }
                
            float playerBestDistanceInWorld = SingletonManager.Progress.BestDistanceInLevel (identifier);
            // checkpointDistance is only compared with the best after Reset has positioned the
            // calculator from that same best.
            checkpoint.Reset (playerBestDistanceInWorld, identifier);
            float distanceLeft = checkpoint.checkpointDistance - playerBestDistanceInWorld;
            if (SingletonManager.LevelManager.AllChallengesUnlockedInWorld (identifier.world))
                continue;
                
            levelsByDistanceToNextStage[distanceLeft] = identifier;
        }
    }

    static void AddLockedBirdAvailableNotification(List<string> messages, BirdType birdType, int birdPrice)
    {
        if (birdPrice <= SingletonManager.Progress.Keys)
            messages.Add(MessageBirdAvailable(birdType));
    }

    static void AddLockedBirdSoonAvailableNotification(List<string> messages, BirdType birdType, int birdPrice)
    {
        // Soon-available means 1 to 10 keys short. A price of 30 with 25 keys gives 5 and adds a
        // message, while 30 or more keys leaves the bird to the available check.
        int keysNeeded = birdPrice - SingletonManager.Progress.Keys;
        if (keysNeeded > 0 && keysNeeded <= 10)
            messages.Add (MessageLockedBirdSoonAvailable(birdType, keysNeeded));
    }

    static void AddLockedLevelAvailableNotification(List<string> messages, LevelIdentifier levelIdentifier, int levelPrice)
    {
        if(levelPrice <= SingletonManager.Progress.Coins)
            messages.Add(MessageLockedLevelAvailable(levelIdentifier.world));
    }

    static void AddLockedLevelSoonAvailableNotification(List<string> messages, LevelIdentifier levelIdentifier, int levelPrice)
    {
        // Levels are priced in coins and use a wider window of 1 to 1500 coins short.
        int coinsNeeded = levelPrice - SingletonManager.Progress.Coins;
        if (coinsNeeded > 0 && coinsNeeded <= 1500)
            messages.Add(MessageLockedLevelSoonAvailable(levelIdentifier.world, coinsNeeded));
    }

    /// <summary>
    /// Logs every message variant for each World and BirdType, with counts given once as 1 and once
    /// as a larger number. It also logs a race-beaten message, with a fixed name and rank 3, for
    /// each stunt level that resolves to a racing level.
    /// </summary>
    public static void TestNotifications()
    {
        foreach (World world in Enum.GetValues(typeof(World)))
        {
            Debug.Log (MessageFlyFurther(1234.56f, world));
            Debug.Log (MessageLockedLevelAvailable(world));
            Debug.Log (MessageLockedLevelSoonAvailable(world, 123));
            Debug.Log (MessageLockedLevelSoonAvailable(world, 1));
        }

        foreach (BirdType birdType in Enum.GetValues(typeof(BirdType)))
        {
            Debug.Log (MessageBirdAvailable(birdType));
            Debug.Log (MessageLockedBirdSoonAvailable(birdType, 42));
            Debug.Log (MessageLockedBirdSoonAvailable(birdType, 1));
        }

        MapData mapData = ConfigurationManager.MapData;
        foreach (MapData.MapArea area in mapData.levels)
        {
            foreach (MapData.MapLocationParameters stuntLevel in area.stuntLevels)
            {
                LevelIdentifier stuntLevelIdentifier = LevelManager.GetLevelIdentifier (stuntLevel.levelName);
                if (stuntLevelIdentifier.levelType != LevelType.Racing)
                    continue;

                Debug.Log (MessageBeatenInRace ("SkyRacerTest", stuntLevel.levelName, 3));
            }
        }
    }

    #region Message content
    /// <summary>
    /// The distance is rounded to the nearest whole number, so 149.6 shows as 150.
    /// </summary>
    private static string MessageFlyFurther(float distanceLeft, World world)
    {
        // The world name is fetched with the same key as the message it is inserted into.
        string worldText = Language.GetNotificationWorldName("notification." + "flyfurther", world);
        return Language.FormatRawText ("notification.flyfurther", Mathf.RoundToInt (distanceLeft), worldText);
    }

    private static string MessageBirdAvailable(BirdType birdType)
    {
        string birdText = Language.GetNotificationBirdName ("notification." + "birdavailable", birdType);
        return Language.GetText("notification.birdavailable", birdText);
    }

    private static string MessageLockedBirdSoonAvailable(BirdType birdType, int keysNeeded)
    {
        string birdText = Language.GetNotificationBirdName("notification." + "birdsoonavailable", birdType);
        string keysText = Language.GetText("notification.birdsoonavailable.keys", keysNeeded);
        return Language.FormatRawText("notification.birdsoonavailable", keysText, birdText);
    }

    private static string MessageLockedLevelAvailable(World world)
    {
        string worldText = Language.GetNotificationWorldName("notification." + "levelavailable", world);
        return Language.GetText("notification.levelavailable", worldText);
    }

    private static string MessageLockedLevelSoonAvailable(World world, int coinsNeeded)
    {
        string worldText = Language.GetNotificationWorldName("notification." + "levelsoonavailable", world);
        string coinsText = Language.GetText("notification.levelsoonavailable.coins", coinsNeeded);
        return Language.FormatRawText("notification.levelsoonavailable", coinsText, worldText);
    }

    private static string MessageBeatenInRace(string playerName, string levelName, int rank)
    {
        // The text key is built from the lowercased level name, whatever the case of levelName.
        string levelText = Language.GetText ("notification.race.beaten."+levelName.ToLower());
        return Language.FormatRawText("notification.race.beaten", playerName, levelText, rank);
    }
    #endregion

}
