// Stand-in for the GoogleAnalyticsV3 plug-in (not available here): the calls the game makes, directly and through
// GoogleAnalyticsHelper; nothing is sent, the screens and events logged are kept (Hits) as the plug-in would queue them.
using System.Collections.Generic;

public class GoogleAnalyticsV3
{
    public static readonly GoogleAnalyticsV3 instance = new GoogleAnalyticsV3();

    public readonly List<string> Hits = new List<string>();

    public void SetUserIDOverride(string userID)
    {
    }

    public void ClearUserIDOverride()
    {
    }

    public void StartSession()
    {
    }

    public void DispatchHits()
    {
    }

    public void LogScreen(string title)
    {
        Hits.Add("screen " + title);
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Hits.Add("event " + eventCategory + "/" + eventAction + "/" + eventLabel + "/" + value);
    }

    public void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
    {
    }

    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
    {
    }
}
