/*
 * Hub messages expose their invocation id as an unsigned 64-bit number.
 */
namespace BestHTTP.SignalR.Messages
{
    public interface IHubMessage
    {
        ulong InvocationId { get; }
    }
}
