/*
 * Shows a scale burst on the meter with child particle tweens and a trail tween; Initialize caches
 * the tweeners and hides both objects, so it must run before Activate.
 */
using UnityEngine;

public class DistanceMeterWeldingEffect : MonoBehaviour
{
	public TweenScale trailTweenScale;

	private UITweener[] particleTweeners;
	private TweenScale tweenScale;

	public void Initialize()
	{
		particleTweeners = GetComponentsInChildren<UITweener>();
		tweenScale = GetComponent<TweenScale>();
		Disable ();
	}

	public void Activate()
	{
		foreach (UITweener particleTweener in particleTweeners)
		{
			particleTweener.ResetToBeginning ();
		}

		// Rewinding to zero replays the burst from the start.
		tweenScale.tweenFactor = 0;
		tweenScale.PlayForward ();
		RestartTrail ();
		trailTweenScale.gameObject.SetActive(true);
		gameObject.SetActive(true);
	}

	public void Disable()
	{
		gameObject.SetActive(false);
		trailTweenScale.gameObject.SetActive(false);
	}

	public void RestartTrail()
	{
		trailTweenScale.tweenFactor = 0;
		trailTweenScale.PlayForward();
	}
}
