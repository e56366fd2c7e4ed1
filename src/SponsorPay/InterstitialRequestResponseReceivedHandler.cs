/*
 * Handler that is told by a boolean whether interstitial offers are available.
 */
namespace SponsorPay {
    public delegate void InterstitialRequestResponseReceivedHandler(bool offersAvailable);
}
