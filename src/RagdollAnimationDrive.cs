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
		if (!meshInstance)
		{
			meshInstance = Object.Instantiate(physicsMeshPrefab) as Transform;
			meshInstance.gameObject.name += "_PhysicsPose";
			meshInstance.position = Vector3.zero;
			Renderer componentInChildren = meshInstance.GetComponentInChildren<Renderer>();
			Object.Destroy(componentInChildren);
			Joint[] componentsInChildren = meshInstance.GetComponentsInChildren<Joint>();
			foreach (Joint obj in componentsInChildren)
			{
				Object.Destroy(obj);
			}
			Rigidbody[] componentsInChildren2 = meshInstance.GetComponentsInChildren<Rigidbody>();
			foreach (Rigidbody obj2 in componentsInChildren2)
			{
				Object.Destroy(obj2);
			}
		}
		sourceTransforms = new List<Transform>(targetTransforms.Count);
		targetConfigurableJoints = new List<ConfigurableJoint>(targetTransforms.Count);
		targetConfigurableJointTargetRotations = new List<ConfigurableJointTargetRotation>(targetTransforms.Count);
		foreach (Transform targetTransform in targetTransforms)
		{
			string pathRelativeTo = MiscUtils.GetPathRelativeTo(targetTransform, meshInPlayer, true);
			Transform item = meshInstance.Find(pathRelativeTo);
			sourceTransforms.Add(item);
			targetConfigurableJoints.Add(targetTransform.GetComponent<ConfigurableJoint>());
			targetConfigurableJointTargetRotations.Add(targetTransform.GetComponent<ConfigurableJointTargetRotation>());
		}
		meshInstance.animation.Play(poseAnim);
		currentAnimationFadeTarget = poseAnim;
	}

	public void OnDisable()
	{
		if ((bool)meshInstance)
		{
			Object.Destroy(meshInstance.gameObject);
		}
	}

	public void FixedUpdate()
	{
		for (int i = 0; i < targetTransforms.Count; i++)
		{
			Transform transform = targetTransforms[i];
			Transform transform2 = sourceTransforms[i];
			ConfigurableJointTargetRotation configurableJointTargetRotation = targetConfigurableJointTargetRotations[i];
			if (configurableJointTargetRotation == null)
			{
				Debug.LogError("ConfigurableJointTargetRotation not defined for " + transform);
			}
			configurableJointTargetRotation.SetTargetLocalRotation(transform2.localRotation);
		}
	}

	internal void BlendToAnim(string animName, float fadeTime)
	{
		if (currentAnimationFadeTarget != animName)
		{
			currentAnimationFadeTarget = animName;
			meshInstance.animation.CrossFade(animName, fadeTime);
		}
	}
}
