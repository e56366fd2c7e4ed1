/*
 * Triggers every child LightweightFireworks together and invokes one callback when all of them
 * have reported a finished explosion; child scale tweens are reset before each run.
 */
using UnityEngine;
using System;

public class FinalFireworks : MonoBehaviour
{
	private LightweightFireworks[] allFireworks;
	private int finishedCount = 0;
	private Action onFinished;

	public void StartFireworks(Action onFinished)
	{
		// Children are gathered only on the first call, so fireworks added later are not included.
		if (allFireworks == null)
			allFireworks = GetComponentsInChildren<LightweightFireworks>();

		ResetTweeners();

		finishedCount = 0;

		foreach (var fireworks in allFireworks)
			fireworks.Trigger(OnExplosionFinished);

		this.onFinished = onFinished;
	}

	private void OnExplosionFinished()
	{
		finishedCount++;

		if (finishedCount == allFireworks.Length && onFinished != null)
		{
			onFinished();
			// Cleared so that further finish reports cannot fire the callback a second time.
			onFinished = null;
		}
	}

	private void ResetTweeners()
	{
		TweenScale[] tweens = GetComponentsInChildren<TweenScale>();

		foreach (var tween in tweens)
		{
			tween.enabled = false;
			tween.ResetToBeginning();
		}
	}
}
