/*
 * Handler that receives a coin delta as a double together with a transaction id string.
 */
namespace SponsorPay {
    public delegate void DeltaOfCoinsResponseReceivedHandler(double deltaOfCoins, string transactionId);
}
