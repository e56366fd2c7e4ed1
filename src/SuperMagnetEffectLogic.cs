/*
 * Runs a super magnet effect. The bird's magnet switches to super mode on initialization and
 * restart and switches back on expiry. The SuperMagnet component under the bird follows the
 * activation, alarm-end and deactivation phases.
 */
using UnityEngine;
using cTween;

internal class SuperMagnetEffectLogic : AbstractEffectLogic {
	public const float DefaultSecondsActive = 5;
	private SuperMagnet superMagnet;

	public SuperMagnetEffectLogic(float secondsActive) : base(secondsActive, 0.7f, 2f, 0.7f) {}

	protected override void Initialized() {
		this.superMagnet = bird.transform.Find("SuperMagnet").GetComponent<SuperMagnet>();
		this.superMagnet.Enable();
		this.bird.magnet.EnableSuperMagnet();
	}

	protected override void Restarted() {
		this.superMagnet.Enable();
		this.bird.magnet.EnableSuperMagnet();
	}

	protected override void Activating(float alpha) {
		this.superMagnet.Activating(alpha);
	}

	protected override void Activated() {
	}

	protected override void Alarm(float alpha) {
	}

	protected override void AlarmEnded() {
		this.superMagnet.AlarmEnded();
	}

	protected override void Deactivating(float alpha) {
		this.superMagnet.Deactivating(alpha);
	}

	protected override void Expired() {
		this.superMagnet.Expired();
		this.bird.magnet.DisableSuperMagnet();
	}
}
