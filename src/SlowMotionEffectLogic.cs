/*
 * Slows the game to a third of normal speed while the effect runs. The effect counts its own
 * duration in real time, so the slowed time scale does not stretch it. Initialization raises a
 * collection event, enables the SlowMotion component under the bird and tells the messenger that
 * slow motion started; Expired undoes these.
 */
using UnityEngine;
using cTween;
using State;

internal class SlowMotionEffectLogic : AbstractEffectLogic {
	public const float DefaultSecondsActive = 8;
	public const float TimeScale = 0.33f;

	private const float SecondsToSlowDown = 0.2f;
	private const float SecondsToSpeedUp = 2f;

	private SlowMotion slowMotion;

	public SlowMotionEffectLogic(float duration) : base(duration, 0.7f, 2f, 0.7f) {
		this.useRealTime = true;
	}

	protected override void Initialized() {
		SingletonManager.StateManager.TriggerEvent(new ValueEvent<EffectType>(GameEventType.CollectEffect, EffectType.Boost));
		this.slowMotion = bird.transform.Find("SlowMotion").GetComponent<SlowMotion>();
		this.slowMotion.Enable();
		messenger.SlowMotionStarted();

		SingletonManager.TimeManager.ShiftTime(TimeScale, SecondsToSlowDown, null);
	}

	protected override void Restarted() {
		SingletonManager.StateManager.TriggerEvent(new ValueEvent<EffectType>(GameEventType.CollectEffect, EffectType.Boost));
	}

	protected override void Activating(float alpha) {
		this.slowMotion.Activating(alpha);
	}

	protected override void Activated() {
	}

	protected override void Alarm(float alpha) {
	}

	protected override void AlarmEnded() {
		this.slowMotion.AlarmEnded();
	}

	protected override void Deactivating(float alpha) {
		this.slowMotion.Deactivating(alpha);
	}

	protected override void Expired() {
		messenger.SlowMotionEnded();
		// Normal speed is eased back over two seconds only when no collision has been recorded;
		// otherwise the current time scale is left unchanged.
		if (!SingletonManager.StateManager.Collided) {
			SingletonManager.TimeManager.ShiftTime(1.0f, SecondsToSpeedUp, null);
		}
		this.slowMotion.Expired();
	}

	/// <summary>
	/// Sets one pitch on the Gameplay and Ambient buses and on the bird's own sounds.
	/// </summary>
	private void ChangeAudioPitch(float pitch) {
		DarkTonic.MasterAudio.MasterAudio.ChangeBusPitch("Gameplay", pitch);
		DarkTonic.MasterAudio.MasterAudio.ChangeBusPitch("Ambient", pitch);
		bird.GetComponent<BirdSounds>().ChangePitch(pitch);
	}
}
