using System;

namespace BestHTTP.WebSocket
{
    /// <summary>
    /// Delegate signature for the OnBinary event.
    /// </summary>
    public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);
}
