using UnityEngine;

// On a ragdoll body part: drives the part's joint towards a local rotation (e.g. the pose of an animated copy),
// measured from the rotation the part had at start.
public class ConfigurableJointTargetRotation : MonoBehaviour
{
	private ConfigurableJoint joint;
	private Quaternion startLocalRotation;

	private void Awake()
	{
		joint = GetComponent<ConfigurableJoint>();
		startLocalRotation = transform.localRotation;
	}

	public void SetTargetLocalRotation(Quaternion targetLocalRotation)
	{
		joint.SetTargetRotationLocal(Quaternion.Inverse(startLocalRotation) * targetLocalRotation);
	}
}
