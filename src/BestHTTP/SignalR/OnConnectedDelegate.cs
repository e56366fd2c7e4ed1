using System;

namespace BestHTTP.SignalR
{
    /// <summary>
    /// Delegate signature for the OnConnected event. Called when the protocoll successfully sent a /connect request.
    /// </summary>
    public delegate void OnConnectedDelegate(Connection connection);
}
