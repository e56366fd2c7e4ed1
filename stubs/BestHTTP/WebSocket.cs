// Stand-ins for BestHTTP's WebSocket types (the library is not available here): the types only, named by the delegates and interfaces in src/BestHTTP/WebSocket.
namespace BestHTTP.WebSocket
{
    public class WebSocket
    {
    }
}

namespace BestHTTP.WebSocket.Frames
{
    public class WebSocketFrameReader
    {
    }

    public enum WebSocketFrameTypes
    {
    }
}
