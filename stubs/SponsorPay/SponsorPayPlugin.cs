// Stand-in for the SponsorPay/Fyber SDK's plug-in object (the SDK is not available here): the calls do nothing and no offer ever
// arrives by itself; the callbacks are public delegate fields, so a test can raise them, e.g. OnBrandEngageRequestResponseReceived(true).
namespace SponsorPay
{
    public class SponsorPayPlugin
    {
        public NativeExceptionHandler OnNativeExceptionReceived;
        public BrandEngageRequestResponseReceivedHandler OnBrandEngageRequestResponseReceived;
        public BrandEngageRequestErrorReceivedHandler OnBrandEngageRequestErrorReceived;
        public BrandEngageResultHandler OnBrandEngageResultReceived;
        public InterstitialRequestResponseReceivedHandler OnInterstitialRequestResponseReceived;
        public InterstitialStatusCloseHandler OnInterstitialStatusCloseReceived;
        public InterstitialStatusErrorHandler OnInterstitialStatusErrorReceived;

        public void Start(string appId, string userId, string securityToken)
        {
        }

        public void RequestBrandEngageOffers()
        {
        }

        public void StartBrandEngage()
        {
        }

        public void RequestInterstitialAds()
        {
        }

        public void ShowInterstitialAd()
        {
        }
    }
}
