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

    static string ReturningPlayer()
    {
        string folder = HostRun.NewDataFolder();
        HostRun.Run(folder, "wait 60");
        return folder;
    }

    static string Run(string commands)
    {
        return HostRun.Run(ReturningPlayer(), (FlyTropic + "\n" + commands).Split('\n'));
    }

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
    // player's level and its distance is the level's record on the map.
    [Fact]
    public void AnEmptyBarEndsInAHeartAttackAndTheFlightIsTheLevelsRecord()
    {
        string folder = ReturningPlayer();
        string output = HostRun.Run(folder, (FlyTropic + "\ntouch down 900 300\ntouch move 900 330\nwait 28s\nstatus\nwait 30s\nscreen").Split('\n'));
        float[][] flight = Flight(output);
        Assert.Equal(0f, flight[0][3]);
        Assert.Contains("state: Collided\nstate: GameOver", output);
        Assert.Contains("label levelLabel: 2", output);
        Assert.DoesNotContain("Exception", output);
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

    [Fact]
    public void CoinsAndAGroundHitThenAnEmptyBarEndOnTheGameOverPanelWithTheResults()
    {
        string output = Run("status\ntouch down 900 300\nwait 3s\ntouch move 900 450\nwait 2s\ntouch move 900 300\nwait 2s\ntouch up 900 300\n" +
            "wait 3s\nstatus\nwait 20s\nscreen\nstatus");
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

    // A flight as it is saved with the record and played back as a ghost: its path between the samples and its effects.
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
}
