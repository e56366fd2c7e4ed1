/*
 * A single global loading bar, controlled through static methods on the most recently awakened
 * instance, which persists across scene loads. Its width is 300 times a lerp between scaleStart
 * and scaleEnd by progress, so a caller can map a sub-task into part of the bar.
 */
using UnityEngine;

public class LoadingIndicator : MonoBehaviour
{
	private static LoadingIndicator instance;

	public UISprite indicator;

	public float scaleStart;

	public float scaleEnd = 1f;

	private void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
		ShowOnStartup();
	}

	public static void Show()
	{
		Show(false);
	}

	public static void ShowOnStartup()
	{
		Show(true);
	}

	private static void Show(bool immediately)
	{
		// Does nothing while the bar is already active, so an ongoing fade and the current
		// progress are kept.
		if (instance != null && !instance.gameObject.activeSelf)
		{
			instance.gameObject.SetActive(true);
			if (immediately)
			{
				// At startup the indicator is fully opaque at once; otherwise it fades in with its
				// TweenAlpha.
				instance.indicator.alpha = 1f;
			}
			else
			{
				var tween = instance.indicator.GetComponent<TweenAlpha>();
				tween.ResetToBeginning();
				tween.PlayForward();
			}
			ResetScale();
			SetProgress(0f);
		}
	}

	public static void Hide()
	{
		if (instance != null)
		{
			instance.gameObject.SetActive(false);
		}
	}

	public static void SetScale(float start, float end)
	{
		if (instance != null)
		{
			instance.scaleStart = start;
			instance.scaleEnd = end;
		}
	}

	public static void ResetScale()
	{
		if (instance != null)
		{
			instance.scaleStart = 0f;
			instance.scaleEnd = 1f;
		}
	}

	public static void SetProgress(float p)
	{
		if (instance != null)
		{
			// For example, a scale of 0.5 to 1 at progress 0.5 gives a lerp of 0.75 and a width of
			// 225.
			instance.indicator.width = Mathf.RoundToInt(300f * Mathf.Lerp(instance.scaleStart, instance.scaleEnd, p));
		}
	}
}
