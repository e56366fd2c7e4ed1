using System;

namespace BestHTTP.WebSocket
{
    /// <summary>
    /// Delegate signature for the Opened event.
    /// </summary>
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
}
