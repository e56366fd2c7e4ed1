using DarkTonic.MasterAudio;
using UnityEngine;

// The bubble that shows an active power on the bird (shield, slow motion, super magnet, teleport, ...). Its effect
// logic drives it: it grows to the size TargetScale() gives while activating, pulses during the ending alarm,
// shrinks while deactivating and hides when the power has expired.
public abstract class AbstractSkillEffect : MonoBehaviour
{
	private const float AlarmPulses = 6f;
	private const float AlarmPulseSize = 0.15f;

	public UITweener[] tweeners = new UITweener[0];
	[SoundGroup]
	public string effectSound;

	protected float targetScale;
	protected bool tweenersStarted;

	protected abstract float TargetScale();

	protected void InitializeAsNeeded()
	{
		targetScale = TargetScale();
	}

	public virtual void Enable()
	{
		InitializeAsNeeded();
		if (!tweenersStarted)
		{
			foreach (UITweener tweener in tweeners)
			{
				tweener.ResetToBeginning();
				tweener.PlayForward();
			}
			MasterAudio.PlaySoundAndForget(effectSound);
		}
		tweenersStarted = true;
		if (gameObject.activeSelf)
		{
			// Restarted while showing: stay at full size.
			transform.localScale = Vector3.one * targetScale;
			return;
		}
		transform.localScale = Vector3.zero;
		gameObject.SetActive(true);
	}

	public virtual void Activating(float alpha)
	{
		transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * targetScale, alpha);
	}

	public virtual void Alarm(float alpha)
	{
		transform.localScale = Vector3.one * (targetScale * (1f + AlarmPulseSize * Mathf.Sin(alpha * AlarmPulses * 2f * Mathf.PI)));
	}

	public virtual void AlarmEnded()
	{
		transform.localScale = Vector3.one * targetScale;
		tweenersStarted = false;
	}

	public virtual void Deactivating(float alpha)
	{
		transform.localScale = Vector3.Lerp(Vector3.one * targetScale, Vector3.zero, alpha);
	}

	public virtual void Expired()
	{
		tweenersStarted = false;
		gameObject.SetActive(false);
	}
}
