/*
 * Checks what the reporting helpers pass on by reading recorded calls: hits collected by
 * GoogleAnalyticsV3.instance and static Java calls recorded by AndroidJavaObject. Both records
 * outlive a single test, so each test clears the one it reads first.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Analytics and crash logging: the game's helpers hand on to Google Analytics and to Crashlytics' Java side.
public class ReportingTests
{
    static List<string> Hits
    {
        get { return GoogleAnalyticsV3.instance.Hits; }
    }

    [Fact]
    public void EventsScreensAndDistributionsReachGoogleAnalytics()
    {
        Hits.Clear();
        GoogleAnalyticsHelper.LogScreen("Map");
        GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.UI, "tap", "shop", 3);
        // An event logged with hit set to false is missing from the expected hits, so it is not
        // sent.
        GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.UI, "sampled", hit: false);
        // 250 lands in the 200-299 bucket and 5000, above 1000, in >=1000, each sent as an event
        // with value 0.
        GoogleAnalyticsHelper.LogDistribution(GoogleAnalyticsCategory.Social, "friends", 250, 100, 1000);
        GoogleAnalyticsHelper.LogDistribution(GoogleAnalyticsCategory.Social, "friends", 5000, 100, 1000);
        Assert.Equal(new[] { "screen Map", "event UI/tap/shop/3", "event Social/friends/200-299/0", "event Social/friends/>=1000/0" }, Hits);
    }

    [Fact]
    public void ErrorsWaitForTheServersConfigurationAndAreReportedUpToItsCap()
    {
        AndroidJavaObject.StaticCalls.Clear();
        CrashHelper.UpdateConfiguration(new JSONObject("{\"ignored\":[\"harmless\"],\"maxReports\":2}"));
        // Before ConfigurationReceivedFromServer is called, this error is held back and not sent;
        // it appears later, first among the reports.
        CrashHelper.Handle("early", "at A", false);
        Assert.DoesNotContain(AndroidJavaObject.StaticCalls, call => call.Contains("early"));

        CrashHelper.ConfigurationReceivedFromServer();
        // The message containing "harmless" matches an ignored entry and is dropped. "third"
        // exceeds the cap of 2 after "early" and "second", yet the fatal crash is still reported.
        CrashHelper.Handle("a harmless warning", "", false);
        CrashHelper.Handle("second", "", false);
        CrashHelper.Handle("third", "", false);
        CrashHelper.Handle("crash", "at B", true);
        List<string> reports = AndroidJavaObject.StaticCalls.FindAll(call => call.StartsWith("com.ixlavex.android.CrashlyticsHelper.log("));
        Assert.Equal(new[]
        {
            "com.ixlavex.android.CrashlyticsHelper.log(Error: early\nat A)",
            "com.ixlavex.android.CrashlyticsHelper.log(Error: second\n)",
            "com.ixlavex.android.CrashlyticsHelper.log(Fatal: crash\nat B)"
        }, reports);
    }
}
