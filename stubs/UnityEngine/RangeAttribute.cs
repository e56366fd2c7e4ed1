// Stand-in for UnityEngine.RangeAttribute (the engine is not available here): an inspector hint for a value's bounds; `[Range(a, b)]` binds here even beside the game's own Range class.
namespace UnityEngine
{
    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}
