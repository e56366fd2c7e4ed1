// Stand-in for UnityEngine.AsyncOperation (the engine is not available here): the progress of a level load (done at the end of the frame it was started in) or of an unload (done at once).
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }
}
