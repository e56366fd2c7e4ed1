/*
 * Initialize gives the physics logic a Rigidbody, its PhysicsAttributes and an upwards speed
 * ratio.
 */
using UnityEngine;

namespace PlayerPhysics
{
	internal interface IPhysicsLogic
	{
		void Initialize(Rigidbody rigidbody, PhysicsAttributes physicsAttributes, float upwardsSpeedRatio);
	}
}
