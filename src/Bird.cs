using PlayerPhysics;
using State;
using UnityEngine;

// The player's bird: the component at the root of a bird prefab. It ties the flight controller, magnet, ragdoll,
// sounds and arrow together, applies the bird's upgrades and reacts to the game's collisions.
public class Bird : MonoBehaviour
{
	public BirdType type;
	public BirdUpgradeParameters upgradeParameters;
	public float boundingSphereRadius = 2f;
	public float shieldSphereAdjustment = 1f;
	public float preferredTimeScale = 1f;
	public float hazardConfusionSeconds = 1f;
	public float groundRecoverySeconds = 0.75f;
	// Flown distance at which the time left after running out of energy is the shortest.
	public float heartAttackDistance = 1000f;
	public ControlsArrow controlsArrow;
	public Magnet magnet;
	public UILabel playerNameLabel;

	private SimpleRagdoll ragdoll;

	public AbstractPhysicsController physicsController { get; private set; }

	public bool fatallyCollided { get; private set; }

	public float PreferredTimeScale
	{
		get { return preferredTimeScale; }
	}

	public float RealDistance
	{
		get { return transform.position.x - SingletonManager.LevelManager.currentLevel.levelParameters.playerPosition.x; }
	}

	public EffectType speciality
	{
		get
		{
			SpecialSkillInfo skill = ConfigurationManager.SpecialSkillParameters.GetBirdSpecialSkillParams(type);
			return skill != null ? skill.specialSkill : EffectType.None;
		}
	}

	// Charges of the special skill per flight: the level of the Speciality upgrade.
	public int specialityLevel
	{
		get { return SingletonManager.Progress.GetUpgradeLevel(type, BirdAttribute.Speciality); }
	}

	private void Awake()
	{
		physicsController = GetComponent<AbstractPhysicsController>();
		ragdoll = GetComponent<SimpleRagdoll>();
		if (magnet == null)
		{
			magnet = GetComponentInChildren<Magnet>();
		}
		if (controlsArrow == null)
		{
			controlsArrow = GetComponentInChildren<ControlsArrow>();
		}
		Messenger.energyUpdated += OnEnergyUpdated;
		Messenger.slowMotionStarted += OnSlowMotionStarted;
		Messenger.slowMotionEnded += OnSlowMotionEnded;
	}

	private void OnDestroy()
	{
		Messenger.energyUpdated -= OnEnergyUpdated;
		Messenger.slowMotionStarted -= OnSlowMotionStarted;
		Messenger.slowMotionEnded -= OnSlowMotionEnded;
	}

	// Sets the flight attributes and the magnet from the bird's upgrade levels; BirdManager calls it on activation.
	public void Initialize()
	{
		PhysicsAttributes attributes = physicsController.attributes;
		if (upgradeParameters != null)
		{
			attributes = new PhysicsAttributes
			{
				topSpeed = upgradeParameters.GetValue(UpgradeParameter.TopSpeed, UpgradeFraction(BirdAttribute.Speed)),
				drag = upgradeParameters.GetValue(UpgradeParameter.Drag, UpgradeFraction(BirdAttribute.Speed)),
				turning = upgradeParameters.GetValue(UpgradeParameter.Rotation, UpgradeFraction(BirdAttribute.Rotation)),
				energyDrain = 1f / Mathf.Max(1f, upgradeParameters.GetValue(UpgradeParameter.EnergyDrainTime, UpgradeFraction(BirdAttribute.Energy)))
			};
			if (magnet != null)
			{
				magnet.radius = upgradeParameters.GetValue(UpgradeParameter.Magnetism, UpgradeFraction(BirdAttribute.Magnetism));
			}
		}
		physicsController.AttributesUpdated(attributes);
	}

	private float UpgradeFraction(BirdAttribute attribute)
	{
		EconomyParameters.BirdEconomyParameters economy = ConfigurationManager.EconomyParameters.GetBirdEconomyParams(type);
		EconomyParameters.IUpgradeableAttribute upgradeable = economy != null ? economy.GetAttributeParams(attribute) : null;
		if (upgradeable == null || upgradeable.GetMaxLevel() <= 0)
		{
			return 0f;
		}
		return Mathf.Clamp01((float)SingletonManager.Progress.GetUpgradeLevel(type, attribute) / upgradeable.GetMaxLevel());
	}

	public bool IsPowerActive(EffectType effect)
	{
		GameSession session = SingletonManager.StateManager.gameSession;
		return session != null && session.IsEffectActive(effect);
	}

	public void Talk(BirdSoundType soundType)
	{
		BirdSounds sounds = GetComponent<BirdSounds>();
		if (sounds != null)
		{
			sounds.Talk(soundType);
		}
	}

	public void DisableBraking(bool disable)
	{
		physicsController.DisableBraking(disable);
	}

	// 1 at the start of the level, up to 2 at heartAttackDistance: the further, the sooner the heart attack.
	public float DistanceBasedEnergyAdjustment()
	{
		return 1f + Mathf.Clamp01(RealDistance / heartAttackDistance);
	}

	// A hazard hit throws the bird and, unless a shield protects it, confuses the steering for a while.
	public void HazardCollision(Vector3 velocityChange)
	{
		rigidbody.AddForce(velocityChange, ForceMode.VelocityChange);
		if (IsPowerActive(EffectType.Shield))
		{
			return;
		}
		physicsController.HazardCollision(1f);
		SingletonManager.StateManager.gameSession.hazardCollisionTimer = hazardConfusionSeconds;
		Talk(BirdSoundType.CloseCall);
	}

	public void RecoveredFromHazardCollision()
	{
		physicsController.StopConfusion();
	}

	public void GroundCollision()
	{
		if (ragdoll != null)
		{
			ragdoll.ActivateRagdoll();
		}
		Talk(BirdSoundType.CloseCall);
	}

	public void RecoveredFromGroundCollision()
	{
		if (ragdoll != null)
		{
			ragdoll.DeactivateRagdoll(groundRecoverySeconds, null);
		}
	}

	public void FatalCollision()
	{
		if (fatallyCollided)
		{
			return;
		}
		fatallyCollided = true;
		if (ragdoll != null)
		{
			ragdoll.ActivateRagdoll();
		}
		physicsController.Collided();
	}

	public void TutorialDeath()
	{
		if (ragdoll != null)
		{
			ragdoll.ActivateRagdoll();
		}
	}

	// After the finish line the controller flies the bird on its own.
	public void OnFinishLineReached()
	{
		physicsController.Finished();
	}

	// True when the bird is below the ground surface (it slipped through it).
	public bool UndergroundBird()
	{
		Vector3 position = transform.position;
		return position.y < SingletonManager.LevelManager.GroundPoint(position).y;
	}

	private void OnEnergyUpdated(EnergyUpdateType energyUpdateType)
	{
		physicsController.EnergyUpdated(energyUpdateType);
	}

	private void OnSlowMotionStarted()
	{
		physicsController.EnableSlowMotion(true);
	}

	private void OnSlowMotionEnded()
	{
		physicsController.EnableSlowMotion(false);
	}
}
