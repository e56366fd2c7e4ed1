namespace BestHTTP.SignalR
{
    /// <summary>
    /// Signature for OnPreareRequest event.
    /// </summary>
    /// <param name="connection">The connection instance.</param>
    /// <param name="req">The http request.</param>
    /// <param name="type">The type of the request.</param>
    public delegate void OnPrepareRequestDelegate(Connection connection, HTTPRequest req, SignalR.RequestTypes type);
}
