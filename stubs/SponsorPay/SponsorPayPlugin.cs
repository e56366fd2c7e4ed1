// Stand-in for the SponsorPay/Fyber SDK's plug-in object (the SDK is not available here): it always has a rewarded video to
// offer, and a video started is always watched to the end. It answers on the next frame, as the SDK's native callbacks
// come back: RequestBrandEngageOffers → OnBrandEngageRequestResponseReceived(true); StartBrandEngage →
// OnBrandEngageResultReceived("CLOSE_FINISHED"), the status FyberSDKManager rewards. Interstitials are never offered
// (no answer), and the other calls do nothing. The callbacks are public delegate fields, so a test can raise them itself.
namespace SponsorPay
{
    public class SponsorPayPlugin
    {
        private const string VideoFinished = "CLOSE_FINISHED";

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
            SponsorPayPluginMonoBehaviour.AnswerNextFrame(() =>
            {
                if (OnBrandEngageRequestResponseReceived != null)
                {
                    OnBrandEngageRequestResponseReceived(true);
                }
            });
        }

        public void StartBrandEngage()
        {
            SponsorPayPluginMonoBehaviour.AnswerNextFrame(() =>
            {
                if (OnBrandEngageResultReceived != null)
                {
                    OnBrandEngageResultReceived(VideoFinished);
                }
            });
        }

        public void RequestInterstitialAds()
        {
        }

        public void ShowInterstitialAd()
        {
        }
    }
}
