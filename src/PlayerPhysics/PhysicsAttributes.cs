/*
 * Serializable tuning values for speed, turning, drag and energy drain.
 */
using System;

namespace PlayerPhysics
{
    [Serializable]
    public class PhysicsAttributes
    {
        public float topSpeed;

        public float turning;

        public float drag;

        public float energyDrain;
    }
}
