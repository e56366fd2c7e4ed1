/*
 * Has the same shape as SocketIOCallback: the socket, the packet and a params argument array.
 */
namespace BestHTTP.SocketIO.Events
{
    public delegate void SocketIOAckCallback(Socket socket, Packet packet, params object[] args);
}
