// Stand-in for the SponsorPay/Fyber SDK's SuccessfulCurrencyResponse (the SDK is not available here): the type only, named by a delegate in src/SponsorPay.
namespace SponsorPay
{
    public class SuccessfulCurrencyResponse
    {
    }
}
