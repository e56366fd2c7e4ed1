/*
 * Handles collisions for one body-part collider. Hits on the Hazard layer are ignored. Other hits
 * may report a game collision and spawn a terrain-hit effect, limited by a cooldown. Messenger
 * events keep an out-of-energy flag, which decides whether a non-fatal part still counts as a
 * crash, and turn the collider off for the length of a teleport. The ragdoll can toggle the
 * collider unless it was already enabled at Start.
 */
using UnityEngine;

public class SimpleBodyPart : MonoBehaviour
{
	// used for preventing multiple hits from spawning a hit effect
	const float slowDeviceCooldown = 0.4f;
	const float normalCooldown = 0.2f;
	public bool ignoreHazards = false;
	private bool outOfEnergy = false;
	private GameObject hitEffect;
	/// <summary>
	/// Static, so one cooldown is shared by every body part; a hit on one part suppresses effects
	/// from all parts until the cooldown passes.
	/// </summary>
	private static float lastHitTime = 0;
	private float cooldown;

	private bool colliderAlwaysEnabled = false;

	public bool fatal = true;

	void OnEnable ()
	{
		State.Messenger.energyUpdated += OnEnergyUpdated;
		State.Messenger.teleportStarted += OnTeleportStart;
		State.Messenger.teleportEnded += OnTeleportEnd;
	}

	void Start ()
	{
		this.hitEffect = SingletonManager.LevelManager.currentLevel.Prefabs.terrainHitEffect;

		State.Messenger.initializationCompleted += () => {
			lastHitTime = 0;
		};

		// Slow CPU or GPU doubles the gap between hit effects, 0.4 s instead of 0.2 s.
		this.cooldown = (PlatformInfo.IsSlowCPU || PlatformInfo.IsSlowGPU) ? slowDeviceCooldown : normalCooldown;

		// check if collider is enabled by default. used for collider-on-ragdoll birds and for the bogan bird
		if (this.GetComponent<Collider>().enabled) {
			this.colliderAlwaysEnabled = true;
		}
	}

	void OnDisable()
	{
		State.Messenger.energyUpdated -= OnEnergyUpdated;
		State.Messenger.teleportStarted -= OnTeleportStart;
		State.Messenger.teleportEnded -= OnTeleportEnd;
	}

	public void OnRagdollUpdated(bool ragdollEnabled)
	{
		// Colliders enabled at Start stay on whether or not the ragdoll is active.
		if (!this.colliderAlwaysEnabled) this.GetComponent<Collider>().enabled = ragdollEnabled;
	}

	void OnCollisionEnter (Collision collision)
	{
		// Skip collisions for Bird Bubbles
		if(!this.enabled)
		{
			return;
		}

		if (SingletonManager.StateManager.Alive || SingletonManager.StateManager.StateId == State.StateId.Finished) {
			if (this.Hazard(collision)) return;

			// A fatal part always reports a collision, and so does any part once energy has run
			// out unless it ignores hazards; otherwise a non-fatal part only shows particles,
			// drawn as a ceiling hit.
			if (fatal || (outOfEnergy && !ignoreHazards)) {
				SingletonManager.StateManager.TriggerEvent (State.GameEventType.Collision);
				// A contact normal pointing downward counts as a ceiling; for example, a normal of
				// (0,-1,0) gives a dot of 1.
				bool isCeiling = Vector3.Dot(Vector3.down, collision.contacts[0].normal) > 0;
				this.GenerateHitParticles(collision, isCeiling);
			} else if(!fatal){
				this.GenerateHitParticles(collision, true);
			}

		}
		else  {
			// Once dead and not finished, hits still make particles but no longer trigger a game
			// event.
			if (this.Hazard(collision)) return;

			bool isCeiling = Vector3.Dot(Vector3.down, collision.contacts[0].normal) > 0;
			this.GenerateHitParticles(collision, isCeiling);
		}
	}

	bool Hazard(Collision collision) {
		return collision.gameObject.layer == LayerMask.NameToLayer("Hazard");
	}

	void GenerateHitParticles(Collision collision, bool isCeiling) {

		// quit if sfx/particles are unsupported
		if (!PlatformInfo.SupportsAlphaParticles) {
			return;
		}

		// Example: with a 0.2 s cooldown and the last effect at 5.0 s, a hit at 5.1 s is skipped.
		if (Time.time - lastHitTime < this.cooldown) {
			return;
		}

		if (this.hitEffect != null) {
			GameObject effectGo = MonoBehaviour.Instantiate(this.hitEffect, Vector3.zero, Quaternion.identity) as GameObject;
			effectGo.transform.parent = SingletonManager.Player.transform;
			effectGo.GetComponent<TerrainHitParticles>().PlayHitEffect(collision.contacts[0].point, isCeiling, collision.relativeVelocity.magnitude);
			lastHitTime = Time.time;
		}
	}
	
	private void OnEnergyUpdated(EnergyUpdateType energyUpdateType)
	{
		// Other energy update types leave the flag as it was.
		if (energyUpdateType == EnergyUpdateType.OutOfEnergy)
		{
			this.outOfEnergy = true;
		}
		if (energyUpdateType == EnergyUpdateType.EnergyRegenerationStarted)
		{
			this.outOfEnergy = false;
		}
	}

	private void OnTeleportStart()
	{
		this.GetComponent<Collider>().enabled = false;
	}

	private void OnTeleportEnd()
	{
		this.GetComponent<Collider>().enabled = true;
	}
}
