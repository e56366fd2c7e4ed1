/*
 * Error kinds such as UnknownTransport, UnknownSid, BadRequest, Internal and User.
 */
namespace BestHTTP.SocketIO
{
    public enum SocketIOErrors
    {
        UnknownTransport,
        UnknownSid,
        BadHandshakeMethod, 
        BadRequest, 
        Internal,
        User
    }
}
