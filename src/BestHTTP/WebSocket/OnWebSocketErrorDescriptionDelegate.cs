using System;

namespace BestHTTP.WebSocket
{
    /// <summary>
    /// Delegate signature for the Error event with a descriptipon parameter.
    /// </summary>
    public delegate void OnWebSocketErrorDescriptionDelegate(WebSocket webSocket, string reason);
}
