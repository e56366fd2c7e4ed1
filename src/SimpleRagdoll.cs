/*
 * Switches a bird between joint-driven and ragdoll physics. ActivateRagdoll turns off the joints'
 * slerp drives, enables extra objects and body-part colliders, and throws the child rigidbodies.
 * It also frees rotation and can lower the mass. DeactivateRagdoll restores the drives,
 * constraints, drag and mass, then eases the rotation upright over a given time. While ragdolling,
 * FixedUpdate caps speed using the velocity recorded before the switch.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SimpleRagdoll : MonoBehaviour
{
	public float randomForceAmount = 1f;
	public float forwardForceAmount = 1f;
 	private float originalAngularDrag;

	public float deathMass = 0.1f;
	public bool deathMassEnabled;
 	private float originalMass;
	
	private bool ragdollMode = false;

	protected Vector3 lastKnownVelocity;

	public List<GameObject> objectsToEnableInRagdoll; 

	void Start()
	{
		this.originalAngularDrag = this.rigidbody.angularDrag;
		this.originalMass = this.rigidbody.mass;
	}

	void FixedUpdate()
	{
		if(!this.ragdollMode){
			this.lastKnownVelocity = this.rigidbody.velocity;
		}
		else {
			// The cap is the larger of 20 and the pre-ragdoll speed; for example, a last speed of
			// 12 caps at 20, and 35 caps at 35.
			this.rigidbody.velocity = Vector3.ClampMagnitude(this.rigidbody.velocity, Mathf.Max(20f, this.lastKnownVelocity.magnitude));
		}
	}
	
	public void ActivateRagdoll()
	{
		// The flag makes repeated calls no-ops, so forces and mass changes apply once per
		// activation.
		if (this.ragdollMode) return;
		this.ragdollMode = true;

		this.SetDriveMode(JointDriveMode.None);
		this.SetBodyPartsEnabled(true);
		this.ApplyRandomForcesToBodyParts();
		// Only Z position stays frozen, so the body may rotate freely on all axes; deactivation
		// freezes X and Y rotation again.
		this.rigidbody.constraints = RigidbodyConstraints.FreezePositionZ;
		this.rigidbody.angularDrag = 0.5f;

		if (this.deathMassEnabled)
			this.rigidbody.mass = this.deathMass;
	}

	public void DeactivateRagdoll(float rotationFixSeconds, float? zTargetDegrees)
	{
		if (!this.ragdollMode) return;
		this.ragdollMode = false;
		
		this.SetDriveMode(JointDriveMode.Position);
		this.SetBodyPartsEnabled(false);
		this.rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionZ;
		this.rigidbody.angularDrag = this.originalAngularDrag;
		this.rigidbody.mass = this.originalMass;

		// With zero seconds the coroutine loop never runs, so the rotation is left as it is.
		this.StartCoroutine(this.FixRotation(rotationFixSeconds, zTargetDegrees));
	}

	IEnumerator FixRotation(float totalTime, float? zTargetDegrees)
	{
		float currentTime = 0;
		while (currentTime < totalTime) {
			currentTime += Time.deltaTime;
			// Alpha reaches 1 at the end, so the last step lands exactly on the target. Each step
			// lerps from the current rotation, so progress compounds. With no target, the current
			// Z is kept and only X and Y tilt is removed.
			float alpha = (currentTime / totalTime);
			float currentZ = this.transform.rotation.eulerAngles.z;
			float zDegrees = zTargetDegrees.HasValue ? zTargetDegrees.Value : currentZ;
			this.transform.rotation = Quaternion.Lerp(this.transform.rotation, Quaternion.Euler(0, 0, zDegrees), alpha); 
			yield return null;
		}
	}

	void ApplyRandomForcesToBodyParts()
	{
		// apply forces to each child rigid body.
		Vector3 playerVelocity = this.rigidbody.velocity;
		Rigidbody[] bodyParts = this.gameObject.GetComponentsInChildren<Rigidbody>();

		// Forward push scales with speed; for example, 10 units per second gives a factor of 1.
		float factor = playerVelocity.magnitude / 10f;
		Vector3 forwardForce = this.transform.right * this.forwardForceAmount * factor;
		
		foreach (Rigidbody rb in bodyParts) {
			// GetComponentsInChildren includes this object's own rigidbody. Each body first
			// matches the parent's velocity, then gets an instant random-direction change plus the
			// forward push.
			rb.velocity = playerVelocity;
			rb.AddForce(UnityEngine.Random.onUnitSphere * this.randomForceAmount + forwardForce, ForceMode.VelocityChange);
		}
	}
	
	void SetBodyPartsEnabled(bool enabled)
	{
		// enable additional items
		if (this.objectsToEnableInRagdoll != null) {
			foreach (GameObject bodyPart in this.objectsToEnableInRagdoll) {
				if (bodyPart) {
					bodyPart.SetActive(enabled);
				}
			}
		}

		// enable the colliders of active body parts
		SimpleBodyPart[] bodyParts = this.GetComponentsInChildren<SimpleBodyPart>();
		foreach (SimpleBodyPart bodyPart in bodyParts) {
			// Body parts whose colliders were enabled at Start ignore this toggle.
			bodyPart.OnRagdollUpdated(enabled);
		}
	}
	
	void SetDriveMode(JointDriveMode driveMode)
	{
		ConfigurableJoint[] allJoints = this.GetComponentsInChildren<ConfigurableJoint>();
		foreach (ConfigurableJoint childJoint in allJoints) {
			// JointDrive is a struct, so it has to be copied, changed and assigned back for the
			// new mode to apply.
			JointDrive jointDrive = childJoint.slerpDrive;
			jointDrive.mode = driveMode;
			childJoint.slerpDrive = jointDrive;
		}
	}	
}
