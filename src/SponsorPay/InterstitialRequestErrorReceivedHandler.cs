/*
 * Handler that receives an interstitial request error as a message string.
 */
namespace SponsorPay {
    public delegate void InterstitialRequestErrorReceivedHandler(string message);
}
