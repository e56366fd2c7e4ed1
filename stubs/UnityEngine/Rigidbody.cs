// Stand-in for UnityEngine.Rigidbody and ForceMode (the engine is not available here): a holder of the body's state, written from the game's calls; forces change the velocities at the next Physics.Simulate step.
namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    public class Rigidbody : Component
    {
        private Vector3 linearPerSecond, linearNow, angularPerSecond, angularNow;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float angularDrag { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;
        public int solverIterationCount { get; set; } = 6;
        public RigidbodyConstraints constraints { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            Accumulate(force, mode, ref linearPerSecond, ref linearNow);
        }

        // Without an inertia tensor, Force and Impulse torques are divided by the mass.
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            Accumulate(new Vector3(x, y, z), mode, ref angularPerSecond, ref angularNow);
        }

        private void Accumulate(Vector3 v, ForceMode mode, ref Vector3 perSecond, ref Vector3 now)
        {
            switch (mode)
            {
                case ForceMode.Force: perSecond += v / mass; break;
                case ForceMode.Acceleration: perSecond += v; break;
                case ForceMode.Impulse: now += v / mass; break;
                default: now += v; break;
            }
        }

        internal void ApplyForces(float dt)
        {
            velocity += linearPerSecond * dt + linearNow;
            angularVelocity += angularPerSecond * dt + angularNow;
            linearPerSecond = linearNow = angularPerSecond = angularNow = Vector3.zero;
        }
    }
}
