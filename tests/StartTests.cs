using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// The start (host/): a fresh player, a returning one, the back key, the app paused, the texts, each through the
// game as the host boots it.
public class StartTests
{
    /// <summary>
    /// From the map this opens the level shop, buys Tropic, picks Franky and continues into the
    /// flight.
    /// </summary>
    const string PlayTropic = "wait 2s\ntap dialogButton\nwait 3s\ntap buyLevelButton\nwait 3s\ntap Tropic\nwait 2s\ntap playButton\nwait 2s\ntap BirdCard_Franky\nwait 2s\ntap Continue\nwait 75";

    static string Run(string folder, string commands)
    {
        return HostRun.Run(folder, commands.Split('\n'));
    }

    static int Coins(string output)
    {
        MatchCollection statuses = Regex.Matches(output, @"coins (\d+)");
        // The last "coins N" is the newest status. This throws if no status was printed.
        return int.Parse(statuses[statuses.Count - 1].Groups[1].Value);
    }

    // A player who has played once: the story and the tutorial level are behind them.
    static string ReturningPlayer()
    {
        string folder = HostRun.NewDataFolder();
        Run(folder, "wait 60");
        return folder;
    }

    [Fact]
    public void AFreshStartPlaysTheStoryThenTheTutorialLevel()
    {
        string output = Run(HostRun.NewDataFolder(), "wait 120\nstatus");
        // The transitions must appear in exactly this order, each on its own line.
        Assert.Contains("state: Story\nstate: GameInitialization\nstate: Gameplay", output);
        Assert.Contains("state Gameplay, bird Franky", output);
        Assert.DoesNotContain("Exception", output);
    }

    // The tutorial level by typed commands: the special skill's bubbles, a held touch steered down the cave; at each
    // lesson's bubble (the coins, the energy, the end) a tap, then a new touch on the touch box to fly on.
    internal const string TutorialLevel = "wait 120\nwait 3s\ntap dialogButton\nwait 1s\ntap dialogButton\nwait 2s\ntouch down 640 200\nwait 10\n" +
        "touch move 640 186\nwait 22s\ntap dialogButton\n" + Again + "wait 2s\ntap dialogButton\n" + Again + "wait 5s";
    /// <summary>
    /// Constants may be used before their declaration, so TutorialLevel can splice this in above.
    /// </summary>
    const string Again = "wait 3s\ntouch up 640 200\nwait 10\ntouch down 640 200\nwait 5s\ntap dialogButton\n";

    [Fact]
    public void AFreshStartPlayedThroughTheTutorialLevelReachesTheMap()
    {
        string folder = HostRun.NewDataFolder();
        string output = Run(folder, TutorialLevel + "\nstatus");
        Assert.Contains("state: Gameplay\nstate: Map", output);
        // The tutorial's coin lesson must leave at least 4 coins.
        Assert.True(Coins(output) >= 4, output);
        Assert.DoesNotContain("Exception", output);
        // A second run from the same folder must skip the story, because the finished tutorial was
        // saved.
        Assert.DoesNotContain("state: Story", Run(folder, "wait 60"));
    }

    [Fact]
    public void AReturningPlayerReachesTheMapWithWhatWasSaved()
    {
        string folder = ReturningPlayer();
        string second = Run(folder, "wait 60\nstatus");
        string third = Run(folder, "wait 60\nstatus");
        Assert.DoesNotContain("state: Story", second);
        Assert.Contains("state: Map", second);
        // Two idle runs must report the same coins, so loading alone neither adds nor loses any.
        Assert.Equal(Coins(second), Coins(third));
        Assert.True(File.Exists(Path.Combine(folder, "settings")));
        Assert.DoesNotContain("Exception", second + third);
    }

    [Fact]
    public void TheBackKeyOnTheMapAsksBeforeQuitting()
    {
        string output = Run(ReturningPlayer(), "wait 60\nback\nwait 2s\nscreen\ntap No_Cancel\nwait 2s\nscreen\nback\nwait 2s\ntap Yes_OK\nwait 2s\nstatus");
        // Each screen dump begins with [map3D]: screens[1] follows the first back key, and
        // screens[2] follows No_Cancel.
        string[] screens = output.Split(new[] { "[map3D]" }, StringSplitOptions.None);
        Assert.Contains("Do you really want to quit the game?", screens[1]);
        Assert.DoesNotContain("Do you really want to quit the game?", screens[2]);
        Assert.Contains("the game has quit", output);
        // "state Map" is the status form, "state: Map" the transition log. After Yes_OK, status
        // must no longer report the map.
        Assert.DoesNotContain("state Map", output);
    }

    [Fact]
    public void PausingTheAppPausesTheFlightAndSavesTheProgress()
    {
        string folder = ReturningPlayer();
        DateTime before = DateTime.UtcNow;
        string output = Run(folder, PlayTropic + "\npause\nwait 10\nscreen\nstatus\nkill");
        Assert.Contains("state: Gameplay\nstate: Paused", output);
        Assert.Contains("[pausePanel]", output);
        // The pause alone must write progress, since kill ends the run without a normal exit and
        // the next run's coins come from that save.
        Assert.True(File.GetLastWriteTimeUtc(Path.Combine(folder, "progress")) >= before);
        Assert.Equal(Coins(output), Coins(Run(folder, "wait 60\nstatus")));
    }

    [Fact]
    public void TheMenusShowEnglishTexts()
    {
        string output = Run(ReturningPlayer(), "wait 60\nscreen");
        Assert.Contains("label titleLabel: Tropic", output);
        Assert.Contains("Look, an island!", output);
        Assert.DoesNotContain("levelname.", output);
    }
}
