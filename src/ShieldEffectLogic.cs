/*
 * Passes each phase of a timed shield to the Shield component under the bird. With no deactivation
 * window, the shield expires right after its two-second alarm ends, at the moment the timer runs
 * out.
 */
using cTween;
using UnityEngine;
using DarkTonic.MasterAudio;

public class ShieldEffectLogic : AbstractEffectLogic {
	public const float DefaultSecondsActive = 7;

	private Shield shield;

	public ShieldEffectLogic(float duration) : base(duration, 0.7f, 2f, 0) {}

	protected override void Initialized() {
		this.shield = bird.transform.Find("Shield").GetComponent<Shield>();
		this.shield.Enable();
	}

	protected override void Restarted() {
		this.shield.Enable();
	}

	protected override void Activating(float alpha) {
		shield.Activating(alpha);
	}

	protected override void Activated() {}

	protected override void Alarm(float alpha) {
		shield.Alarm(alpha);
	}

	protected override void AlarmEnded() {
		shield.AlarmEnded();
	}

	protected override void Deactivating(float alpha) {
		this.shield.Deactivating(alpha);
	}

	protected override void Expired() {
		this.shield.Expired();
	}

	/// <summary>
	/// Plays a bounce sound for each blocked collision before reporting the collision as prevented.
	/// </summary>
	public override bool PreventCollision() {
		MasterAudio.PlaySound3DAndForget("BushHazardBounce", SingletonManager.Player.transform, false, 2f, 0.8f, 0f, null);
		return true;
	}
}
