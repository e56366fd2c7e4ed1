/*
 * Drives a physics ragdoll toward an animated pose: on enable it clones a prefab as an invisible
 * pose source, stripped of its renderer, joints and rigidbodies so only its animation moves it.
 * Each target bone is matched to the clone's bone at the same relative path, and every physics
 * step copies that bone's local rotation into the target joint's rotation helper. BlendToAnim
 * switches the clone's animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class RagdollAnimationDrive : MonoBehaviour
{
	public List<Transform> targetTransforms;

	public Transform meshInPlayer;

	public Transform physicsMeshPrefab;

	public string poseAnim;

	protected string currentAnimationFadeTarget;

	protected Transform meshInstance;

	protected List<Transform> sourceTransforms;

	protected List<ConfigurableJoint> targetConfigurableJoints;

	protected List<ConfigurableJointTargetRotation> targetConfigurableJointTargetRotations;

	public void OnEnable()
	{
		// OnDisable destroys the clone, after which Unity's null check on it fails and a fresh one
		// is built here on the next enable.
		if (!meshInstance)
		{
			meshInstance = Object.Instantiate(physicsMeshPrefab) as Transform;
			meshInstance.gameObject.name += "_PhysicsPose";
			meshInstance.position = Vector3.zero;
			Object.Destroy(meshInstance.GetComponentInChildren<Renderer>());
			foreach (Joint joint in meshInstance.GetComponentsInChildren<Joint>())
			{
				Object.Destroy(joint);
			}
			foreach (Rigidbody body in meshInstance.GetComponentsInChildren<Rigidbody>())
			{
				Object.Destroy(body);
			}
		}
		// These three lists are index-aligned with targetTransforms; FixedUpdate reads the same
		// index from each.
		sourceTransforms = new List<Transform>(targetTransforms.Count);
		targetConfigurableJoints = new List<ConfigurableJoint>(targetTransforms.Count);
		targetConfigurableJointTargetRotations = new List<ConfigurableJointTargetRotation>(targetTransforms.Count);
		foreach (Transform targetTransform in targetTransforms)
		{
			string pathRelativeTo = MiscUtils.GetPathRelativeTo(targetTransform, meshInPlayer, true);
			Transform source = meshInstance.Find(pathRelativeTo);
			sourceTransforms.Add(source);
			targetConfigurableJoints.Add(targetTransform.GetComponent<ConfigurableJoint>());
			targetConfigurableJointTargetRotations.Add(targetTransform.GetComponent<ConfigurableJointTargetRotation>());
		}
		meshInstance.animation.Play(poseAnim);
		currentAnimationFadeTarget = poseAnim;
	}

	public void OnDisable()
	{
		if (meshInstance)
		{
			Object.Destroy(meshInstance.gameObject);
		}
	}

	public void FixedUpdate()
	{
		for (int i = 0; i < targetTransforms.Count; i++)
		{
			Transform target = targetTransforms[i];
			Transform source = sourceTransforms[i];
			ConfigurableJointTargetRotation configurableJointTargetRotation = targetConfigurableJointTargetRotations[i];
			if (configurableJointTargetRotation == null)
			{
				Debug.LogError("ConfigurableJointTargetRotation not defined for " + target);
			}
			configurableJointTargetRotation.SetTargetLocalRotation(source.localRotation);
		}
	}

	internal void BlendToAnim(string animName, float fadeTime)
	{
		// Skipping a repeat request keeps a running cross-fade from restarting toward the same
		// animation.
		if (currentAnimationFadeTarget != animName)
		{
			currentAnimationFadeTarget = animName;
			meshInstance.animation.CrossFade(animName, fadeTime);
		}
	}
}
