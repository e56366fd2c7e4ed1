/*
 * Handler that receives the offer wall result as a single string.
 */
namespace SponsorPay {
    public delegate void OfferWallResultHandler(string message);
}
