/*
 * Splits bird physics across five logic objects: lift, rotation, forward, drag and braking. Boost,
 * slow motion, energy and attribute changes are passed to each of them, their updates run in a
 * fixed order every physics step, and their energy consumption is summed. Awake builds the list,
 * so it must run before any broadcast, and the five logic fields must already be assigned.
 */
using System.Collections.Generic;
using State;
using UnityEngine;

namespace PlayerPhysics
{
    public class BirdPhysicsController : AbstractPhysicsController
    {
        public LiftLogic liftLogic;
        public RotationLogic rotationLogic;
        public ForwardLogic forwardLogic;
        public DragLogic dragLogic;
        public BrakingLogic brakingLogic;
        private IList<AbstractPhysicsLogic> allLogicObjects;
        private EnergyUpdateType lastEnergyUpdate;
        private float lastForceMultiplier;

        public void Awake()
        {
            allLogicObjects = new List<AbstractPhysicsLogic>
            {
                liftLogic,
                rotationLogic, 
                forwardLogic, 
                dragLogic,
                brakingLogic
            };
        }

        /// <summary>
        /// Zero while braking or gliding; uphill it is the full last force multiplier. Otherwise
        /// the full multiplier applies only against a headwind, else half of it: 0.8 becomes 0.4.
        /// </summary>
        public override float effort
        {
            get
            {
                if (brakingLogic.braking)
                {
                    return 0f;
                }

                switch (forwardLogic.effortMode)
                {
                    case EffortMode.Gliding: 
                        return 0f;
                    case EffortMode.Uphill:
                        return lastForceMultiplier;
                    default:
                        return currentHeadWind != null ? lastForceMultiplier : 0.5f * lastForceMultiplier;
                }
            }
        }

        public override void EnergyUpdated(EnergyUpdateType energyUpdateType)
        {
            lastEnergyUpdate = energyUpdateType;
            foreach (var logic in allLogicObjects)
            {
                logic.EnergyUpdated(energyUpdateType);
            }
        }

        /// <summary>
        /// Each logic object's total is read and reset, so each call returns only the consumption
        /// since the previous call.
        /// </summary>
        public override float CollectEnergyConsumption()
        {
            float energyConsumption = 0f;
            for (int i = 0; i < allLogicObjects.Count; ++i)
            {
                energyConsumption += allLogicObjects[i].CollectEnergyConsumption();
            }
            return energyConsumption;
        }

        public override void EnableSlowMotion(bool enable)
        {
            foreach (var logic in allLogicObjects)
            {
                logic.SlowMotionActivated(enable);
            }
        }

        protected override void AttributesInitialized()
        {
            foreach (var logic in allLogicObjects)
            {
                // Passes the shared rigidbody, so every logic object acts on the same body.
                logic.Initialize(rigidbody, attributes, upwardsSpeedRatio);
            }
        }

        protected override void BoostUpdated(bool active)
        {
            foreach (var logic in allLogicObjects)
            {
                logic.BoostActivated(active);
            }
        }

        protected override void UpdatePhysics(bool alive, Vector3 position, Vector3 right, Vector3 up, Vector3 velocity, Vector3 normalizedVelocity, float maximumAngularVelocity, float input, float forceMultiplier, bool pressed, float savedThrottle)
        {
            // A heart attack stops all logic unless boost is active.
            bool mustFall = lastEnergyUpdate == EnergyUpdateType.HeartAttack && !boostActive;
            bool softDeath = SingletonManager.StateManager.gameSession.groundCollisionState == GameSession.GroundCollisionState.SoftDeath;

            if (!alive || mustFall || softDeath)
            {
                if (softDeath)
                {
                    forwardLogic.ConsumeEnergy();
                }
                return;
            }

            // Recorded only on live steps, so effort reflects the last step that actually ran.
            lastForceMultiplier = forceMultiplier;

            // The five logic objects update one after another in this order on every live step.
            liftLogic.Update(right, up, position, velocity);
            rotationLogic.Update(right, velocity, normalizedVelocity, input, maximumAngularVelocity);
            forwardLogic.Update(right, position, velocity, normalizedVelocity, forceMultiplier, maximumAltitude);
            dragLogic.Update(right, up, position, velocity);
            brakingLogic.Update(right, velocity, forceMultiplier, savedThrottle, pressed);
        }
    }
}
