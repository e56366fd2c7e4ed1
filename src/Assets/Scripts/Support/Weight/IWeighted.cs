/*
 * Declares a read-only float weight that each weighted item exposes.
 */
namespace Assets.Scripts.Support.Weight
{
    public interface IWeighted
    {
        float Weight { get; }
    }
}
