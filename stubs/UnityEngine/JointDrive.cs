// Stand-in for UnityEngine.JointDrive and JointDriveMode (the engine is not available here): plain data, written from the game's calls.
namespace UnityEngine
{
    public enum JointDriveMode
    {
        None = 0,
        Position = 1
    }

    public struct JointDrive
    {
        public JointDriveMode mode { get; set; }
        public float positionSpring { get; set; }
        public float positionDamper { get; set; }
        public float maximumForce { get; set; }
    }
}
