using System;

namespace BestHTTP.WebSocket
{
    /// <summary>
    /// Delegate signature for the Closed event.
    /// </summary>
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);
}
