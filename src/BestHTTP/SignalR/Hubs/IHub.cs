using BestHTTP.SignalR.Messages;

namespace BestHTTP.SignalR.Hubs
{
    /// <summary>
    /// Contract between a Connection and its hubs: the connection routes calls, incoming messages
    /// and close requests through these members.
    /// </summary>
    public interface IHub
    {
        /// <summary>
        /// Settable, so the connection can be assigned after the hub is created.
        /// </summary>
        Connection Connection { get; set; }

        /// <summary>
        /// Send a message to the remote server.
        /// </summary>
        /// <param name="msg">The message that will be sent to the remote server</param>
        void Call(ClientMessage msg);

        /// <summary>
        /// Returns true if the Hub sent a message with the given id previously.
        /// </summary>
        /// <param name="id">Identifier of the message to check.</param>
        /// <returns></returns>
        bool HasSentMessageId(ulong id);

        ///<summary>
        /// Called by the Connection instance to close this hub.
        ///</summary>
        void Close();

        /// <summary>
        /// Called by the connection if a MethodCallMessage received from the server without
        /// an attached MessageIdentifier (no callback will be called when the server method
        /// successfully invoked.
        /// </summary>
        /// <param name="msg">The MethodCallMessage instance.</param>
        void OnMethod(MethodCallMessage msg);

        /// <summary>
        /// Called when the parent connection receives a message from the server.
        /// </summary>
        /// <param name="msg">The resived message</param>
        void OnMessage(IServerMessage msg);
    }
}
