/*
 * Handler whose only argument is a SuccessfulCurrencyResponse object.
 */
namespace SponsorPay {
    public delegate void SuccessfulCurrencyResponseReceivedHandler(SuccessfulCurrencyResponse response);
}
