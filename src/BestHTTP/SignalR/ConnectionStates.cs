namespace BestHTTP.SignalR
{
    /// <summary>
    /// Connector class manages the connection's state. Initially the state is ConnectionState.Initial.
    /// This enum represents those states.
    /// </summary>
    /// <remarks>Only those states detailed in the <see cref="ConnectionStats"/> are acessible outside from the Hubconnection class.</remarks>
    public enum ConnectionStates
    {
        /// <summary>
        /// Initial state of the connection. This state can be entered only once.
        ///  First the connection will send an authentication request to the server.
        /// </summary>
        Initial,
        
        /// <summary>
        /// <para><see cref="Authentication.NoAuthentication"/> is the default. Client can inherit from <see cref="Authentication.IAuthenticationProvider"/> interface.</para>
        /// <para>OnPreAuthenticationSucceded callback is called if authentication was successful. The state is changed to Negotiating right after calling the callback.</para>
        /// <para>OnPreAuthenticationFailed is called if authentication fails. Communication will end.</para>
        /// </summary>
        Authenticating,

        /// <summary>
        /// <para>After successful authentication the UnderlyingTransport will send a negotiation request. </para>
        /// <para>After the negotiation request the state changed to Connecting.</para>
        /// </summary>
        Negotiating,

        /// <summary>
        /// <para>Negotiation is always followed by a connect reqeust.</para>
        /// <para>In this state the transport checks if the negotiation returned any error. If so, OnError is callen and the connection is closed.</para>
        /// <para>If negotiation returned with success and the transport is a LongPollingTransport, PollingTransport is started, OnConnected() is called and the state is changed to Connected. </para>
        /// <para>ReconnectingTransport starts polling for reconnect and changes state again to Reconnecting. </para>
        /// <para>Active transports (WebSocket/ServerSentEvents) starts connecting: if successful the state changes to Connected and the OnConnected() is called.</para>
        /// </summary>
        Connecting,

        /// <summary>
        /// <para>After connected - polling or active (WebSocket/ServerSentEvents) - the connection stays in this state until someone calls Close() or the transport(s) unexpectedly lost their connection.</para>
        /// <para>OnConnectedDelegate called only when entering this state.</para>
        /// </summary>
        Connected,

        /// <summary>
        /// <para>If the UnderlyingTransport initiated this state, it means the transport reconnected after unexpectedly losing it's connection (eg. internet connection lost).<para/>
        /// <para>If Hub layer initiated this state, it means the Hub is reconnecting after sending a reuqest but not getting a response to it .</para>
        /// </summary>
        Reconnecting,

        /// <summary>
        /// <para>If during an immediate communication a WebExceptin or a timeout error is detected, the transport will try to Reconnect after a given time.</para>
        /// <para>Note: This state is overridden by the Reconnecting state! So, reconnecting transports (will) call the OnError and there is no way for the connection to autoreconnect!</para>
        /// <para>OnError callback is called only in cases when we try to reconnect to an other server.</para>
        /// </summary>
        Closed
    }
}
