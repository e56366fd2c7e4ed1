// Stand-ins for BestHTTP's SignalR types (the library is not available here): the types only, named by the interfaces and delegates in src/BestHTTP/SignalR.
// Inside BestHTTP.SignalR the name Connection means this class, not the game's Connection namespace.
namespace BestHTTP.SignalR
{
    public class Connection
    {
    }

    public class NegotiationData
    {
    }
}

namespace BestHTTP.SignalR.Hubs
{
    public class Hub
    {
    }
}

namespace BestHTTP.SignalR.Messages
{
    public class ClientMessage
    {
    }

    public class MethodCallMessage
    {
    }

    public class FailureMessage
    {
    }

    public class ProgressMessage
    {
    }

    public class ResultMessage
    {
    }
}

namespace BestHTTP.SignalR.Transports
{
    public class TransportBase
    {
    }

    public enum TransportStates
    {
    }
}
