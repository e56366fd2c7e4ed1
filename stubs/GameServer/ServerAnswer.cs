// Part of the game server stand-in (no counterpart in the game): one answer of LocalGameServer, an HTTP status and a
// JSON body; an error's body is {"error": text}.
namespace Connection
{
    internal class ServerAnswer
    {
        public const int Ok = 200;
        public const int BadRequest = 400;
        public const int Unauthorized = 401;
        public const int NotFound = 404;
        public const int Conflict = 409;
        public const int InternalError = 500;

        public readonly int status;
        public readonly JSONObject body;

        public ServerAnswer(int status, JSONObject body)
        {
            this.status = status;
            this.body = body ?? new JSONObject(JSONObject.Type.OBJECT);
        }

        public bool IsOk
        {
            get { return status == Ok; }
        }

        public string Error
        {
            get { return body.GetField("error").str ?? "HTTP status " + status; }
        }

        public static ServerAnswer Success(JSONObject body)
        {
            return new ServerAnswer(Ok, body);
        }

        public static ServerAnswer Failure(int status, string error)
        {
            var body = new JSONObject(JSONObject.Type.OBJECT);
            body.AddField("error", error);
            return new ServerAnswer(status, body);
        }
    }
}
