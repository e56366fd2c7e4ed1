// Stand-ins for BestHTTP's request and response (the library is not available here): the types only, named by the delegates in src/BestHTTP.
namespace BestHTTP
{
    public class HTTPRequest
    {
    }

    public class HTTPResponse
    {
    }
}
