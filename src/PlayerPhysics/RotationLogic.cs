using UnityEngine;

namespace PlayerPhysics
{
    // Turns the bird by the steering input: the angular velocity follows input x turning, scaled by the forward
    // speed relative to the top speed (a constant turning circle), and capped by the controller's limit.
    [System.Serializable]
    public class RotationLogic : AbstractPhysicsLogic
    {
        public float responsiveness = 10f;
        public float minimumTurningSpeed = 8f;

        public void Update(Vector3 right, Vector3 velocity, Vector3 normalizedVelocity, float input, float maximumAngularVelocity)
        {
            float speed = Mathf.Max(Vector3.Dot(right, velocity), minimumTurningSpeed);
            float turnRate = physicsAttributes.turning / Mathf.Max(physicsAttributes.topSpeed, 1f);

            // A positive input turns clockwise (negative z).
            float target = Mathf.Clamp(-input * turnRate * speed, -maximumAngularVelocity, maximumAngularVelocity);
            float change = target - rigidbody.angularVelocity.z;
            rigidbody.AddTorque(0f, 0f, change * Mathf.Min(1f, responsiveness * Time.deltaTime), ForceMode.VelocityChange);
        }
    }
}
