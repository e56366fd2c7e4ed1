/*
 * Handler that receives the brand engage result as a single string.
 */
namespace SponsorPay {
    public delegate void BrandEngageResultHandler(string message);
}
