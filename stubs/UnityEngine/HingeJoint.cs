// Stand-in for UnityEngine.HingeJoint (the engine is not available here): the game only finds and destroys it.
namespace UnityEngine
{
    public class HingeJoint : Joint
    {
    }
}
