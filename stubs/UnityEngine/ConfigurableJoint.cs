// Stand-in for UnityEngine.ConfigurableJoint (the engine is not available here): a holder of the slerp drive, written from the game's calls.
namespace UnityEngine
{
    public class ConfigurableJoint : Joint
    {
        public JointDrive slerpDrive { get; set; } = new JointDrive { maximumForce = float.MaxValue };
    }
}
