/*
 * Stiffens a ConfigurableJoint's slerp drive during slow motion. It listens to the Messenger's
 * static slow motion events, multiplies force and spring by 10 when slow motion starts, and
 * restores them when it ends.
 */
using UnityEngine;

class SlowMotionJointMuscleStrenghtener : MonoBehaviour {
	float maximumForce;
	float positionSpring;
	float positionDamper;

	ConfigurableJoint configurableJoint;

	/// <summary>
	/// Caches the drive values once, so each multiplier is applied to the original values instead
	/// of compounding.
	/// </summary>
	public void Start() {
		configurableJoint = GetComponent<ConfigurableJoint>();
		var drive = configurableJoint.slerpDrive;
		maximumForce = drive.maximumForce;
		positionSpring = drive.positionSpring;
		positionDamper = drive.positionDamper;
	}

	public void OnEnable() {
		State.Messenger.slowMotionStarted += OnSlowMotionStarted;
		State.Messenger.slowMotionEnded += OnSlowMotionEnded;
	}

	public void OnDisable() {
		State.Messenger.slowMotionStarted -= OnSlowMotionStarted;
		State.Messenger.slowMotionEnded -= OnSlowMotionEnded;
	}

	private void OnSlowMotionEnded() {
		UpdateSlerpDrive(1);
	}

	private void OnSlowMotionStarted() {
		UpdateSlerpDrive(10);
	}

	private void UpdateSlerpDrive(int multiplier) {
		var drive = configurableJoint.slerpDrive;
		drive.maximumForce = maximumForce * multiplier;
		drive.positionSpring = positionSpring * multiplier;
		configurableJoint.slerpDrive = drive;
	}
}
