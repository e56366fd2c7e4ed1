/*
 * Handler that receives, as a string, the reason an interstitial closed.
 */
namespace SponsorPay {
    public delegate void InterstitialStatusCloseHandler(string closeReason);
}
