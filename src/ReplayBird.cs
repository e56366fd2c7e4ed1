/*
 * Renders a recorded flight as a translucent ghost bird, driven by a replay manager through
 * per-frame setters for time, position, wing blend, head turn and effects. Init must run first: it
 * strips physics, swaps in a shared per-bird-type material, sets up animation states, neck joints
 * and effect children, and records the normal scale that the teleport stretch in SetTime scales
 * from. Effect prefabs and materials are static, loaded once and shared by every ghost.
 */
using System.Collections.Generic;
using UnityEngine;

public class ReplayBird : MonoBehaviour, ReplayManager.IReplayRenderer
{
	private const float MaxHeadTurnPerUpdate = 0.1f;

	private static GameObject deathPrefab;

	private static GameObject boostPrefab;

	private static GameObject boostEnginePrefab;

	private static GameObject energyWarningPrefab;

	private static GameObject trailPrefab;

	private static readonly Dictionary<BirdType, Material> translucentMaterials = new Dictionary<BirdType, Material>();

	private AnimationState flyBumpyState;

	private AnimationState glidingState;

	private Transform neckJointPrimary;

	private Transform neckJointSecondary;

	private Vector3 neckJointPrimaryAngles;

	private Vector3 neckJointSecondaryAngles;

	private float lastTurnFactor;

	private GameObject boostObject;

	private ParticleSystem boostEngineParticles;

	private GameObject energyWarningObject;

	private ReplayBirdName nameLabel;

	private float teleportStartTime = float.NaN;

	private float teleportEndTime;

	private Vector3 normalScale;

	public void SetTime(float time)
	{
		// NaN marks no teleport in progress; once time passes the end, the scale is restored and
		// the marker cleared.
		if (!float.IsNaN(teleportStartTime))
		{
			if (time > teleportEndTime)
			{
				base.transform.localScale = normalScale;
				teleportStartTime = float.NaN;
				return;
			}
			float progress = MathUtils.MapClampedTo01(time, teleportStartTime, teleportEndTime);
			// Worked example: at progress 0.5 the distance from the middle is 0, stretch is 1 and
			// the bird becomes 6 times as long and 0.2 as thick; at 0.25 the distance is 0.5,
			// stretch is 0.5625, giving about 3.81 and 0.55.
			float distanceFromMiddle = Mathf.Abs(0.5f - progress) * 2f;
			float stretch = (1f - distanceFromMiddle * distanceFromMiddle) * (1f - distanceFromMiddle * distanceFromMiddle);
			base.transform.localScale = Vector3.Scale(normalScale, new Vector3(1f + stretch * 5f, 1f - stretch * 0.8f, 1f - stretch * 0.8f));
		}
	}

	public void SetPosition(Vector2 position, float rotation)
	{
		base.transform.localPosition = position;
		// The bird moves in a plane, so only its rotation about the z axis is set.
		base.transform.localEulerAngles = Vector3.forward * rotation;
	}

	public void SetWingFlapFactor(float blendFactor)
	{
		if (!(flyBumpyState == null) && !(glidingState == null))
		{
			flyBumpyState.weight = blendFactor;
			glidingState.weight = 1f - blendFactor;
		}
	}

	public void SetHeadTurnFactor(float turnFactor)
	{
		// The turn moves at most 0.1 per call toward the requested factor: going from 0 toward 1
		// it reaches 0.1, which gives 4.5 degrees.
		float turn = ((!(turnFactor > lastTurnFactor)) ? Mathf.Max(turnFactor, lastTurnFactor - 0.1f) : Mathf.Min(turnFactor, lastTurnFactor + 0.1f));
		lastTurnFactor = turn;
		float angle = turn * 45f;
		if (neckJointPrimary != null && neckJointSecondary != null)
		{
			neckJointPrimary.localEulerAngles = neckJointPrimaryAngles + Vector3.up * angle * 0.5f;
			neckJointSecondary.localEulerAngles = neckJointSecondaryAngles + Vector3.up * angle * 0.5f;
		}
		else if (neckJointPrimary != null)
		{
			neckJointPrimary.localEulerAngles = neckJointPrimaryAngles + Vector3.up * angle;
		}
	}

	public void SetBoostActive(bool isActive)
	{
		// Boost objects are created only on platforms that are not slow, so both may be null.
		if (boostObject != null)
		{
			boostObject.SetActive(isActive);
		}
		if (boostEngineParticles != null)
		{
			boostEngineParticles.enableEmission = isActive;
		}
	}

	public void SetEnergyWarningActive(bool isActive)
	{
		energyWarningObject.SetActive(isActive);
	}

	public void SetTeleportActive(float startTime, float endTime)
	{
		teleportStartTime = startTime;
		teleportEndTime = endTime;
	}

	public void Kill()
	{
		// The death effect is destroyed after one second; the name label is destroyed along with
		// the bird.
		Object.Destroy(Object.Instantiate(deathPrefab, base.transform.localPosition, Quaternion.identity), 1f);
		Object.Destroy(base.gameObject);
		Object.Destroy(nameLabel.gameObject);
	}

	public void Init(BirdType birdType, Transform neckJointPrimary, Transform neckJointSecondary, ReplayBirdName nameLabel)
	{
		MiscUtils.FindChildByName(base.transform, "Armature").gameObject.SetActive(false);
		// Removing the joint and rigidbody keeps physics from moving the ghost, which is
		// positioned only through SetPosition.
		Object.Destroy(base.hingeJoint);
		Object.Destroy(base.rigidbody);
		if (!translucentMaterials.TryGetValue(birdType, out var material))
		{
			// One material per bird type is shared by all ghosts of that type; it takes its
			// texture from the first skinned mesh it is applied to.
			material = new Material(Resources.Load<Material>("ReplayBirdMaterial"));
			translucentMaterials[birdType] = material;
		}
		float bodySize = 0f;
		foreach (SkinnedMeshRenderer skinnedMeshRenderer in GetComponentsInChildren<SkinnedMeshRenderer>())
		{
			if (material.mainTexture == null)
			{
				material.mainTexture = skinnedMeshRenderer.material.mainTexture;
			}
			skinnedMeshRenderer.material = material;
			if (skinnedMeshRenderer.name == "body")
			{
				// bodySize scales the boost effect by 4 and the energy warning by 2; without a
				// renderer named body it stays 0.
				bodySize = skinnedMeshRenderer.bounds.extents.magnitude / 2f;
			}
		}
		foreach (SimpleBodyPart simpleBodyPart in GetComponentsInChildren<SimpleBodyPart>())
		{
			simpleBodyPart.enabled = false;
		}
		flyBumpyState = base.animation["fly_bumpy"];
		glidingState = base.animation["glide"];
		if (flyBumpyState != null && glidingState != null)
		{
			// Both states run at weight 0 so SetWingFlapFactor can blend them by weight alone.
			flyBumpyState.enabled = true;
			flyBumpyState.weight = 0f;
			glidingState.enabled = true;
			glidingState.weight = 0f;
		}
		this.neckJointPrimary = neckJointPrimary;
		this.neckJointSecondary = neckJointSecondary;
		neckJointPrimaryAngles = ((neckJointPrimary != null) ? neckJointPrimary.localEulerAngles : Vector3.zero);
		neckJointSecondaryAngles = ((neckJointSecondary != null) ? neckJointSecondary.localEulerAngles : Vector3.zero);
		lastTurnFactor = 0f;
		if (deathPrefab == null)
		{
			deathPrefab = Resources.Load<GameObject>("Extras/ReplayDeath");
		}
		if (boostPrefab == null)
		{
			boostPrefab = Resources.Load<GameObject>("Extras/ReplayBoost");
		}
		if (boostEnginePrefab == null)
		{
			boostEnginePrefab = Resources.Load<GameObject>("Extras/ReplayBoostEngine");
		}
		if (energyWarningPrefab == null)
		{
			energyWarningPrefab = Resources.Load<GameObject>("Extras/ReplayEnergyWarning");
		}
		if (!PlatformInfo.IsSlowCPU && !PlatformInfo.IsSlowGPU)
		{
			boostObject = (GameObject)Object.Instantiate(boostPrefab, base.transform.position, base.transform.rotation);
			boostObject.transform.parent = base.transform;
			boostObject.transform.localScale = Vector3.one * bodySize * 4f;
			GameObject boostEngine = (GameObject)Object.Instantiate(boostEnginePrefab, base.transform.position, base.transform.rotation);
			boostEngine.transform.parent = base.transform;
			boostEngineParticles = boostEngine.GetComponent<ParticleSystem>();
			if (trailPrefab == null)
			{
				trailPrefab = Resources.Load<GameObject>("Extras/ReplayTrail");
			}
			((GameObject)Object.Instantiate(trailPrefab, base.transform.position, base.transform.rotation)).transform.parent = base.transform;
		}
		SetBoostActive(isActive: false);
		energyWarningObject = (GameObject)Object.Instantiate(energyWarningPrefab, base.transform.position, base.transform.rotation);
		energyWarningObject.transform.parent = base.transform;
		energyWarningObject.transform.localScale = Vector3.one * bodySize * 2f;
		SetEnergyWarningActive(isActive: false);
		// Captured after all setup so teleport stretching works relative to this size.
		normalScale = base.transform.localScale;
		this.nameLabel = nameLabel;
	}
}
