using UnityEngine;

public static class ConfigurableJointExtensions
{
	// Sets the joint's target so that the body turns by the given rotation from its starting local rotation.
	// The target is expressed in the joint's space (axis, secondary axis) and inverted, as joints expect.
	public static void SetTargetRotationLocal(this ConfigurableJoint joint, Quaternion rotationFromStart)
	{
		Vector3 right = joint.axis;
		Vector3 forward = Vector3.Cross(joint.axis, joint.secondaryAxis).normalized;
		Vector3 up = Vector3.Cross(forward, right).normalized;
		Quaternion jointSpace = Quaternion.LookRotation(forward, up);
		joint.targetRotation = Quaternion.Inverse(jointSpace) * Quaternion.Inverse(rotationFromStart) * jointSpace;
	}
}
