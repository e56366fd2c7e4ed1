/*
 * Handler that receives a brand engage request error as a message string.
 */
namespace SponsorPay {
    public delegate void BrandEngageRequestErrorReceivedHandler(string message);
}
