namespace BestHTTP.SignalR.Authentication
{
    /// <summary>
    /// Callback that will be called after a successfull authentication.
    /// </summary>
    public delegate void OnAuthenticationSuccededDelegate(IAuthenticationProvider provider);
}
