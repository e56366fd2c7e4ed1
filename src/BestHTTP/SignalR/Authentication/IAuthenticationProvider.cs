namespace BestHTTP.SignalR.Authentication
{
    /// <summary>
    /// Low level implementation interface for custom authentication of the SignalR connection. If you
    /// use <see cref="BestHTTP.SignalR.Authentication.IAuthenticationProvider"/> with the built-in
    /// HubConnection then using this interface is recommended.
    /// </summary>
    public interface IAuthenticationProvider
    {
        /// <summary>
        /// StartAuthentication must end by raising exactly one of these two events.
        /// </summary>
        event OnAuthenticationSuccededDelegate OnAuthenticationSucceded;
        event OnAuthenticationFailedDelegate OnAuthenticationFailed;

        bool IsPreAuthRequired { get; }

        /// <summary>
        /// This function is called after a connection is created and before connecting to the remote server.
        /// Custom IAuthenticationProvider must call the OnAuthenticationSucceded callback after a successful
        /// authentication or the OnAuthenticationFailed callback if something goes wrong.
        /// </summary>
        void StartAuthentication();
        /// <summary>
        /// Receives the request together with its RequestTypes value, so the provider can adjust
        /// each kind of request separately.
        /// </summary>
        void PrepareRequest(HTTPRequest request, RequestTypes type);
    }
}
