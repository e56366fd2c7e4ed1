using System;

namespace BestHTTP.SignalR
{
    /// <summary>
    /// Delegate signature for the OnClosedDelegate event. Called when a connection closed.
    /// </summary>
    public delegate void OnClosedDelegate(Connection connection);
}
