/*
 * Runs scripted menu sessions through the host and checks what it prints. Most tests first make a
 * returning player by running a fresh data folder once. They then pipe newline-separated commands
 * (wait, tap by name, screen, status, touch, back, pause, slide) through Run, which also fails on
 * any "Exception" in the output. "screen" prints panels, buttons and labels and "status" prints
 * the state and balances, so the assertions search or parse those lines. Tests that need server
 * settings write clientConfig.json into a second folder and pass it with --server.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// The menus, run by taps from the start: the map and its levels, birds, upgrades, the shop and the settings.
public class MenuTests
{
    /// <summary>
    /// Goes from the map's first dialog through buying the first island to that island's panel;
    /// tests append their own taps after it.
    /// </summary>
    const string OpenTropic = "wait 2s\ntap dialogButton\nwait 3s\ntap buyLevelButton\nwait 3s\ntap Tropic\nwait 2s";

    static string ReturningPlayer()
    {
        string folder = HostRun.NewDataFolder();
        // One run on an empty folder leaves saved progress behind, so the next run on it starts as
        // a returning player.
        HostRun.Run(folder, "wait 60");
        return folder;
    }

    static string Run(string folder, string commands)
    {
        string output = HostRun.Run(folder, commands.Split('\n'));
        // Every scripted run fails on any "Exception" text, including text the host wrote to
        // standard error.
        Assert.DoesNotContain("Exception", output);
        return output;
    }

    [Fact]
    public void TheFirstIslandIsRevealedBoughtAndOpenedToPlay()
    {
        string output = Run(ReturningPlayer(), "wait 2s\nscreen\ntap dialogButton\nwait 3s\nscreen\ntap buyLevelButton\nwait 3s\ntap Tropic\nwait 2s\nscreen\ntap playButton\nwait 2s");
        Assert.Contains("Look, an island!", output);
        Assert.Contains("button buyLevelButton", output);
        Assert.Contains("button playButton", output);
        Assert.Contains("state: BirdSelection", output);
    }

    [Fact]
    public void AnUpgradeIsPaidWithCoinsAndShownOnItsButton()
    {
        string output = Run(ReturningPlayer(), OpenTropic + "\ntap playButton\nwait 2s\ntap BirdCard_Franky\nwait 2s\nstatus\ntap UpgradeSpeed\nwait 1s\nscreen\nstatus\ntap Continue\nwait 2s");
        Assert.Contains("state: Upgrade", output);
        // Coins drop from 20 to 10 across the tap, so the first speed upgrade costs 10 and its
        // button then shows level 1.
        Assert.Contains("state Upgrade, coins 20", output);
        Assert.Contains("button UpgradeSpeed: 1", output);
        Assert.Contains("state Upgrade, coins 10", output);
        Assert.Contains("state: GameInitialization", output);
    }

    [Fact]
    public void ABirdThatCostsMoreKeysThanThePlayerHasOffersTheShop()
    {
        // After Frida's card is tapped, the dialog reports too few keys, and Yes_OK opens the
        // shop, whose screen must list 25 keys.
        string output = Run(ReturningPlayer(), OpenTropic + "\ntap playButton\nwait 2s\ntap BirdCard_Frida\nwait 2s\nscreen\ntap Yes_OK\nwait 2s\nscreen");
        Assert.Contains("label titleLabel: Not enough keys", output);
        Assert.Contains("[shopPanel]", output);
        Assert.Contains("25 keys", output);
    }

    // The shop, over the map, closes by its button or by the back key, and the map's buttons are back.
    [Fact]
    public void TheShopListsThePricedProductsAndAPurchaseIsNotPaid()
    {
        string output = Run(ReturningPlayer(), "wait 2s\ntap OpenShop\nwait 1s\nscreen\ntap 15000 coins\nwait 10\nstatus\ntap CloseShop\nwait 1s\nscreen\n" +
            "tap OpenShop\nwait 1s\nback\nwait 1s\nscreen");
        // The button name may be any non-space text; only the price and the amount after it are
        // checked.
        Assert.Matches(@"button \S+: \$0\.99 \| 15000 coins", output);
        Assert.Matches(@"button \S+: \$31\.99 \| 800 keys", output);
        // Coins stay at 20 and keys at 0 after a product is tapped, so the purchase pays nothing
        // out.
        Assert.Contains("state Map, coins 20, keys 0", output);
        // Splitting the output after the status line at the map marker gives a leading part and
        // two map screens, one after CloseShop and one after the back key. Both screens must show
        // OpenShop and no shop panel.
        string[] closed = output.Substring(output.IndexOf("state Map")).Split("[map3D]");
        Assert.Equal(3, closed.Length);
        Assert.All(closed.Skip(1), screen => Assert.Contains("button OpenShop", screen));
        Assert.All(closed.Skip(1), screen => Assert.DoesNotContain("[shopPanel]", screen));
        Assert.DoesNotContain("Quit", output);
    }

    [Fact]
    public void SettingsAreChangedByTapAndKeptForTheNextRun()
    {
        string folder = ReturningPlayer();
        string output = Run(folder, "wait 2s\ntap ShowSettings\nwait 1s\nscreen\ntap SkillButtonSide\nwait 1s\ntap GooglePlay\nwait 1s\nslide Sensitivity 1\nscreen\ntap CloseSettings\nwait 1s\nscreen");
        // Each toggle's first value comes from the screen before the taps and the second from the
        // screen after them.
        Assert.Contains("button SkillButtonSide: Skill button: left", output);
        Assert.Contains("button SkillButtonSide: Skill button: right", output);
        Assert.Contains("button GooglePlay: Google Play: signed in", output);
        Assert.Contains("button GooglePlay: Google Play: signed out", output);
        Assert.Equal(3, Regex.Matches(output, @"\[settingsPanel\]").Count + 1);
        // The settings file is read from the data folder as plain text, so it is stored as
        // readable JSON.
        Assert.Contains("\"sensitivity\":4", File.ReadAllText(Path.Combine(folder, "settings")));
        // A second run on the same folder must show the toggled values, so they were saved and not
        // only displayed.
        string next = Run(folder, "wait 2s\ntap ShowSettings\nwait 1s\nscreen");
        Assert.Contains("button SkillButtonSide: Skill button: right", next);
        Assert.Contains("button GooglePlay: Google Play: signed out", next);
    }

    [Fact]
    public void TheLanguagePickerSwitchesTheTexts()
    {
        string output = Run(ReturningPlayer(), "wait 2s\ntap ShowSettings\nwait 1s\ntap languageButton\nwait 1s\nscreen\ntap Deutsch\nwait 1s\nscreen\ntap languageButton\nwait 1s\ntap English\nwait 1s\nscreen");
        Assert.Contains("label title: Language", output);
        // Right after Deutsch is picked, the title reads as the raw key settings.title; after
        // English it reads Settings again.
        Assert.Contains("label title: settings.title", output);
        Assert.Contains("label title: Settings", output);
    }

    [Fact]
    public void PausingTheAppSchedulesRemindersOfWhatIsWithinReach()
    {
        string output = Run(ReturningPlayer(), "wait 2s\npause");
        // The delay may be any whole number of seconds; only the reminder texts are fixed.
        Assert.Matches(@"notification in \d+ s: You have enough coins to unlock Tropic!", output);
        Assert.Matches(@"notification in \d+ s: Just 5 keys away from unlocking Frida!", output);
    }

    [Fact]
    public void TheCreditsOpenFromTheSettingsAndCloseWithTheBackKey()
    {
        string output = Run(ReturningPlayer(), "wait 2s\ntap ShowSettings\nwait 1s\ntap ShowCredits\nwait 1s\nscreen\nback\nwait 1s\nscreen");
        // Splitting on the map marker puts the first screen's text in screens[1] and the text
        // after the back key in screens[2].
        string[] screens = output.Split(new[] { "[map3D]" }, System.StringSplitOptions.None);
        Assert.Contains("[creditsPanel]", screens[1]);
        Assert.DoesNotContain("[creditsPanel]", screens[2]);
    }

    // After a first flight past 250 experience, each flight costs a wing; out of wings, a video gives two.
    [Fact]
    public void FlightsSpendWingsAndAVideoGivesMoreWhenTheyRunOut()
    {
        string folder = ReturningPlayer();
        // This first run flies Tropic with a steered touch to set the player up for the flights
        // below; its output is not checked.
        Run(folder, OpenTropic + "\ntap playButton\nwait 2s\ntap BirdCard_Franky\nwait 2s\ntap Continue\nwait 75\nwait 5s\ntap dialogButton\nwait 1s\n" +
            "tap dialogButton\nwait 2s\ntouch down 900 300\nwait 3s\ntouch move 900 450\nwait 2s\ntouch up 900 450\nwait 45s\nstatus");
        // One flight opens Tropic, picks Franky, starts, then pauses and goes back to the map.
        const string Flight = "wait 5s\ntap Tropic\nwait 2s\ntap playButton\nwait 2s\ntap BirdCard_Franky\nwait 2s\ntap Continue\nwait 3s\npause\nwait 5\ntap GoToMap\nwait 2s\n";
        // The first screen shows 5 wings and the one after the first flight shows 4. Four more
        // flights use up the rest, so the sixth start shows the out-of-wings panel before the
        // video is tapped.
        string output = Run(folder, "wait 2s\nscreen\n" + Flight + "screen\n" + Flight + Flight + Flight + Flight +
            "wait 5s\ntap Tropic\nwait 2s\ntap playButton\nwait 2s\ntap BirdCard_Franky\nwait 2s\ntap Continue\nwait 30\nscreen\ntap watchAdButton\nwait 3s\nscreen");
        Assert.Contains("label lifeCount: 5", output);
        Assert.Contains("label lifeCount: 4", output);
        Assert.Contains("label titleLabel: Out of wings!", output);
        // Only text after the last out-of-wings title is searched, so the timer and the count of 2
        // must come from after the video.
        string afterVideo = output.Substring(output.LastIndexOf("Out of wings!"));
        Assert.Contains("label titleLabel: Next wing in", afterVideo);
        Assert.Contains("label lifeCount: 2", afterVideo);
    }

    [Fact]
    public void TheDailyRewardIsOfferedOnceADayWhenTheServerEnablesIt()
    {
        string server = HostRun.NewDataFolder();
        // An empty dailyRewardConfiguration object is enough to turn the reward on.
        File.WriteAllText(Path.Combine(server, "clientConfig.json"), "{\"dailyRewardConfiguration\": {}}");
        string[] options = { "--server", server };
        string folder = HostRun.NewDataFolder();
        // The first run is the fresh start. The second run, the first return, shows the reward
        // panel, and the third run on the same day does not.
        HostRun.RunWith(folder, options, "wait 60");
        Assert.Contains("[dailyRewardPanel]", HostRun.RunWith(folder, options, "wait 3s", "screen"));
        Assert.DoesNotContain("[dailyRewardPanel]", HostRun.RunWith(folder, options, "wait 3s", "screen"));
    }

    // With the server's bottle settings, bottles come onto the map over time (one a second here); one tapped gives coins or keys.
    [Fact]
    public void BottlesComeOntoTheMapOverTimeAndGiveCoinsOrKeys()
    {
        string server = HostRun.NewDataFolder();
        File.WriteAllText(Path.Combine(server, "clientConfig.json"), "{\"bottlesConfiguration\": {\"bottleGenerationTime\": 1, \"maxBottlesInMap\": 3, " +
            "\"meanKeysPerDay\": 86400, \"maxKeysPerBottle\": 3, \"minKeysPerBottle\": 1, \"keysRewardProbability\": 0.5, \"coinsPerXpLevel\": 10}}");
        string[] options = { "--server", server };
        string folder = HostRun.NewDataFolder();
        HostRun.RunWith(folder, options, "wait 60");
        // This run opens the first dialog and buys Tropic; the sleep lets real time pass before
        // the next run looks for bottles on the map.
        HostRun.RunWith(folder, options, "wait 3s", "tap dialogButton", "wait 3s", "tap buyLevelButton", "wait 3s");
        System.Threading.Thread.Sleep(2000);
        string output = HostRun.RunWith(folder, options, "wait 3s", "tap Tropic", "wait 2s", "tap playButton", "wait 2s", "tap GoToMap", "wait 3s",
            "screen", "status", "tap MapBottle(Clone)", "wait 3s", "status");
        Assert.Contains("button MapBottle(Clone)", output);
        MatchCollection statuses = Regex.Matches(output, @"coins (\d+), keys (\d+)");
        // The coins plus keys after the tap must exceed the coins before it; on failure the whole
        // output is the message.
        Assert.True(int.Parse(statuses[1].Groups[1].Value) + int.Parse(statuses[1].Groups[2].Value) > int.Parse(statuses[0].Groups[1].Value), output);
        Assert.DoesNotContain("Exception", output);
    }

    // Keys from bottles buy two more birds; with three birds the map offers the new-user offer for a limited time.
    [Fact]
    public void BirdsBoughtWithKeysAndThenATimeLimitedOffer()
    {
        string server = HostRun.NewDataFolder();
        File.WriteAllText(Path.Combine(server, "clientConfig.json"), "{\"bottlesConfiguration\": {\"bottleGenerationTime\": 1, \"maxBottlesInMap\": 3, " +
            "\"meanKeysPerDay\": 777600, \"maxKeysPerBottle\": 10, \"minKeysPerBottle\": 8, \"keysRewardProbability\": 1, \"coinsPerXpLevel\": 10}}");
        string[] options = { "--server", server };
        string folder = HostRun.NewDataFolder();
        HostRun.RunWith(folder, options, "wait 60");
        HostRun.RunWith(folder, options, "wait 3s", "tap dialogButton", "wait 3s", "tap buyLevelButton", "wait 3s");
        System.Threading.Thread.Sleep(3500);
        string output = HostRun.RunWith(folder, options, "wait 3s", "tap Tropic", "wait 2s", "tap playButton", "wait 2s", "tap GoToMap", "wait 3s",
            "tap MapBottle(Clone)", "wait 3s", "tap MapBottle(Clone)", "wait 3s", "tap MapBottle(Clone)", "wait 3s", "status", "tap Tropic", "wait 2s",
            "tap playButton", "wait 2s", "tap BirdCard_Frida", "wait 2s", "tap BirdCard_Brainy", "wait 2s", "status", "tap GoToMap", "wait 3s", "screen");
        // Matching "keys" only at a line end picks the two status lines' key counts; their
        // difference of 15 is what the two bird cards took.
        MatchCollection keys = Regex.Matches(output, @"keys (\d+)\n");
        Assert.Equal(15, int.Parse(keys[0].Groups[1].Value) - int.Parse(keys[1].Groups[1].Value));
        // The offer's remaining time must start with 2 followed by a digit in the hours, so
        // twenty-something hours are left.
        Assert.Matches(@"button limitedOfferPanel: \$4\.99 \| 45000 coins and 50 keys \| 2\d:\d\d:\d\d", output);
        Assert.DoesNotContain("Exception", output);
    }

    // A flight that brings home 50 coins or more (two big coins, 25 each, along the ground hit's dive) offers the coin
    // doubler's video on the game over panel once the distance is counted; watched, it pays the flight's coins again.
    [Fact]
    public void TheCoinDoublerVideoDoublesAFlightsCoins()
    {
        // Twelve rounds of a 5-second wait, a doubler tap and a screen cover the time until the
        // button appears on the game over panel.
        string taps = string.Concat(Enumerable.Repeat("wait 5s\ntap WatchVideoDoubleCoins\nscreen\n", 12));
        string output = Run(ReturningPlayer(), OpenTropic + "\ntap playButton\nwait 2s\ntap BirdCard_Franky\nwait 2s\ntap Continue\nwait 75\nwait 5s\n" +
            "tap dialogButton\nwait 1s\ntap dialogButton\nwait 2s\nstatus\ntouch down 900 300\nwait 3s\ntouch move 900 450\nwait 2s\ntouch move 900 300\n" +
            "wait 2s\ntouch up 900 300\nwait 60s\nstatus\n" + taps + "status");
        // Status lines come from before the flight, at game over and after the taps. The doubler
        // must add exactly the flight's gain, so it pays out once despite the repeated taps.
        MatchCollection statuses = Regex.Matches(output, @"state (\w+), .*coins (\d+), keys");
        Assert.Equal("GameOver", statuses[1].Groups[1].Value);
        int[] coins = statuses.Select(m => int.Parse(m.Groups[2].Value)).ToArray();
        Assert.True(coins[1] - coins[0] >= 50, output);
        Assert.Contains("button WatchVideoDoubleCoins", output);
        Assert.Equal(coins[1] - coins[0], coins[2] - coins[1]);
    }

    // An island under clouds, which the player's level does not reveal yet, is offered for keys when its clouds are
    // tapped: Mountains (level 2) for 50 keys from three bottles, unlocked at once.
    [Fact]
    public void AnIslandUnderCloudsIsUnlockedAtOnceWithKeys()
    {
        string server = HostRun.NewDataFolder();
        File.WriteAllText(Path.Combine(server, "clientConfig.json"), "{\"bottlesConfiguration\": {\"bottleGenerationTime\": 1, \"maxBottlesInMap\": 3, " +
            "\"meanKeysPerDay\": 1641600, \"maxKeysPerBottle\": 20, \"minKeysPerBottle\": 18, \"keysRewardProbability\": 1, \"coinsPerXpLevel\": 10}}");
        string[] options = { "--server", server };
        string folder = HostRun.NewDataFolder();
        HostRun.RunWith(folder, options, "wait 60");
        HostRun.RunWith(folder, options, "wait 3s", "tap dialogButton", "wait 3s", "tap buyLevelButton", "wait 3s");
        System.Threading.Thread.Sleep(3500);
        string output = HostRun.RunWith(folder, options, "wait 3s", "tap Tropic", "wait 2s", "tap playButton", "wait 2s", "tap GoToMap", "wait 3s",
            "tap MapBottle(Clone)", "wait 3s", "tap MapBottle(Clone)", "wait 3s", "tap MapBottle(Clone)", "wait 3s", "status", "tap Clouds", "wait 1s",
            "screen", "tap buyButton", "wait 5s", "status", "screen");
        // The clouds panel names level 2 as the requirement and a price of 50, and the keys then
        // drop by exactly 50 after buyButton.
        Assert.Contains("label reachXpInfoLabel: Reach level 2 to unlock this island", output);
        Assert.Contains("button buyButton: 50", output);
        MatchCollection keys = Regex.Matches(output, @"keys (\d+)\n");
        Assert.Equal(50, int.Parse(keys[0].Groups[1].Value) - int.Parse(keys[1].Groups[1].Value));
        // The map then shows Mountains as a named button, so it can be played without reaching
        // level 2.
        Assert.Contains("button Mountains: Mountains", output);
        Assert.DoesNotContain("Exception", output);
    }

    // A crashed stunt run offers its restart with the count of free retries left (three, then two, then one); with none
    // left the restart costs a wing.
    [Fact]
    public void AStuntRestartCountsItsFreeRetriesThenCostsAWing()
    {
        // Each crash prints a screen showing the Restart button and then taps it.
        string crash = FlightTests.StuntCrash + "\nscreen\ntap Restart\n";
        string output = Run(FlightTests.CopyOf(FlightTests.StageTwoPlayer.Value.folder), "wait 4s\ntap Tropic_Stunt1\nwait 2s\ntap playButton\nwait 2s\n" +
            "tap BirdCard_Franky\nwait 2s\ntap Continue\nwait 3s\ntap dialogButton\nwait 2s\n" + crash + "wait 3s\n" + crash + "wait 3s\n" + crash + "wait 3s\n" + crash + "wait 1\nscreen");
        // Four crash screens and the final screen give five Restart lines: counts of 3, 2 and 1,
        // then no count twice.
        Assert.Equal(new[] { "button Restart: 3", "button Restart: 2", "button Restart: 1", "button Restart", "button Restart" },
            Regex.Matches(output, @"button Restart.*").Select(m => m.Value));
        // Wings read 4 on each screen while free retries last and 3 on the final screen, after the
        // restart that cost a wing.
        Assert.Equal("44443", string.Concat(Regex.Matches(output, @"label lifeCount: (\d)").Select(m => m.Groups[1].Value)));
    }
}
