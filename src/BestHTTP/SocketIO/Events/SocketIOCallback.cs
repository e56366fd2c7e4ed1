/*
 * Event callback that takes the socket, the packet and any number of extra arguments.
 */
namespace BestHTTP.SocketIO.Events
{
    public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);
}
