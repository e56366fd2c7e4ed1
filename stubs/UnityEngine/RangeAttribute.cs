// Stand-in for UnityEngine.RangeAttribute (the engine is not available here): an inspector hint that keeps its bounds; `[Range(a, b)]` binds here even beside the game's own Range class.
namespace UnityEngine
{
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
