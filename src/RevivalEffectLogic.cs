/*
 * Puts a revival flame on the bird. Initialization only looks up the Flame and FlameShield
 * children. The flame is switched on when activation completes or on restart, and completing
 * activation also raises a CollectEnergy event worth 1.
 */
using UnityEngine;
using cTween;
using State;

internal class RevivalEffectLogic : AbstractEffectLogic {
	public const float DefaultSecondsActive = 2;

	private Flame flameParticles;
	private RevivalFlame flameEffect;

	/// <summary>
	/// There is no alarm phase, and deactivation takes the last 0.25 seconds.
	/// </summary>
	public RevivalEffectLogic(float duration, float activationTime) : base(duration, activationTime, 0, 0.25f) {}

	protected override void Initialized() {
		this.flameParticles = bird.transform.Find("Flame").GetComponent<Flame>();
		this.flameEffect = bird.transform.Find("FlameShield").GetComponent<RevivalFlame>();
	}

	protected override void Restarted() {
		flameParticles.SetRevival(true);
		this.flameEffect.Enable();
	}

	protected override void Activating(float alpha) {}

	protected override void Activated() {
		this.flameParticles.SetRevival(true);
		this.flameEffect.Enable();
		SingletonManager.StateManager.TriggerEvent(new ValueEvent<float>(GameEventType.CollectEnergy, 1));
	}

	protected override void Alarm(float alpha) {}

	protected override void AlarmEnded() {}

	protected override void Deactivating(float alpha) {
		flameEffect.Deactivating(alpha);
	}

	protected override void Expired() {
		this.flameParticles.SetRevival(false);
		this.flameEffect.Expired();
	}

	/// <summary>
	/// Blocks collisions for the whole life of the effect, including activation.
	/// </summary>
	public override bool PreventCollision() {
		return true;
	}
}
