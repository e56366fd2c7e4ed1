/*
 * Declares ErrorHandler, a handler whose only argument is a RequestError.
 */
namespace SponsorPay {
    public delegate void ErrorHandler(RequestError error);
}
