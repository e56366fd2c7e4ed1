/*
 * Runs a timed effect through fixed phases (activating, active, alarm, deactivating, inactive) and
 * calls an abstract hook for each phase, which subclasses implement. Initialize must run before
 * Update, because it sets the bird, the messenger and the countdown. Update then takes frame time
 * off remainingTime and turns that into a 0-to-1 progress value for the current phase. The alarm
 * and deactivation windows both sit at the end of totalTime.
 */
using State;
using UnityEngine;

public abstract class AbstractEffectLogic : IEffectLogic {
	protected enum State {
		Activating,
		Activated,
		EndingAlarm,
		Deactivating,
		Inactive
	}

	protected readonly float totalTime;

	protected float activationDuration;
	protected float alarmDuration;
	protected float deactivationDuration;

	protected bool useRealTime;

	protected float remainingTime;
	public bool expired { get; private set; }
	public float relativeTimeLeft {
		get {
			return remainingTime/totalTime;
		}
	}

	protected Messenger messenger;
	protected Bird bird;

	protected State state;

	public AbstractEffectLogic(float totalTime, float activationDuration = .7f, float alarmDuration = 2f, float deactivationDuration = .7f) {
		this.totalTime = totalTime;
		this.activationDuration = activationDuration;
		this.deactivationDuration = deactivationDuration;
		this.alarmDuration = alarmDuration;
	}

	public void Initialize(Bird bird, Messenger messenger) {
		this.bird = bird;
		this.messenger = messenger;
		this.remainingTime = totalTime;
		this.expired = false;
		this.state = State.Activating;
		Initialized();
	}

	/// <summary>
	/// Refills the timer. Activating and Activated keep their phase. EndingAlarm goes back to
	/// Activated without replaying activation. Inactive and Deactivating start activation again.
	/// </summary>
	public void Restart() {
		this.remainingTime = totalTime;
		this.expired = false;
		switch (state) {
			case State.Inactive:
				this.state = State.Activating;
				break;
			case State.EndingAlarm:
				this.state = State.Activated;
				break;
			case State.Deactivating:
				this.state = State.Activating;
				break;
		}
		Restarted();
	}

	public virtual void Update() {
		remainingTime -= useRealTime ? RealTime.deltaTime : Time.deltaTime;

		switch (state) {
			case State.Activating:
				// Elapsed time over activationDuration, capped at 1. With totalTime 7,
				// remainingTime 6.65 and a duration of 0.7, this gives 0.35/0.7 = 0.5. A zero
				// duration finishes activation on the first Update.
				var activationAlpha = activationDuration <= 0 ? 1 : Mathf.Min(1, (totalTime - remainingTime) / activationDuration);
				Activating(activationAlpha);
				if (activationAlpha >= 1) {
					Activated();
					state = State.Activated;
				}
				break;
			case State.Activated:
				// With an alarm of 2 and a deactivation of 0.7, the alarm starts at 2.7 seconds
				// left.
				if (remainingTime <= deactivationDuration + alarmDuration) {
					state = State.EndingAlarm;
				}
				break;
			case State.EndingAlarm:
				// Rises as remainingTime falls from alarm plus deactivation down to deactivation.
				// With 1.7 left, deactivation 0.7 and alarm 2, this gives 1 - 1/2 = 0.5.
				var alarmAlpha = alarmDuration <= 0 ? 1 : 1 - Mathf.Max(0, remainingTime - deactivationDuration) / alarmDuration;
				Alarm(alarmAlpha);
				if (alarmAlpha >= 1) {
					AlarmEnded();
					state = State.Deactivating;
				}
				break;
			case State.Deactivating:
				// Reaches 1 when remainingTime hits zero; the Max keeps the value at 1 once time
				// goes negative.
				var deactivationAlpha = deactivationDuration <= 0 ? 1 : 1 - Mathf.Max(0, remainingTime) / deactivationDuration;
				Deactivating(deactivationAlpha);
				if(deactivationAlpha >= 1) {
					Expired();
					this.expired = true;
					state = State.Inactive;
				}
				break;
		}
	}

	public virtual bool PreventCollision() {
		return false;
	}

	/// <summary>
	/// Ends the effect at once from any phase and skips the remaining phase hooks.
	/// </summary>
	public void OnCollision() {
		Expired();
		this.expired = true;
		state = State.Inactive;
	}

	protected abstract void Initialized();
	protected abstract void Restarted();
	protected abstract void Activating(float alpha);
	protected abstract void Activated();
	protected abstract void Alarm(float alpha);
	protected abstract void AlarmEnded();
	protected abstract void Deactivating(float alpha);
	protected abstract void Expired();
}
