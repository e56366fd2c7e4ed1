using System;
using BestHTTP.SignalR.JsonEncoders;
using BestHTTP.SignalR.Messages;
using BestHTTP.SignalR.Transports;

namespace BestHTTP.SignalR
{
    /// <summary>
    /// Types of a request from the client to the remote server.
    /// </summary>
    public enum RequestTypes
    {
        /// <summary>
        /// Passed to BuildUri and PrepareRequest to choose the uri and request setup; values follow
        /// declaration order from Negotiate = 0.
        /// </summary>
        Negotiate,
        Connect,
        Start,
        Poll,
        Send,
        Reconnect,
        Abort,
        Ping
    }

    /// <summary>
    /// Base interface for Connections.
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// Read-only here, so callers cannot replace the negotiation result.
        /// </summary>
        NegotiationData NegotiationResult { get; }
        /// <summary>
        /// Settable, so a different IJsonEncoder can be plugged in for each connection.
        /// </summary>
        IJsonEncoder JsonEncoder { get; set; }

        /// <summary>
        /// Called when a message received from the server.
        /// </summary>
        /// <param name="msg">The message instance</param>
        void OnMessage(IServerMessage msg);

        /// <summary>
        /// Called when a protocol level error occured, and the transport is aborted.
        /// </summary>
        /// <param name="reason"></param>
        void Error(string reason);

        /// <summary>
        /// Called when  the transport started
        /// </summary>
        void TransportStarted();

        /// <summary>
        /// Called when the transport reconnected
        /// </summary>
        void TransportReconnected();

        /// <summary>
        /// Called when the transport is aborted
        /// </summary>
        void TransportAborted();

        /// <summary>
        /// Builds the request uri for a <see cref="RequestTypes"/> operation.
        /// Used by the <see cref="Transports.LongPollingTransport"/>.
        /// </summary>
        /// <param name="type">Type of the request</param>
        /// <returns>The uri to contact</returns>
        Uri BuildUri(RequestTypes type);

        /// <summary>
        /// Builds the request uri for <see cref="RequestTypes"/> operation, but with the received <see cref="Transports.ITransport"/> implementation.
        /// </summary>
        /// <param name="type">Type of the request</param>
        /// <param name="transport">The transport that requested the uri</param>
        /// <returns>The uri to contact</returns>
        Uri BuildUri(RequestTypes type, BestHTTP.SignalR.Transports.TransportBase transport);

        /// <summary>
        /// Returns an HTTPRequest, so an implementation may hand back the same instance after
        /// changing it; callers should use the returned value.
        /// </summary>
        HTTPRequest PrepareRequest(HTTPRequest req, RequestTypes type);

        /// <summary>
        /// This function will parse all response from the server and try to recognize and parse JSONP data.
        /// </summary>
        /// <param name="responseStr">The response string that has to be cheched and parsed.</param>
        /// <returns>Returns the cleaned up JSON string.</returns>
        string ParseResponse(string responseStr);
    }
}
