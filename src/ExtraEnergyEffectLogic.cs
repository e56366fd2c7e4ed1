/*
 * Grants energy as a brief effect. Because activation and alarm take zero time, the first Update
 * reaches Activated and raises a CollectEnergy event worth 0.5. Alarm end and expiry are then
 * passed to the ExtraEnergy component under the bird.
 */
using UnityEngine;
using cTween;
using State;

internal class ExtraEnergyEffectLogic : AbstractEffectLogic {
	private const float SecondsActive = 1.4f;

	private ExtraEnergy extraEnergy;

	public ExtraEnergyEffectLogic() : base(SecondsActive, 0, 0, 0.7f) {}

	protected override void Initialized() {
		this.extraEnergy = bird.transform.Find("ExtraEnergy").GetComponent<ExtraEnergy>();
		this.extraEnergy.Enable();
	}

	protected override void Restarted() {
		this.extraEnergy.Enable();
	}

	protected override void Activating(float alpha) {}

	protected override void Activated() {
		SingletonManager.StateManager.TriggerEvent(new ValueEvent<float>(GameEventType.CollectEnergy, 0.5f));
	}

	protected override void Alarm(float alpha) {}

	protected override void AlarmEnded() {
		this.extraEnergy.AlarmEnded();
	}

	protected override void Deactivating(float alpha) {}

	protected override void Expired() {
		this.extraEnergy.Expired();
	}
}
