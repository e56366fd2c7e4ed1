/*
 * Slows forward motion when the brake is pressed and the higher of live and saved throttle is at
 * most 0.90, and flags whether braking force was applied.
 */
using UnityEngine;

namespace PlayerPhysics
{
    [System.Serializable]
    public class BrakingLogic : AbstractPhysicsLogic
    {
        private const float brakingLimit = 0.90f;

        private const float minimumSpeedDifference = 2.0f;

        public bool braking = false;

        public float brakingForce = 0.05f;

        public void Update(
            Vector3 right, Vector3 velocity, float forceMultiplier, float savedThrottle, bool pressed)
        {
            // Cleared on every call so the flag covers only this update.
            braking = false;

            float throttle = Mathf.Max(forceMultiplier, savedThrottle);

            if (!pressed || throttle > brakingLimit)
            {
                return;
            }

            Brake(right, velocity, throttle);
        }

        private void Brake(Vector3 right, Vector3 velocity, float targetThrottle)
        {
            float fowardVelocity = Vector3.Dot(right, velocity);

            float targetSpeed = TargetSpeed(right, targetThrottle);

            // Brakes only when forward speed exceeds the target by more than 2; a target of 10
            // needs a forward speed above 12.
            if (fowardVelocity > targetSpeed + minimumSpeedDifference)
            {
                rigidbody.AddForce(-right * fowardVelocity * fowardVelocity * brakingForce, ForceMode.Acceleration);

                braking = true;
            }
        }
    }
}
