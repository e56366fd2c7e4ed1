/*
 * Handler that receives an interstitial status error as a message string.
 */
namespace SponsorPay {
    public delegate void InterstitialStatusErrorHandler(string message);
}
