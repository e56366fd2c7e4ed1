using System.Collections;
using UnityEngine;

// Coroutine helpers: each Wait* starts a coroutine on the behaviour, for `yield return this.Wait...(...)`.
public static class MonoBehaviourExtensions
{
	// Unity refuses coroutines on inactive objects: then nothing is started and the result is null.
	public static Coroutine StartCoroutineIfActive(this MonoBehaviour behaviour, IEnumerator routine)
	{
		return behaviour.gameObject.activeInHierarchy ? behaviour.StartCoroutine(routine) : null;
	}

	// Waits in real time, so it runs on while the game is paused (time scale 0).
	public static Coroutine WaitForUnscaledSeconds(this MonoBehaviour behaviour, float seconds)
	{
		return behaviour.StartCoroutine(UnscaledWait(seconds));
	}

	// Waits while the script (e.g. a tweener, which disables itself when done) is enabled on an active object.
	public static Coroutine WaitWhileScriptActive(this MonoBehaviour behaviour, Behaviour script)
	{
		return behaviour.StartCoroutine(WhileActive(script));
	}

	public static Coroutine WaitForGameObject(this MonoBehaviour behaviour, GameObject target, bool active)
	{
		return behaviour.StartCoroutine(UntilActive(target, active));
	}

	public static Coroutine WaitForFinishSignal(this MonoBehaviour behaviour, FinishSignal signal)
	{
		return behaviour.StartCoroutine(UntilTriggered(signal));
	}

	private static IEnumerator UnscaledWait(float seconds)
	{
		float elapsed = 0f;
		while (elapsed < seconds)
		{
			yield return null;
			elapsed += Time.unscaledDeltaTime;
		}
	}

	private static IEnumerator WhileActive(Behaviour script)
	{
		while (script != null && script.enabled && script.gameObject.activeInHierarchy)
			yield return null;
	}

	private static IEnumerator UntilActive(GameObject target, bool active)
	{
		while (target != null && target.activeInHierarchy != active)
			yield return null;
	}

	private static IEnumerator UntilTriggered(FinishSignal signal)
	{
		while (signal != null && !signal.Triggered)
			yield return null;
	}
}
