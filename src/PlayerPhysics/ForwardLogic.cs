using UnityEngine;

namespace PlayerPhysics
{
    // Thrust along the heading towards the target speed (throttle, direction and boost), weaker above the level's
    // maximum altitude; flapping costs energy. Records whether the bird glides, flies or climbs.
    [System.Serializable]
    public class ForwardLogic : AbstractPhysicsLogic
    {
        public float acceleration = 1.5f;
        public float altitudeFadeDistance = 20f;
        public float uphillLimit = 0.5f;
        public float idleEnergyFactor = 0.25f;

        public EffortMode effortMode { get; private set; }

        public void Update(Vector3 right, Vector3 position, Vector3 velocity, Vector3 normalizedVelocity, float forceMultiplier, float maximumAltitude)
        {
            float forwardSpeed = Vector3.Dot(right, velocity);
            float targetSpeed = TargetSpeed(right, forceMultiplier);
            if (forceMultiplier <= 0f || forwardSpeed >= targetSpeed)
            {
                effortMode = EffortMode.Gliding;
                return;
            }

            effortMode = right.y > uphillLimit ? EffortMode.Uphill : EffortMode.Flying;

            float thrust = (targetSpeed - forwardSpeed) * acceleration;
            thrust *= 1f - Mathf.Clamp01((position.y - maximumAltitude) / altitudeFadeDistance);
            if (lastEnergyUpdate == EnergyUpdateType.OutOfEnergy)
            {
                thrust *= 0.5f;
            }
            rigidbody.AddForce(right * thrust, ForceMode.Acceleration);

            ConsumeEnergy(forceMultiplier * physicsAttributes.energyDrain * Time.deltaTime);
        }

        // While the bird lies on the ground after a soft collision it still uses some energy.
        public void ConsumeEnergy()
        {
            ConsumeEnergy(idleEnergyFactor * physicsAttributes.energyDrain * Time.deltaTime);
        }
    }
}
