using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Generation;
using Xunit;

// The account, the cloud save, friends and races from the start: players' data folders share one game server folder
// (--server), each signed in as its local player (--player). Flights are not yet possible from the start, so a player's
// best flight is written into the saved progress with the game's own serializers, as a flight would leave it, and the
// next start uploads it. Then the rules these rest on.
public class AccountTests
{
    /// <summary>
    /// Taps through a dialog and buys the Tropic level; the tests put it ahead of any tap on Tropic
    /// or its challenge levels.
    /// </summary>
    const string BuyTropic = "wait 2s\ntap dialogButton\nwait 3s\ntap buyLevelButton\nwait 3s";

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own server folder and shares
    /// no accounts with another.
    /// </summary>
    readonly string server = HostRun.NewDataFolder();

    string Run(string folder, string player, string commands)
    {
        // Every run in a test uses the same server, so players in different data folders meet on
        // it.
        return HostRun.RunWith(folder, new[] { "--server", server, "--player", player }, commands.Split('\n'));
    }

    // A player who has started once (the story, the tutorial level) and come back to the map.
    string Player(string player)
    {
        string folder = HostRun.NewDataFolder();
        // The first run ends in the story, and only the second brings the player back to the map,
        // where the progress is uploaded.
        Run(folder, player, "wait 60");
        Run(folder, player, "wait 60");
        return folder;
    }

    static JSONObject Progress(string folder)
    {
        return SerializationUtils.LoadTextOrBinaryJson(Path.Combine(folder, "progress"), false);
    }

    static void SetField(JSONObject json, string name, JSONObject value)
    {
        // Removed first, so that the name ends up with one value, the new one.
        json.RemoveField(name);
        json.AddField(name, value);
    }

    // The best flight in a level and the experience it brought, left in the saved progress.
    static void Flown(string folder, string level, OwnFlightData flight, int experience)
    {
        JSONObject progress = Progress(folder);
        if (!progress.HasField("bestFlights"))
            progress.AddField("bestFlights", new JSONObject(JSONObject.Type.OBJECT));
        SetField(progress.GetField("bestFlights"), level, flight.Serialize());
        SetField(progress, "experience", new JSONObject(experience));
        // Marked as changed so that the next start uploads it, as after a real flight.
        SetField(progress, "hasLocalChanges", new JSONObject("true"));
        // Written back in binary; LoadTextOrBinaryJson reads either form.
        File.WriteAllBytes(Path.Combine(folder, "progress"), SerializationUtils.JsonToBinary(progress));
    }

    static OwnFlightData Tropic(float distance)
    {
        return OwnFlightData.EndlessLevel(GameProgress.LevelVersionJune2015, distance, string.Empty, BirdType.Franky);
    }

    // A race as the replay recorder leaves it: the bird, the level and the snapshots of its flight.
    static OwnFlightData Race(float seconds, int trophies)
    {
        var replay = new ReplayManager.Replay(BirdType.Franky, new LevelIdentifier("Tropic_Race1", GameProgress.LevelVersionJune2015, LevelType.Racing, World.Tropic));
        // Five snapshots spread over the race: for 42.5 s, at 0, 10.625, 21.25, 31.875 and 42.5 s,
        // with x from 0 to 200.
        for (int i = 0; i < 5; i++)
            replay.AddSnapshot(new ReplayManager.ReplaySnapshot(i * seconds / 4, new UnityEngine.Vector2(i * 50f, 30f), new UnityEngine.Vector2(20f, 0f), 0f));
        // The replay goes into the flight data as Base64 text.
        return OwnFlightData.RacingLevel(GameProgress.LevelVersionJune2015, seconds, trophies, Convert.ToBase64String(replay.Serialize()), BirdType.Franky);
    }

    // The account on the server that the local player signs in to.
    JSONObject Account(string player)
    {
        // Directory.GetFiles throws if the server has no accounts folder yet. The result is null
        // when no account lists the player's id.
        return Directory.GetFiles(Path.Combine(server, "accounts")).Select(path => new JSONObject(File.ReadAllText(path)))
            .FirstOrDefault(account => account.GetField("platformIds").list.Any(id => id.GetField("id").str == player));
    }

    static List<string> Platforms(JSONObject account)
    {
        return account.GetField("platformIds").list.Select(id => id.GetField("platform").str).ToList();
    }

    // <- The jobs, from the start

    [Fact]
    public void TheFirstStartRegistersTheDeviceAndBackOnTheMapTheProgressIsUploaded()
    {
        string folder = HostRun.NewDataFolder();
        Assert.Contains("state: Story", Run(folder, "alice", "wait 60"));
        // The first run creates the device and the account, but no progress on it; that comes only
        // back on the map.
        Assert.Single(Directory.GetFiles(Path.Combine(server, "devices")));
        Assert.Equal(new List<string> { "GooglePlay" }, Platforms(Account("alice")));
        Assert.False(Account("alice").HasField("progress"));

        Assert.Contains("state: Map", Run(folder, "alice", "wait 60"));
        JSONObject uploaded = Account("alice").GetField("progress");
        // Compared field by field: the uploaded progress is checked on its version and coins.
        Assert.Equal(Progress(folder).GetField("version").str, uploaded.GetField("version").str);
        Assert.Equal(Progress(folder).GetField("coins").n, uploaded.GetField("coins").n);
    }

    [Fact]
    public void LoggingInWithFacebookInTheSettingsLinksItToTheAccount()
    {
        string alice = Player("alice");
        // "screen" prints the settings panel, so Google Play's button can be checked before
        // Facebook is linked.
        string output = Run(alice, "alice", "wait 2s\ntap ShowSettings\nwait 1s\nscreen\ntap Facebook\nwait 1s");
        Assert.Contains("button GooglePlay: Google Play: signed in", output);
        Assert.Equal(new List<string> { "GooglePlay", "Facebook" }, Platforms(Account("alice")));
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void ASecondDeviceSignedInAsThePlayerOffersBothProfilesAndKeepsTheOneChosen()
    {
        string alice = Player("alice");
        Flown(alice, "Tropic_Endless", Tropic(250f), 600);
        // This run uploads the 250 m flight to alice's account before a second device signs in.
        Run(alice, "alice", "wait 60");

        // This device played as bob, so it has progress of its own when it signs in as alice; both
        // sides have progress and the game asks.
        string switched = Player("bob");
        string chooser = Run(switched, "alice", "wait 2s\nscreen\ntap SelectOtherProfile\nwait 2s\nscreen");
        Assert.Contains("This account already has its own progress. Which one do you want to play with?", chooser);
        Assert.Contains("button Tropic: 250 m", chooser);
        // The choice holds: the next start shows the cloud's 250 m and asks no more.
        string next = Run(switched, "alice", "wait 2s\nscreen");
        Assert.Contains("button Tropic: 250 m", next);
        Assert.DoesNotContain("SelectOtherProfile", next);

        string kept = Player("bob");
        // Keeping the device's side shows its own 0 m, while the account keeps alice's 600
        // experience.
        Assert.Contains("button Tropic: 0 m", Run(kept, "alice", "wait 2s\ntap SelectCurrentProfile\nwait 2s\nscreen"));
        Assert.Equal(600, (int)Account("alice").GetField("progress").GetField("experience").n);
    }

    // From the map, a flight of the Tropic level that climbs, then glides until the bird's energy runs out.
    const string FlyTropic = "\ntap Tropic\nwait 2s\ntap playButton\nwait 2s\ntap BirdCard_Franky\nwait 2s\ntap Continue\nwait 75\nwait 5s\n" +
        "tap dialogButton\nwait 1s\ntap dialogButton\nwait 2s\ntouch down 900 300\nwait 3s\ntouch move 900 450\nwait 2s\ntouch up 900 450\nwait 45s\nwait 5s";

    [Fact]
    public void FriendsScoresShowOnTheMapAndOnTheGameOverPanel()
    {
        string alice = Player("alice");
        Run(alice, "alice", BuyTropic + FlyTropic);
        Run(alice, "alice", "wait 60");

        string output = Run(Player("bob"), "bob", BuyTropic + "\ntap Tropic\nwait 2s\nscreen" + FlyTropic + "\nscreen");
        // Split on the game over panel's name: screens[0] holds the map before bob's flight,
        // screens[1] the panel after it.
        string[] screens = output.Split(new[] { "[gameOverPanel]" }, StringSplitOptions.None);
        Assert.Contains("label friendName: ALICE", screens[0]);
        Assert.Contains("label friendName: ALICE", screens[1]);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void ARaceRanksThePlayerAmongTheOtherPlayersRaceFlights()
    {
        // Trophies for 60, 50 and 45 s. Both flights, 42.5 and 44 s, beat all three, hence 3
        // trophies, and alice's faster one puts bob 2nd.
        File.WriteAllText(Path.Combine(server, "clientConfig.json"),
            "{\"raceConfigurations\":[{\"level\":\"Tropic_Race1\",\"trophies\":[{\"time\":60,\"xp\":10},{\"time\":50,\"xp\":20},{\"time\":45,\"xp\":30}]}]}");
        string alice = Player("alice");
        Flown(alice, "Tropic_Race1", Race(42.5f, 3), 600);
        Run(alice, "alice", "wait 60");
        string bob = Player("bob");
        Flown(bob, "Tropic_Race1", Race(44f, 3), 600);

        string output = Run(bob, "bob", BuyTropic + "\ntap Tropic_Race1\nwait 2s\nscreen\ntap playButton\nwait 2s\ntap BirdCard_Franky\nwait 2s\ntap Continue\nwait 3s\nscreen\nstatus");
        Assert.Contains("label trophiesAmount: 3", output);
        Assert.Contains("label statusText: You are 2nd in the world!", output);
        Assert.Contains("state: Gameplay", output);
        Assert.Contains("[replayBirdNameContainer]", output);
        Assert.Contains("label replayBirdNamePrefab(Clone): alice", output);
    }

    [Fact]
    public void TheServersConfigurationAndClockReachTheGame()
    {
        File.WriteAllText(Path.Combine(server, "clientConfig.json"),
            "{\"dailyRewardConfiguration\":{},\"textOverrides\":{\"English\":[\"settings.title,Game settings\"]}}");
        string alice = Player("alice");
        Assert.Contains("label title: Game settings", Run(alice, "alice", "wait 2s\ntap ShowSettings\nwait 1s\nscreen"));
        // Whole days since 2000-01-01 UTC. The cast binds to TotalSeconds, so the division is on
        // longs: 129600 s (a day and a half) gives day 1.
        long today = (long)(DateTime.UtcNow - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds / (24 * 3600);
        Assert.Equal(today.ToString(), Progress(alice).GetField("dailyReward").GetField("lastRewardDay").str);
    }

    // <- The rules

    // When a device's progress and the account's stored one differ: an account with no experience takes the device's,
    // a device with none takes the account's, and otherwise the player chooses.
    [Fact]
    public void ConflictingProgressIsSettledByWhichSideHasSome()
    {
        // Carol's first device uploads progress with no experience. Her second device, with 300,
        // then replaces it without asking, and the first device takes the 100 m back.
        string carol = Player("carol");
        string carolsSecond = HostRun.NewDataFolder();
        Run(carolsSecond, "carol", "wait 60");
        Flown(carolsSecond, "Tropic_Endless", Tropic(100f), 300);
        Assert.DoesNotContain("SelectCurrentProfile", Run(carolsSecond, "carol", "wait 2s\nscreen"));
        Assert.Contains("button Tropic: 100 m", Run(carol, "carol", "wait 2s\nscreen"));

        string alice = Player("alice");
        Flown(alice, "Tropic_Endless", Tropic(250f), 600);
        Run(alice, "alice", "wait 60");
        // A new device with no experience takes alice's stored 600 without asking.
        string beginner = HostRun.NewDataFolder();
        Run(beginner, "alice", "wait 60");
        string taken = Run(beginner, "alice", "wait 3s\nscreen");
        Assert.DoesNotContain("SelectCurrentProfile", taken);
        Assert.Contains("button Tropic: 250 m", taken);

        string experienced = HostRun.NewDataFolder();
        Run(experienced, "alice", "wait 60");
        Flown(experienced, "Tropic_Endless", Tropic(100f), 300);
        // Both sides have experience, so the player chooses; SelectCurrentProfile keeps the
        // device's 100 m and uploads its 300 experience.
        string chosen = Run(experienced, "alice", "wait 2s\nscreen\ntap SelectCurrentProfile\nwait 2s\nscreen");
        Assert.Contains("Your progress on this device is different from the one in the cloud.", chosen);
        Assert.DoesNotContain("Exception", chosen);
        // The device's side (0 coins, level 1) is listed before the cloud's (20 coins).
        Assert.Matches(@"buttonLabel: Keep this one\n  label lastUpdateLabel: Last update: \d+ seconds? ago\n  label coinCount: 0\n  label keyCount: 0\n  label levelLabel: 1\n" +
            @"  label buttonLabel: Use the cloud\n  label lastUpdateLabel: Last update: \d+ seconds? ago\n  label coinCount: 20\n", chosen);
        Assert.Contains("button Tropic: 100 m", chosen);
        Assert.Equal(300, (int)Account("alice").GetField("progress").GetField("experience").n);
        Assert.DoesNotContain("SelectCurrentProfile", Run(experienced, "alice", "wait 2s\nscreen"));
    }

    // Keeping the cloud's side in a flight redoes the flight's keys on it: each key counts once, also when taken again.
    [Fact]
    public void KeysRedoneOnTheKeptCloudProgressCountOnce()
    {
        UnityEngine.Application.isPlaying = false;
        var progress = new GameProgress();
        var level = new LevelIdentifier("Tropic_Endless", 1, LevelType.Endless, World.Tropic);
        // The key is restored and then collected again: it still counts as one.
        progress.RestoreKeys(level, new[] { 3 });
        progress.CollectKey(level, 3);
        Assert.Equal(1, progress.Keys);
    }

    static string FlightJson(string playerId, float score)
    {
        // Time and score are built so that score = UnlistedTime - time, the relation a race score
        // keeps.
        return "{\"ref\":{\"playerId\":\"" + playerId + "\",\"name\":\"" + playerId + "\"},\"levelVersion\":\"1\",\"score\":" + score
            + ",\"distance\":" + score + ",\"timeInSeconds\":" + (OwnFlightData.UnlistedTime - score) + "}";
    }

    static FriendScores FriendScores(long timestamp, string entries, params string[] removed)
    {
        return new FriendScores(new JSONObject("{\"entries\":{" + entries + "},\"timestamp\":\"" + timestamp + "\",\"removedFriends\":["
            + string.Join(",", removed.Select(id => "\"" + id + "\"")) + "]}"));
    }

    static string Scores(FriendScores scores, string level)
    {
        // Sorted by player id, so the order of the entries in the JSON does not matter.
        return string.Join(" ", scores.scores[level].OrderBy(f => f.playerRef.playerId).Select(f => f.playerRef.playerId + " " + f.score));
    }

    // A friend's new scores replace theirs, level by level; friends who left are dropped everywhere; an update with
    // nothing in it leaves the scores and their timestamp as they were.
    [Fact]
    public void FriendsScoresMergeByPlayer()
    {
        FriendScores known = FriendScores(1, "\"Tropic_Endless\":[" + FlightJson("bob", 100) + "," + FlightJson("carol", 300) + "],"
            + "\"Arctic_Endless\":[" + FlightJson("carol", 80) + "]");

        // Bob's Tropic score 100 becomes 400. Carol leaves, so Arctic is left empty and Tropic
        // loses her 300. Dave arrives in a level not known before.
        known.Merge(FriendScores(2, "\"Tropic_Endless\":[" + FlightJson("bob", 400) + "],\"Caves_Endless\":[" + FlightJson("dave", 50) + "]", "carol"));
        Assert.Equal("bob 400", Scores(known, "Tropic_Endless"));
        Assert.Equal("", Scores(known, "Arctic_Endless"));
        Assert.Equal("dave 50", Scores(known, "Caves_Endless"));
        Assert.Equal(2, known.UpdateTimestamp);
        Assert.True(known.IsDirty);
        Assert.Equal(new HashSet<string> { "bob", "dave" }, known.KnownFriendsIds);

        known.IsDirty = false;
        // An update with no entries keeps timestamp 2 and is not marked dirty.
        known.Merge(FriendScores(3, ""));
        Assert.Equal(2, known.UpdateTimestamp);
        Assert.False(known.IsDirty);
    }

    // A race's score is the time left of the hour, so the faster flight ranks first; opponents without a score are not
    // raced; the player's place is the server's, and a level never asked for has none.
    [Fact]
    public void RaceOpponentsRankByTime()
    {
        var level = new LevelIdentifier("Tropic_Race1", GameProgress.LevelVersionJune2015, LevelType.Racing, World.Tropic);
        var race = new RaceScores();
        // Carol's score of 0 keeps her out of the race: 2 opponents. The player's 44 s falls
        // between alice's 42.5 and bob's 50.
        race.UpdateFromJson(level.levelName, new JSONObject("{\"flights\":[" + FlightJson("bob", OwnFlightData.RacingScore(50f)) + ","
            + FlightJson("alice", OwnFlightData.RacingScore(42.5f)) + "," + FlightJson("carol", 0) + "],\"ranking\":{\"position\":2,\"total\":3}}"));
        var own = new RecordedFlight(new PlayerRef("You", new List<PlatformId>()), 1, OwnFlightData.RacingScore(44f), 0, 44f, 0, null, BirdType.Franky);

        Assert.Equal(new[] { "alice", "self", "bob" }, race.GetSortedFlightsForLevel(level.levelName, own).Select(f => f.playerRef.playerId));
        Assert.Equal(2, race.NumberOfOponentsInLevel(level.levelName));
        Assert.Equal(2, race.GetPlayerRankingForLevel(level).PlayerPosition);
        Assert.True(race.GetPlayerRankingForLevel(level).IsPlayerInRoster);

        // An update with a ranking and no flights keeps the opponents and takes only the new
        // position.
        race.UpdateFromJson(level.levelName, new JSONObject("{\"ranking\":{\"position\":1,\"total\":3}}"));
        Assert.Equal(2, race.NumberOfOponentsInLevel(level.levelName));
        Assert.Equal(1, race.GetPlayerRankingForLevel(level).PlayerPosition);

        var other = new LevelIdentifier("Arctic_Race1", 1, LevelType.Racing, World.Arctic);
        // A level never updated is not in the roster and has no flights, not even the player's
        // own.
        Assert.False(race.GetPlayerRankingForLevel(other).IsPlayerInRoster);
        Assert.Empty(race.GetSortedFlightsForLevel(other.levelName, own));
    }
}
