// Stand-in for UnityEngine.SendMessageOptions (the engine is not available here): whether a message without a receiver is an error.
namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
