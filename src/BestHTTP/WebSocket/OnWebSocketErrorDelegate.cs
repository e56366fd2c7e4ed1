using System;

namespace BestHTTP.WebSocket
{
    /// <summary>
    /// Delegate signature for the Error event with an exception parameter.
    /// </summary>
    public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, System.Exception ex);
}
