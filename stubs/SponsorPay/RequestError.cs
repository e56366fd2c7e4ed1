// Stand-in for the SponsorPay/Fyber SDK's RequestError (the SDK is not available here): the type only, named by ErrorHandler in src/SponsorPay.
namespace SponsorPay
{
    public class RequestError
    {
    }
}
