using System;

namespace BestHTTP.WebSocket
{
	/// <summary>
	/// Delegate signature for the OnMessage event.
	/// </summary>
	public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
}
