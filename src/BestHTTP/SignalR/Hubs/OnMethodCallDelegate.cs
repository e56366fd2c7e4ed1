using System;

namespace BestHTTP.SignalR.Hubs
{
    /// <summary>
    /// Delegate signature for the OnMethodCall event. Called when a method is called from the server.
    /// </summary>
    public delegate void OnMethodCallDelegate(Hub hub, string method, params object[] args);
}
