// Stand-in for the SponsorPay/Fyber SDK's MonoBehaviour (the SDK is not available here): holds the one plug-in object; a test may replace it.
using SponsorPay;
using UnityEngine;

public class SponsorPayPluginMonoBehaviour : MonoBehaviour
{
    public static SponsorPayPlugin PluginInstance = new SponsorPayPlugin();
}
