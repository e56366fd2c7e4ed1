/*
 * Turns head and tail joints toward a yaw angle by setting ConfigurableJoint target rotations
 * directly. OnEnable disables each ConfigurableJointTargetRotation component and keeps its joint.
 * UpdateHeadLookAt then spreads the angle over the primary and secondary joints of both head and
 * tail.
 */
using UnityEngine;

public class LookAtController : MonoBehaviour
{
	public ConfigurableJointTargetRotation headLookAtPrimary;
	public ConfigurableJointTargetRotation headLookAtSecondary;
	public ConfigurableJointTargetRotation tailLookAtPrimary;
	public ConfigurableJointTargetRotation tailLookAtSecondary;

	private ConfigurableJoint headJointPrimary;
	private ConfigurableJoint headJointSecondary;
	private ConfigurableJoint tailJointPrimary;
	private ConfigurableJoint tailJointSecondary;

	private float currentAngle;

	public void OnEnable()
	{
		InitJoint(headLookAtPrimary, ref headJointPrimary);
		InitJoint(headLookAtSecondary, ref headJointSecondary);
		InitJoint(tailLookAtPrimary, ref tailJointPrimary);
		InitJoint(tailLookAtSecondary, ref tailJointSecondary);
	}

	private static void InitJoint(ConfigurableJointTargetRotation targetRotation, ref ConfigurableJoint joint)
	{
		// A missing target leaves its joint null, and UpdatePartLookAt treats a null joint as
		// absent.
		if (targetRotation == null)
		{
			return;
		}
		targetRotation.enabled = false;
		joint = targetRotation.GetComponent<ConfigurableJoint>();
	}

	public void UpdateHeadLookAt(float angle)
	{
		UpdatePartLookAt(angle, headJointPrimary, headJointSecondary);
		UpdatePartLookAt(angle, tailJointPrimary, tailJointSecondary);
	}

	private static void UpdatePartLookAt(float angle, ConfigurableJoint primaryJoint, ConfigurableJoint secondaryJoint)
	{
		// Two joints split the yaw, so 40° becomes 20° on each; a lone primary takes the full 40°,
		// and a lone secondary is not moved.
		if (primaryJoint != null && secondaryJoint != null)
		{
			primaryJoint.SetTargetRotationLocal(Quaternion.Euler(0f, angle/2f, 0));
			secondaryJoint.SetTargetRotationLocal(Quaternion.Euler(0f, angle/2f, 0));
		}
		else if (primaryJoint != null)
		{
			primaryJoint.SetTargetRotationLocal(Quaternion.Euler(0f, angle, 0));
		}
	}
}
