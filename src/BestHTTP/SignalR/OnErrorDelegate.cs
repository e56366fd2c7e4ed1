using System;

namespace BestHTTP.SignalR
{
    /// <summary>
    /// Delegate signature for the OnError event, Called when there was an error.
    /// </summary>
    public delegate void OnErrorDelegate(Connection connection, string error);
}
