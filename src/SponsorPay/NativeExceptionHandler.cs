/*
 * Handler that receives a native exception's message as a plain string.
 */
namespace SponsorPay {
    public delegate void NativeExceptionHandler(string message);
}
