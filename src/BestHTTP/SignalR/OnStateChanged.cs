using BestHTTP.Extensions;

namespace BestHTTP.SignalR
{
    /// <summary>
    /// Called everytime the connection changes into a new state.
    /// </summary>
    public delegate void OnStateChanged(Connection connection, SignalR.ConnectionStates oldState, SignalR.ConnectionStates newState);
}
