// Stand-in for UnityEngine.Rigidbody and ForceMode (the engine is not available here): a body that Physics moves at each
// fixed step. Forces and torques added since the last step change the velocities as Unity's ForceMode says, with
// gravity (useGravity), drag, angularDrag, maxAngularVelocity and the constraints; then the step moves the transform.
// A kinematic body is moved only by the game. A Rigidbody below another one is not simulated: it moves with its parent
// (the ragdoll's parts follow the bird), and what is added to it is dropped.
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
        // In world space, radians per second, as Unity's.
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 7f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public int solverIterationCount { get; set; } = 6;
        public RigidbodyConstraints constraints { get; set; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            Accumulate(force, mode, ref linearPerSecond, ref linearNow);
        }

        // Without an inertia tensor, Force and Impulse torques are divided by the mass; Acceleration and VelocityChange
        // ignore the mass, as in Unity.
        public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force)
        {
            Accumulate(new Vector3(x, y, z), mode, ref angularPerSecond, ref angularNow);
        }

        private void Accumulate(Vector3 v, ForceMode mode, ref Vector3 perSecond, ref Vector3 now)
        {
            switch (mode)
            {
                case ForceMode.Force: perSecond += v * InverseMass; break;
                case ForceMode.Acceleration: perSecond += v; break;
                case ForceMode.Impulse: now += v * InverseMass; break;
                default: now += v; break;
            }
        }

        internal float InverseMass
        {
            get { return 1f / Mathf.Max(mass, 1e-7f); }
        }

        // The velocities at the start of a step: what was added, gravity, then drag (a share drag * dt of the speed is
        // lost per step), the constraints and the angular speed limit.
        internal void ApplyForces(float dt)
        {
            Vector3 v = velocity + linearPerSecond * dt + linearNow;
            if (useGravity)
                v += Physics.gravity * dt;
            v *= Mathf.Max(0f, 1f - drag * dt);
            Vector3 w = angularVelocity + angularPerSecond * dt + angularNow;
            w *= Mathf.Max(0f, 1f - angularDrag * dt);
            velocity = FreeMotion(v);
            angularVelocity = Vector3.ClampMagnitude(FreeRotation(w), Mathf.Max(0f, maxAngularVelocity));
            ClearForces();
        }

        internal void ClearForces()
        {
            linearPerSecond = linearNow = angularPerSecond = angularNow = Vector3.zero;
        }

        // 1 along each world axis the body may move along, 0 along a frozen one.
        internal Vector3 FreeAxes
        {
            get
            {
                return new Vector3(Frozen(RigidbodyConstraints.FreezePositionX) ? 0f : 1f, Frozen(RigidbodyConstraints.FreezePositionY) ? 0f : 1f,
                    Frozen(RigidbodyConstraints.FreezePositionZ) ? 0f : 1f);
            }
        }

        internal Vector3 FreeMotion(Vector3 v)
        {
            return Vector3.Scale(v, FreeAxes);
        }

        internal Vector3 FreeRotation(Vector3 w)
        {
            return new Vector3(Frozen(RigidbodyConstraints.FreezeRotationX) ? 0f : w.x, Frozen(RigidbodyConstraints.FreezeRotationY) ? 0f : w.y,
                Frozen(RigidbodyConstraints.FreezeRotationZ) ? 0f : w.z);
        }

        private bool Frozen(RigidbodyConstraints flag)
        {
            return (constraints & flag) != 0;
        }
    }
}
