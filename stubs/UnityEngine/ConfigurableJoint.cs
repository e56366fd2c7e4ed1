// Stand-in for UnityEngine.ConfigurableJoint (the engine is not available here): a holder of the slerp drive and the target rotation, written from the game's calls.
namespace UnityEngine
{
    public class ConfigurableJoint : Joint
    {
        public JointDrive slerpDrive { get; set; } = new JointDrive { maximumForce = float.MaxValue };
        public Vector3 secondaryAxis { get; set; } = Vector3.up;
        public Quaternion targetRotation { get; set; } = Quaternion.identity;
    }
}
