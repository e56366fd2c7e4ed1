using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Generation;
using PlayerPhysics;
using UnityEngine;
using Xunit;

// The flight in the Tropic endless level, through the game as the host boots it; then the rules it rests on: the level
// copied from its prefab, the bird's thrust, lift and turning.
public class FlightTests
{
    // A returning player starts the Tropic endless level with Franky and closes the special skill's tutorial bubbles.
    const string FlyTropic = "wait 2s\ntap dialogButton\nwait 3s\ntap buyLevelButton\nwait 3s\ntap Tropic\nwait 2s\ntap playButton\nwait 2s\n" +
        "tap BirdCard_Franky\nwait 2s\ntap Continue\nwait 75\nwait 5s\ntap dialogButton\nwait 1s\ntap dialogButton\nwait 2s";

    // A player's data after the first start (the story), copied for each returning player.
    static readonly System.Lazy<string> FirstStart = new System.Lazy<string>(() =>
    {
        string folder = HostRun.NewDataFolder();
        HostRun.Run(folder, "wait 60");
        return folder;
    });

    static string ReturningPlayer()
    {
        return CopyOf(FirstStart.Value);
    }

    static string Run(string commands)
    {
        return HostRun.Run(ReturningPlayer(), (FlyTropic + "\n" + commands).Split('\n'));
    }

    internal static string CopyOf(string folder)
    {
        string copy = HostRun.NewDataFolder();
        foreach (string file in System.IO.Directory.GetFiles(folder, "*", System.IO.SearchOption.AllDirectories))
        {
            string target = System.IO.Path.Combine(copy, System.IO.Path.GetRelativePath(folder, file));
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(target));
            System.IO.File.Copy(file, target);
        }
        return copy;
    }

    const string SteadyClimb = "touch down 900 300\ntouch move 900 330";

    // A returning player's steady climb in the Tropic endless level: past the checkpoints at 500 and 750 m until the
    // bar is empty (845 m), then, past the new level's reward, to the map, which reveals Mountains first (the flight raised the player's level).
    internal static readonly System.Lazy<(string folder, string output)> StageTwoPlayer = new System.Lazy<(string, string)>(() =>
    {
        string folder = ReturningPlayer();
        string output = HostRun.Run(folder, (FlyTropic + "\n" + SteadyClimb + "\nwait 22s\nstatus\nscreen\nwait 60s\nstatus\ntap GoToMap\nwait 1s\ntap GoToMap\nwait 6s").Split('\n'));
        return (folder, output);
    });

    // x, y, speed, energy and coins of each status line in Gameplay.
    static float[][] Flight(string output)
    {
        return Regex.Matches(output, @"state Gameplay, bird \w+ at \(([-\d.]+), ([-\d.]+)\), speed ([\d.]+).*energy ([\d.]+), coins (\d+)")
            .Select(m => Enumerable.Range(1, 5).Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray()).ToArray();
    }

    [Fact]
    public void AHeldTouchFliesTheBirdOnAndDraggingUpClimbs()
    {
        string output = Run("touch down 900 300\nwait 2s\nstatus\ntouch move 900 450\nwait 1s\nstatus\ntouch up 900 450");
        float[][] flight = Flight(output);
        Assert.True(flight[0][0] > 100f && flight[0][2] > 20f, output);
        Assert.True(flight[1][1] > flight[0][1] + 5f, output);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void DraggingBackBrakesAndForwardAgainSpeedsUp()
    {
        string output = Run("touch down 900 300\ntouch move 900 330\nwait 4s\nstatus\ntouch move 840 330\nwait 3s\nstatus\ntouch move 900 330\nwait 2s\nstatus");
        float[][] flight = Flight(output);
        Assert.True(flight[1][2] < flight[0][2] - 5f, output);
        Assert.True(flight[2][2] > flight[1][2] + 5f, output);
    }

    // A steady climb uses up the energy bar; the heart attack drops the bird, the flight's experience raises the
    // player's level and its distance is the level's record on the map. Once the results are counted, the level-up's
    // reward panel opens over the game over panel; its button adds the level-up's key to the panel's total and closes it.
    [Fact]
    public void AnEmptyBarEndsInAHeartAttackAndTheFlightIsTheLevelsRecord()
    {
        string folder = ReturningPlayer();
        string output = HostRun.Run(folder, (FlyTropic + "\ntouch down 900 300\ntouch move 900 330\nwait 28s\nstatus\nwait 15s\nscreen\n" +
            "tap CloseNewLevelReward\nwait 1s\nscreen\ntap GoToMap\nwait 3s\nscreen").Split('\n'));
        float[][] flight = Flight(output);
        Assert.Equal(0f, flight[0][3]);
        Assert.Contains("state: Collided\nstate: GameOver", output);
        Assert.Contains("label levelLabel: 2", output);
        Assert.DoesNotContain("Exception", output);
        Assert.Contains("label totalKeysCounter: 1", output);
        Assert.DoesNotContain("[newLevelRewardPanel]", output.Substring(output.LastIndexOf("button CloseNewLevelReward")));
        Assert.Contains("[mapPanel]", output.Substring(output.IndexOf("state: Map")));
        string distance = Regex.Match(output, @"label distance: (\d+ m)").Groups[1].Value;
        Assert.Contains("label recordLabel: " + distance, HostRun.Run(folder, "wait 2s", "screen"));
    }

    [Fact]
    public void PauseHoldsTheFlightContinueGoesOnAndRestartFliesAgainFromTheStart()
    {
        string output = Run("touch down 900 300\nwait 1s\ntouch up 900 300\ntap Pause\nwait 1s\nstatus\nwait 1s\nstatus\n" +
            "tap Continue\nwait 1s\nstatus\ntap Pause\nwait 1s\ntap Restart\nwait 2s\nstatus");
        Assert.Contains("state: Paused", output);
        float[][] paused = Regex.Matches(output, @"state Paused, bird \w+ at \(([-\d.]+)").Select(m => new[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) }).ToArray();
        float[][] flight = Flight(output);
        Assert.Equal(paused[0][0], paused[1][0]);
        Assert.True(flight[0][0] > paused[0][0] + 20f, output);
        Assert.Contains("state: GameInitialization\nstate: Gameplay", output.Substring(output.IndexOf("state: Paused")));
        Assert.True(flight[1][0] < flight[0][0], "the restart starts over: " + output);
    }

    // The README's runs in a row: the tutorial level, the first endless level flown by a returning player (the input
    // ends in flight), then a flight that dives onto the ground, regains altitude after the ground hit and, once out of
    // energy, crashes.
    [Fact]
    public void CoinsAndAGroundHitThenAnEmptyBarEndOnTheGameOverPanelWithTheResults()
    {
        string folder = HostRun.NewDataFolder();
        HostRun.Run(folder, StartTests.TutorialLevel.Split('\n'));
        HostRun.Run(folder, (FlyTropic.Remove(FlyTropic.IndexOf("\nwait 75")) + "\nwait 2s\nstatus").Split('\n'));
        string output = HostRun.Run(folder, ("wait 2s" + FlyTropic.Substring(FlyTropic.IndexOf("\ntap Tropic")) + "\nstatus\ntouch down 900 300\nwait 3s\n" +
            "touch move 900 450\nwait 2s\ntouch move 900 300\nwait 2s\ntouch up 900 300\nwait 3s\nstatus\nwait 60s\nscreen\nstatus").Split('\n'));
        float[][] flight = Flight(output);
        Assert.True(flight[1][4] > flight[0][4], "coins collected: " + output);
        Assert.True(flight[1][3] < 0.9f, "the ground hit costs energy: " + output);
        Assert.Contains("state: Collided\nstate: GameOver", output);
        Match distance = Regex.Match(output, @"label distance: (\d+) m");
        Assert.True(distance.Success && int.Parse(distance.Groups[1].Value) > 150, output);
        Assert.Contains("button Restart", output);
        Assert.DoesNotContain("Exception", output);
    }

    // The tutorial level: a crash there is no soft death but a rewind to the last checkpoint behind the bird.
    [Fact]
    public void InTheTutorialLevelACrashRewindsTheBird()
    {
        string output = HostRun.Run(HostRun.NewDataFolder(), ("wait 120\nwait 3s\ntap dialogButton\nwait 1s\ntap dialogButton\nwait 2s\n" +
            "touch down 900 300\nwait 8s\nstatus\nwait 2s\nstatus").Split('\n'));
        float[][] flight = Flight(output);
        Assert.True(flight[1][0] < flight[0][0], output);
        Assert.Equal(1f, flight[1][3]);
        Assert.DoesNotContain("state: Collided", output);
        Assert.DoesNotContain("Exception", output);
    }

    // Unity copies a level prefab with its areas: the copy generates the same ground.
    [Fact]
    public void ALevelCopiedFromItsPrefabGeneratesTheSameGround()
    {
        EngineHost.Reset();
        Application.isPlaying = false;
        LevelInstance prefab = TestLevel.Create(7, TestLevel.Area());
        var copy = (LevelInstance)Object.Instantiate(prefab);
        Assert.Equal(TestLevel.Generate(prefab).Ground(3), TestLevel.Generate(copy).Ground(3));
    }

    class GhostView : ReplayManager.IReplayRenderer
    {
        public Vector2 position;
        public bool boost;
        public void SetTime(float time) { }
        public void SetPosition(Vector2 position, float rotation) { this.position = position; }
        public void SetWingFlapFactor(float blendFactor) { }
        public void SetHeadTurnFactor(float turnFactor) { }
        public void SetBoostActive(bool isActive) { boost = isActive; }
        public void SetEnergyWarningActive(bool isActive) { }
        public void SetTeleportActive(float startTime, float endTime) { }
        public void Kill() { }
    }

    // A flight as it is saved with the record and played back as a ghost: its path between the samples and its effects;
    // a saved flight cut short is no ghost.
    [Fact]
    public void ASavedFlightReplaysItsPathAndEffects()
    {
        EngineHost.Reset();
        var flight = new ReplayManager.Replay(BirdType.Franky, new LevelIdentifier("Tropic_Endless", 1, LevelType.Endless, World.Tropic));
        for (int i = 0; i <= 4; i++)
            flight.AddSnapshot(new ReplayManager.ReplaySnapshot(i, new Vector2(20f * i, 30f), new Vector2(20f, 0f), 0f));
        flight.AddStateEvent(ReplayManager.ReplayEffectType.Boost, 1.5f, true);
        var ghost = new ReplayManager.Replay(flight.Serialize(), "YOU");
        var view = new GhostView();
        ghost.StartReplay(view);
        ghost.SampleReplay(2.5f);
        Assert.Equal(BirdType.Franky, ghost.birdType);
        Assert.Equal(50f, view.position.x, 1);
        Assert.Equal(30f, view.position.y, 1);
        Assert.True(view.boost);
        byte[] saved = flight.Serialize();
        Assert.Null(new ReplayManager.Replay(saved.Take(saved.Length - 3).ToArray(), "YOU").playerName);
    }

    static Rigidbody Body(Vector3 velocity)
    {
        EngineHost.Reset();
        var body = new GameObject("Bird").AddComponent<Rigidbody>();
        body.useGravity = false;
        body.velocity = velocity;
        // A frame has passed, so that Time.deltaTime is a frame's.
        EngineHost.Frame();
        return body;
    }

    static T Logic<T>(Rigidbody body) where T : AbstractPhysicsLogic, new()
    {
        var logic = new T();
        logic.Initialize(body, new PhysicsAttributes { topSpeed = 20f, turning = 4f, drag = 0.002f, energyDrain = 0.1f }, 0.5f);
        return logic;
    }

    static void Step()
    {
        Physics.Simulate(Time.fixedDeltaTime);
    }

    [Fact]
    public void ThrustPullsTowardsTheThrottlesSpeedAndCostsEnergyWhileGlidingIsFree()
    {
        Rigidbody body = Body(Vector3.right * 10f);
        var forward = Logic<ForwardLogic>(body);
        forward.Update(Vector3.right, Vector3.zero, body.velocity, Vector3.right, 1f, 100f);
        Step();
        Assert.Equal(EffortMode.Flying, forward.effortMode);
        Assert.True(body.velocity.x > 10f);
        Assert.True(forward.CollectEnergyConsumption() > 0f);

        forward.Update(Vector3.right, Vector3.zero, body.velocity, Vector3.right, 0.4f, 100f);
        Assert.Equal(EffortMode.Gliding, forward.effortMode);
        Assert.Equal(0f, forward.CollectEnergyConsumption());
    }

    [Fact]
    public void LiftTurnsTheFlightTowardsTheHeadingAndInputTurnsTheHeading()
    {
        Rigidbody body = Body(Vector3.right * 20f);
        Vector3 heading = Quaternion.Euler(0f, 0f, 20f) * Vector3.right;
        Logic<LiftLogic>(body).Update(heading, Vector3.up, Vector3.zero, body.velocity);
        Step();
        Assert.True(body.velocity.y > 0f);

        Logic<RotationLogic>(body).Update(Vector3.right, body.velocity, body.velocity.normalized, 1f, 2f);
        Step();
        Assert.True(body.angularVelocity.z < 0f, "a positive input turns clockwise");
    }

    class Hits : MonoBehaviour
    {
        public int count;
        void OnCollisionEnter(Collision collision) { count++; }
    }

    // Contacts push a body at their points, as in Unity: a bird that comes down on its head turns onto its body, whose
    // collider then starts a contact of its own (a new hit), instead of standing on its head.
    [Fact]
    public void ABodyThatLandsOnItsHeadTurnsOntoItsBodyWhichHitsTheGroundToo()
    {
        EngineHost.Reset();
        new GameObject("Ground").AddComponent<BoxCollider>().size = new Vector3(40f, 2f, 4f);
        var bird = new GameObject("Bird");
        bird.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionZ;
        var hits = new Hits[2];
        for (int i = 0; i < 2; i++)
        {
            var part = new GameObject(i == 0 ? "Head" : "Torso");
            part.transform.parent = bird.transform;
            part.transform.localPosition = new Vector3(i == 0 ? 0.7f : 0f, 0f, 0f);
            part.AddComponent<BoxCollider>().size = new Vector3(i == 0 ? 0.6f : 1.2f, 0.6f, 0.6f);
            hits[i] = part.AddComponent<Hits>();
        }
        bird.transform.position = new Vector3(0f, 2.5f, 0f);
        bird.transform.rotation = Quaternion.Euler(0f, 0f, -50f);
        for (int i = 0; i < 120; i++)
            Step();
        Assert.NotEqual(0, hits[0].count);
        Assert.Equal(1, hits[1].count);
        float angle = bird.transform.rotation.eulerAngles.z;
        Assert.True(angle < 10f || angle > 350f, "lies flat: " + angle);
    }

    // A checkpoint passed completes a stage ("Stage complete!", the next at 750 m); the stage reached is the endless
    // level's, and the map's next visit reveals the challenge level it opens, the first stunt level, unlocked.
    [Fact]
    public void CheckpointsCompleteStagesAndTheMapRevealsTheChallengeLevelTheyOpen()
    {
        (string folder, string flight) = StageTwoPlayer.Value;
        Assert.Contains("stage 1", Regex.Match(flight, "state Gameplay.*").Value);
        Assert.Contains("label promptText: Stage complete!", flight);
        Assert.Contains("label labelNextTargetNumber: 750 m", flight);
        Assert.Matches(@"bar energyBar: 0\.\d\d\n  bar targetBar: 0\.\d\d", flight);
        Assert.Contains("stage 2", Regex.Match(flight, "state GameOver.*").Value);
        Assert.DoesNotContain("Exception", flight);
        string map = HostRun.Run(CopyOf(folder), "wait 4s", "screen");
        Assert.Contains("button Tropic_Stunt1", map);
        Assert.Contains("stars Tropic_Stunt1: 0 of 3", map);
    }

    // The first challenge level flown opens with the goals' bubble, which holds the game until it is closed.
    const string PlayStunt1 = "wait 4s\ntap Tropic_Stunt1\nwait 2s\ntap playButton\nwait 2s\ntap BirdCard_Franky\nwait 2s\ntap Continue\nwait 3s\ntap dialogButton";

    // The first stunt level's goals, listed in flight: the finish line, its four coins (the last low over the ground)
    // and 40 seconds.
    // After the goals' bubble, a steady climb takes one coin and finishes in 25 seconds: two stars of three, on the results
    // and the map.
    [Fact]
    public void AStuntLevelsStarsAreTheGoalsMetAtTheFinishLine()
    {
        string output = HostRun.Run(CopyOf(StageTwoPlayer.Value.folder), (PlayStunt1 + "\nscreen\n" + SteadyClimb + "\nwait 26s\nstatus\nwait 5s\nscreen\ntap GoToMap\nwait 3s\nscreen").Split('\n'));
        Assert.Contains("label goalText: Collect all items\n  label countLabel: 0/4", output);
        Assert.Contains("state: Finished", output);
        Assert.Contains("goal CollectAllItems not met 1/4, goal FinishWithinTime met", output);
        Assert.Contains("star lit: Reach the finish line", output);
        Assert.Contains("star lit: Time under 00:40.00", output);
        Assert.Contains("star dark: Collect all coins", output);
        Assert.Contains("stars Tropic_Stunt1: 2 of 3", output);
        Assert.DoesNotContain("Exception", output);
    }

    // A steep climb until the bar is empty, then the heart attack's fall, ends a stunt run.
    internal const string StuntCrash = "wait 2s\ntouch down 900 300\ntouch move 900 450\nwait 55s\ntouch up 900 450";

    // A crashed stunt run's restart flies the level again at once, on the same wing (the life spent on the first try).
    [Fact]
    public void ACrashedStuntRunIsRetriedWithoutSpendingAnotherWing()
    {
        string output = HostRun.Run(CopyOf(StageTwoPlayer.Value.folder), (PlayStunt1 + "\n" + StuntCrash + "\nscreen\n" +
            "tap Restart\nwait 3s\nstatus\n" + StuntCrash + "\nscreen").Split('\n'));
        Assert.Contains("state: Collided", output);
        Assert.Contains("[preGameOverPanel]", output);
        Assert.Contains("state: GameInitialization\nstate: Gameplay", output.Substring(output.IndexOf("state: Collided")));
        Assert.True(Flight(output)[0][0] < 100f, output);
        Assert.Equal(2, Regex.Matches(output, "label lifeCount: 4").Count);
    }

    // The server's client configuration gives the first race its trophies (for 40, 30 and 25 seconds): the race, revealed
    // by the second stage after the first stunt level, is unlocked on the map and flown, after the goals' bubble, in
    // 26.3 s: two trophies.
    [Fact]
    public void ARaceWinsTheTrophiesOfTheTimesItBeats()
    {
        string folder = CopyOf(StageTwoPlayer.Value.folder);
        System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "server", "clientConfig.json"),
            "{\"raceConfigurations\":[{\"level\":\"Tropic_Race1\",\"trophies\":[{\"time\":40,\"xp\":50},{\"time\":30,\"xp\":100},{\"time\":25,\"xp\":200}]}]}");
        HostRun.Run(folder, "wait 4s");
        string output = HostRun.Run(folder, ("wait 4s\ntap Tropic_Race1\nwait 2s\ntap unlockButton\nwait 3s\ntap Tropic_Race1\nwait 2s\ntap playButton\nwait 2s\n" +
            "tap BirdCard_Franky\nwait 2s\ntap Continue\nwait 3s\ntap dialogButton\nwait 2s\n" + SteadyClimb + "\nwait 32s\nscreen\ntap GoToMap\nwait 3s\nscreen").Split('\n'));
        Assert.Contains("state: Finished", output);
        Assert.Contains("label timeLabel: 00:26.", output);
        Assert.Contains("label helperText: You won a trophy!", output);
        Assert.Contains("button Tropic_Race1: 2", output);
        Assert.DoesNotContain("Exception", output);
    }

    static string Statuses(int count)
    {
        return string.Concat(Enumerable.Repeat("wait 0.5s\nstatus\n", count));
    }

    static string[] Effects(string output)
    {
        return Regex.Matches(output, "state Gameplay.*").Select(m => Regex.Match(m.Value, "effects ([A-Za-z ]+)").Groups[1].Value).ToArray();
    }

    // Along a steep climb: a shield (7 s), slow motion (8 s of the player's time, the game at a third of its pace, with a
    // boost), a teleport (a jump ahead), a super magnet (5 s) that pulls in two coins and an energy bubble.
    [Fact]
    public void PowerUpsTurnOnTheirEffectsUntilTheirTimeRunsOut()
    {
        string output = Run("touch down 900 300\ntouch move 900 450\n" + Statuses(44));
        float[][] flight = Flight(output);
        string[] effects = Effects(output);
        float[] times = Regex.Matches(output, @"state Gameplay.*time ([\d.]+)").Select(m => float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
        int shield = System.Array.FindIndex(effects, e => e.Contains("Shield"));
        int slow = System.Array.FindIndex(effects, e => e.Contains("SlowMotion"));
        int magnet = System.Array.FindIndex(effects, e => e.Contains("SuperMagnet"));
        Assert.True(shield >= 0 && slow > shield && magnet > slow, output);
        Assert.Contains("Boost", effects[slow]);
        Assert.True(times[slow + 1] - times[slow] < 0.25f, "slow motion: " + output);
        Assert.Contains(Enumerable.Range(slow, magnet - slow), i => flight[i + 1][0] - flight[i][0] > 20f);
        Assert.DoesNotContain("Shield", effects[magnet + 2]);
        Assert.True(flight[magnet + 2][4] == flight[magnet][4] + 2 && flight[magnet + 2][3] > flight[magnet][3] + 0.15f, output);
        Assert.Equal("", effects[magnet + 11]);
        Assert.DoesNotContain("Exception", output);
    }

    // A held level flight meets a formation of bombs: the blast throws the bird and confuses its steering, and it
    // crashes; a shallow dive passes over a poison sprayer; the steep climb's end falls into a black hole.
    [Fact]
    public void HazardsThrowPoisonOrSwallowTheBird()
    {
        string bomb = Run("touch down 900 300\n" + Statuses(16));
        Assert.Contains("confused", bomb);
        Assert.True(Flight(bomb).Last()[3] < 0.8f, bomb);
        string poison = Run("touch down 900 300\ntouch move 900 280\n" + Statuses(6));
        Assert.Contains("poisoned", poison);
        string blackHole = Run("touch down 900 300\ntouch move 900 450\nwait 22s\nstatus\nwait 2s");
        Assert.Contains("state: Collided\nstate: GameOver", blackHole);
        Assert.True(Flight(blackHole)[0][3] > 0.5f, "energy left: " + blackHole);
    }

    // A key from the first flight buys Franky's special skill a charge (the Speciality upgrade); the skill button in
    // flight spends it on Franky's skill, a boost.
    [Fact]
    public void TheSpecialitysChargesAreSpentWithTheSkillButton()
    {
        string output = HostRun.Run(CopyOf(StageTwoPlayer.Value.folder), ("wait 4s\ntap Tropic\nwait 2s\ntap playButton\nwait 2s\ntap BirdCard_Franky\nwait 2s\n" +
            "tap UpgradeSpeciality\nwait 1s\nscreen\ntap Continue\nwait 2s\ntouch down 900 300\nwait 1s\nstatus\ntap specialPowerButton\nwait 1s\nstatus").Split('\n'));
        Assert.Contains("button UpgradeSpeciality: 1", output);
        string[] flight = Regex.Matches(output, "state Gameplay.*").Select(m => m.Value).ToArray();
        Assert.Contains("skill 1", flight[0]);
        Assert.Contains("effects Boost, skill 0", flight[1]);
        Assert.True(Flight(output)[1][2] > Flight(output)[0][2] + 5f, output);
    }

    // A drag far back behind the bird is a smart turn: the bird turns round over its back, up, away from the ground
    // below, and flies back.
    [Fact]
    public void DraggingFarBackTurnsTheBirdRoundAwayFromTheGround()
    {
        float[][] flight = Flight(Run(SteadyClimb + "\nwait 6s\nstatus\ntouch move 500 330\n" + Statuses(8)));
        Assert.True(flight.Max(f => f[1]) > flight[0][1] + 10f);
        Assert.True(flight.Last()[0] < flight.Max(f => f[0]) - 30f);
        Assert.True(flight.Last()[3] > flight[0][3] - 0.15f, "no ground hit");
    }

    // The settings' sensitivity is the size of the virtual joystick: the same drag up climbs steeper with a small one.
    [Fact]
    public void TheSensitivitySettingSizesTheJoystick()
    {
        string climb = SteadyClimb + "\nwait 2s\nstatus";
        float normal = Flight(Run(climb))[0][1];
        string sensitive = FlyTropic.Replace("tap Tropic", "tap ShowSettings\nwait 1s\nslide Sensitivity 0\ntap CloseSettings\nwait 1s\ntap Tropic");
        float steep = Flight(HostRun.Run(ReturningPlayer(), (sensitive + "\n" + climb).Split('\n')))[0][1];
        Assert.True(steep > normal + 10f, normal + " then " + steep);
    }

    // The world's background, its far and near layers of sprites, is laid out behind the level around the view and
    // follows the flight; the far layer, deeper, spans more of the level.
    [Fact]
    public void TheWorldsParallaxLayersFollowTheFlight()
    {
        string output = Run(SteadyClimb + "\nwait 1s\nstatus\nwait 8s\nstatus");
        float[][] spans = Regex.Matches(output, @"parallax (?:Far|Near) \d+ from ([-\d]+) to ([-\d]+)")
            .Select(m => new[] { float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value) }).ToArray();
        Assert.Equal(4, spans.Length);
        Assert.True(spans[0][1] - spans[0][0] > spans[1][1] - spans[1][0], output);
        Assert.True(spans[2][0] > spans[0][0] + 100f && spans[3][0] > spans[1][0] + 100f, output);
    }

    // A power's course: it fades in (activation), is fully on, sounds its alarm before the end and fades out (deactivation).
    class Power : AbstractEffectLogic
    {
        public readonly System.Collections.Generic.List<string> steps = new System.Collections.Generic.List<string>();
        public Power() : base(5f, 1f, 2f, 1f) { }
        protected override void Initialized() { steps.Add("on"); }
        protected override void Restarted() { steps.Add("again"); }
        protected override void Activating(float alpha) { }
        protected override void Activated() { steps.Add("full"); }
        protected override void Alarm(float alpha) { }
        protected override void AlarmEnded() { steps.Add("alarm over"); }
        protected override void Deactivating(float alpha) { }
        protected override void Expired() { steps.Add("off"); }
    }

    // Runs the power for the seconds given; the steps it took, each with the second it came at.
    static string During(Power power, float seconds)
    {
        var steps = new System.Text.StringBuilder();
        for (int frame = 0; frame < Mathf.RoundToInt(seconds / EngineHost.FrameDuration) && !power.expired; frame++)
        {
            int before = power.steps.Count;
            EngineHost.Frame();
            ((IEffectLogic)power).Update();
            for (int i = before; i < power.steps.Count; i++)
                steps.Append(power.steps[i] + " " + ((frame + 1) * EngineHost.FrameDuration).ToString("0.0", CultureInfo.InvariantCulture) + "; ");
        }
        return steps.ToString();
    }

    // A 5 second power: full after its 1 second fade in, its 2 second alarm ends a second before it goes off at 5 s.
    // Collected again during the alarm it is fully on again for 5 more seconds; a crash ends it at once.
    [Fact]
    public void APowerRunsItsTimeAndStartsOverWhenCollectedAgainButACrashEndsIt()
    {
        EngineHost.Reset();
        var power = new Power();
        ((IEffectLogic)power).Initialize(null, null);
        Assert.Equal("full 1.0; alarm over 4.0; off 5.0; ", During(power, 10f));
        Assert.True(power.expired);

        power = new Power();
        ((IEffectLogic)power).Initialize(null, null);
        During(power, 3.5f);
        ((IEffectLogic)power).Restart();
        Assert.Equal(1f, power.relativeTimeLeft);
        Assert.Equal("alarm over 4.0; off 5.0; ", During(power, 10f));

        power = new Power();
        ((IEffectLogic)power).Initialize(null, null);
        During(power, 2f);
        ((IEffectLogic)power).OnCollision();
        Assert.True(power.expired);
        Assert.Equal("off", power.steps.Last());
    }

    static LevelInstance LevelResource(string name, LevelType type, World world, params GoalDefinition[] goals)
    {
        var level = new GameObject(name).AddComponent<LevelInstance>();
        level.levelParameters.levelName = name;
        level.levelParameters.levelType = type;
        level.levelParameters.world = world;
        level.levelParameters.mission = new LevelMissionDefinition { goals = goals };
        Resources.Register("Levels/" + name, level.gameObject);
        LevelManager.GetLevelIdentifier(name);
        return level;
    }

    // The stars of a stunt run are its goals met when it reaches the finish line: the finish line itself, and a goal to
    // avoid something is met until the bird hits it (a hazard that the shield bursts does not count, nor other items).
    [Fact]
    public void TheStarsAreTheGoalsMetWhenTheFinishLineIsReached()
    {
        EngineHost.Reset();
        Application.isPlaying = false;
        LevelInstance level = LevelResource("GoalsStunt", LevelType.Stunt, World.Tropic,
            new GoalDefinition { type = GoalType.ReachFinishLine }, new GoalDefinition { type = GoalType.AvoidGround },
            new GoalDefinition { type = GoalType.AvoidAllHazards }, new GoalDefinition { type = GoalType.AvoidAllItems, itemType = BandAidType.Balloon });
        var goals = new State.GoalManager();
        goals.InitializeTrackers(level);
        goals.TrackHazard(Hazard.Type.Airbomb, false);
        goals.TrackCollection(AbstractCollectible.Type.Coin);
        goals.RecordAchievedGoals();
        Assert.Equal(4, goals.AchievedGoals.Count);

        goals.TrackCollection(AbstractCollectible.Type.Balloon);
        goals.RecordAchievedGoals();
        Assert.Equal(new[] { GoalType.ReachFinishLine, GoalType.AvoidGround, GoalType.AvoidAllHazards }, goals.AchievedGoals.Select(g => g.type));
        goals.TrackGroundCollision();
        goals.TrackHazard(Hazard.Type.Bush, true);
        goals.RecordAchievedGoals();
        Assert.Equal(new[] { GoalType.ReachFinishLine }, goals.AchievedGoals.Select(g => g.type));
    }

    // A world whose endless level has checkpoints at 400 and 600 m (then every 200 m) and three challenge levels:
    // stage n is reached at the n-th checkpoint; a stunt level asks for the stage of its place among the stunt levels.
    [Fact]
    public void AStageIsReachedAtItsCheckpointAndEachStuntLevelAsksForOne()
    {
        EngineHost.Reset();
        Application.isPlaying = false;
        LevelInstance endless = LevelResource("StagesEndless", LevelType.Endless, World.Desert);
        endless.levelParameters.checkpointPositions.AddRange(new[] { 400, 600 });
        var challenges = new[] { LevelResource("StagesStunt1", LevelType.Stunt, World.Desert), LevelResource("StagesRace1", LevelType.Racing, World.Desert),
            LevelResource("StagesStunt2", LevelType.Stunt, World.Desert) };
        var map = new MapData();
        map.levels = new System.Collections.Generic.List<MapData.MapArea> { new MapData.MapArea
        {
            mainLevel = new MapData.MapLocationParameters { levelName = "StagesEndless" },
            stuntLevels = challenges.Select(c => new MapData.MapLocationParameters { levelName = c.levelParameters.levelName }).ToList()
        } };
        map.Initialize();
        var economy = new EconomyParameters { birdParameters = new System.Collections.Generic.List<EconomyParameters.BirdEconomyParameters>() };
        economy.levelParameters = new System.Collections.Generic.List<EconomyParameters.LevelEconomyParameters> { new EconomyParameters.LevelEconomyParameters(new JSONObject(
            "{\"world\":\"Desert\",\"priceEndlessLevel\":0,\"xpLevelToUnlockEndlessLevel\":0,\"initialTargetDistance\":400,\"targetIncreaseDistance\":200}")) };
        var holder = new GameObject("StateManager");
        holder.SetActive(false);
        var stateManager = holder.AddComponent<State.StateManager>();
        stateManager.economyParameters = economy;
        stateManager.mapDataParameters = map;
        bool verbose = GoogleAnalyticsHelper.Verbose;
        ConfigurationManager.Load(stateManager);
        GoogleAnalyticsHelper.Verbose = verbose;

        Assert.Equal(new[] { 0f, 400f, 600f, 800f, 1000f }, Enumerable.Range(0, 5).Select(stage => CheckpointCalculator.GetStageDistance(World.Desert, stage)));
        var stages = new CheckpointCalculator(endless.levelParameters.Identifier);
        Assert.Equal(400f, stages.Reset(450f, endless.levelParameters.Identifier));
        Assert.Equal(1, stages.currentStage);
        Assert.Equal(600f, stages.checkpointDistance);
        LevelUnlockRequirements second = map.GetUnlockRequirements(challenges[2].levelParameters.Identifier);
        Assert.Equal(400f, map.GetUnlockRequirements(challenges[0].levelParameters.Identifier).requiredDistanceInEndlessLevel);
        Assert.Equal(600f, second.requiredDistanceInEndlessLevel);
        Assert.Equal(1, second.requiredStarsInStuntLevels);
    }
}
