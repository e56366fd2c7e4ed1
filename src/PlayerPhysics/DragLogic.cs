/*
 * Applies quadratic drag separately along the forward and sideways axes as accelerations, each
 * opposing its own velocity component, and draws both forces for debugging.
 */
using UnityEngine;

namespace PlayerPhysics
{
    [System.Serializable]
    public class DragLogic : AbstractPhysicsLogic
    {
        public float sidewaysDrag = 0.10f;

        public void Update(Vector3 right, Vector3 up, Vector3 position, Vector3 velocity)
        {
            float fowardVelocity = Vector3.Dot(right, velocity);

            float sidewaysVelocity = Vector3.Dot(up, velocity);

            // Multiplying by the absolute value keeps the sign, so drag always opposes motion: a
            // forward velocity of -4 with drag 0.1 gives +1.6 along right.
            Vector3 dragForce = -fowardVelocity * Mathf.Abs(fowardVelocity) * right * physicsAttributes.drag;

            Vector3 sidewaysDragForce = -sidewaysVelocity * Mathf.Abs(sidewaysVelocity) * up * sidewaysDrag;

            rigidbody.AddForce(dragForce, ForceMode.Acceleration);

            rigidbody.AddForce(sidewaysDragForce, ForceMode.Acceleration);

            DebugUtils.DrawRay(position, dragForce, Color.grey);

            DebugUtils.DrawRay(position, sidewaysDragForce, Color.grey);
        }
    }
}
