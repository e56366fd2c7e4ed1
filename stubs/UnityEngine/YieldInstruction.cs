// Stand-in for UnityEngine.YieldInstruction (the engine is not available here): the base of what a coroutine can wait for.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
