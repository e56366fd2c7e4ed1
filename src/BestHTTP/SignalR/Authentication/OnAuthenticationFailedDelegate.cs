namespace BestHTTP.SignalR.Authentication
{
    /// <summary>
    /// Callback that will be called when an authentication fails.
    /// </summary>
    public delegate void OnAuthenticationFailedDelegate(IAuthenticationProvider provider, string reason);
}
