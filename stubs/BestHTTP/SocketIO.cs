// Stand-ins for BestHTTP's Socket.IO types (the library is not available here): the types only, named by the delegates in src/BestHTTP/SocketIO.
namespace BestHTTP.SocketIO
{
    public class Socket
    {
    }

    public class Packet
    {
    }
}
