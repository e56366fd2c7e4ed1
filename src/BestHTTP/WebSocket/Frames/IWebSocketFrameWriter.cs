/*
 * A frame writer reports its frame type and produces the frame as a byte array.
 */
namespace BestHTTP.WebSocket.Frames
{
    public interface IWebSocketFrameWriter
    {
        WebSocketFrameTypes Type { get; }

        byte[] Get();
    }
}
