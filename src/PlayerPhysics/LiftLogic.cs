using UnityEngine;

namespace PlayerPhysics
{
    // Lift turns the velocity towards the bird's heading: it acts across the velocity and grows with the angle
    // between velocity and heading and with the square of the speed. It is what lets the bird glide and climb.
    [System.Serializable]
    public class LiftLogic : AbstractPhysicsLogic
    {
        public float liftCoefficient = 0.12f;
        public float maximumLift = 60f;
        public LiftDebugger debugger = new LiftDebugger();

        public void Update(Vector3 right, Vector3 up, Vector3 position, Vector3 velocity)
        {
            if (debugger.mode == LiftDebugger.Mode.Simulation)
            {
                right = debugger.direction();
                velocity = debugger.velocity();
            }

            float speed = velocity.magnitude;
            float forwardSpeed = Vector3.Dot(right, velocity);
            if (speed < 0.01f || forwardSpeed <= 0f)
            {
                return;
            }

            // The part of the heading across the velocity: its length is the sine of the angle of attack.
            Vector3 direction = velocity / speed;
            Vector3 across = right - direction * (forwardSpeed / speed);
            Vector3 lift = Vector3.ClampMagnitude(across * (liftCoefficient * speed * speed), maximumLift);

            if (debugger.mode != LiftDebugger.Mode.Off)
            {
                DebugUtils.DrawRay(position, lift, Color.cyan);
            }
            if (debugger.mode != LiftDebugger.Mode.Simulation)
            {
                rigidbody.AddForce(lift, ForceMode.Acceleration);
            }
        }
    }
}
