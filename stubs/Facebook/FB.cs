// Stand-in for the Facebook SDK's FB class (the SDK is not available here): app activation and app events do nothing.
using System.Collections.Generic;

public static class FB
{
    public static void ActivateApp()
    {
    }

    public static class AppEvents
    {
        public static void LogEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
        }

        public static void LogPurchase(float logPurchase, string currency, Dictionary<string, object> parameters)
        {
        }
    }
}
