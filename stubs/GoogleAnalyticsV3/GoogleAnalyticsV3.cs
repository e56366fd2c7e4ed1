// Stand-in for the GoogleAnalyticsV3 plug-in (not available here): the calls the game makes, directly and through GoogleAnalyticsHelper; nothing is sent.
public class GoogleAnalyticsV3
{
    public static readonly GoogleAnalyticsV3 instance = new GoogleAnalyticsV3();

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
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
    }

    public void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
    {
    }

    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
    {
    }
}
