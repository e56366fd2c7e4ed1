/*
 * Handler that is told by a boolean whether brand engage offers are available.
 */
namespace SponsorPay {
    public delegate void BrandEngageRequestResponseReceivedHandler(bool offersAvailable);
}
