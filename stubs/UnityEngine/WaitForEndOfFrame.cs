// Stand-in for UnityEngine.WaitForEndOfFrame (the engine is not available here): a coroutine wait until the end of the current frame.
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
