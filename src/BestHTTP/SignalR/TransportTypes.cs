/*
 * Lists three transport kinds: WebSocket, server-sent events and long polling.
 */
namespace BestHTTP.SignalR
{
    public enum TransportTypes
    {
        WebSocket,
        ServerSentEvent,
        LongPoll
    }
}
