using System.Collections;
using UnityEngine;

// The pause menu over the gameplay screen: opens with its tweeners; leaving it plays them back, then resumes the game.
public class PausePanel : MonoBehaviour
{
	private bool unpausing;

	void OnEnable()
	{
		unpausing = false;
		foreach (UITweener tweener in GetComponents<UITweener>())
		{
			tweener.tweenFactor = 0f;
			tweener.PlayForward();
		}
	}

	public void Unpause()
	{
		if (unpausing)
			return;
		unpausing = true;
		StartCoroutine(CloseAndResume());
	}

	public void UnpauseImmediately()
	{
		StopAllCoroutines();
		unpausing = false;
	}

	private IEnumerator CloseAndResume()
	{
		UITweener[] tweeners = GetComponents<UITweener>();
		foreach (UITweener tweener in tweeners)
			tweener.PlayReverse();
		foreach (UITweener tweener in tweeners)
			yield return this.WaitWhileScriptActive(tweener);
		SingletonManager.StateManager.TriggerEvent(State.GameEventType.Pause);
	}
}
