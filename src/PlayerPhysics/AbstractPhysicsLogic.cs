using UnityEngine;

namespace PlayerPhysics
{
    /// <summary>
    /// Base class for one aspect of bird physics. Energy used accumulates until it is collected.
    /// </summary>
    public abstract class AbstractPhysicsLogic : IPhysicsLogic
    {
        protected Rigidbody rigidbody;
        protected PhysicsAttributes physicsAttributes;
        protected bool boostActive;
        protected bool slowMotionActive;
        private float cumulativeEnergyConsumption;
        protected EnergyUpdateType lastEnergyUpdate;
        private float upwardsSpeedRatio;

        /// <summary>
        /// This must run before TargetSpeed, which reads physicsAttributes.
        /// </summary>
        public virtual void Initialize(Rigidbody rigidbody, PhysicsAttributes physicsAttributes, float upwardsSpeedRatio)
        {
            this.rigidbody = rigidbody;
            this.physicsAttributes = physicsAttributes;
            this.upwardsSpeedRatio = upwardsSpeedRatio;
        }

        protected void ConsumeEnergy(float energyConsumption)
        {
            cumulativeEnergyConsumption += energyConsumption;
        }

        /// <summary>
        /// Reads and resets, so each consumption is reported only once.
        /// </summary>
        internal float CollectEnergyConsumption()
        {
            float energyConsumption = cumulativeEnergyConsumption;
            cumulativeEnergyConsumption = 0f;
            return energyConsumption;
        }

        public void SlowMotionActivated(bool active)
        {
            slowMotionActive = active;
        }

        public void BoostActivated(bool active)
        {
            boostActive = active;
        }

        public void EnergyUpdated(EnergyUpdateType energyUpdateType)
        {
            lastEnergyUpdate = energyUpdateType;
        }

        protected float TargetSpeed(Vector3 right, float forceMultiplier)
        {
            // The target speed from the caller is the multitude of attributes, wings, feathers, bird upgrade etc.
            float targetSpeed = physicsAttributes.topSpeed;

            // The target speed is dependant on direction; if we're going upwards, we'll use the
            // configured upwards factor. We also account for downwards speed.
            float directionDependentSpeed = MathUtils.DirectionDependentValue(right, targetSpeed * upwardsSpeedRatio, targetSpeed, targetSpeed, targetSpeed);

            // The target speed is also dependent on user input force and boost state.
            float speedMultiplier = boostActive ? 0.5f + (forceMultiplier * 1.5f) : forceMultiplier;

            // With boost, force 1 gives ×2.0 and force 0 gives ×0.5; with topSpeed 20 flying
            // upward, 20 * 0.415 * 2 = 16.6.
            return directionDependentSpeed * speedMultiplier;
        }
    }
}
