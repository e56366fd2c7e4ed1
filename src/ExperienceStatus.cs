/*
 * Popup showing the current level and XP progress. It fades in when activated, and on close fades
 * out and then deactivates itself.
 */
using JetBrains.Annotations;
using UnityEngine;

public class ExperienceStatus : MonoBehaviour
{
	public UILabel statusTitleLabel;
	public UILabel statusNumberLabel;
	public UIPanel panel;

	private float targetAlpha;

	[UsedImplicitly] void OnEnable()
	{
		panel.alpha = 0;
		targetAlpha = 1;

		var currentProgress = SingletonManager.Progress;
		statusTitleLabel.GetComponent<TextHandler>().Key = new TextKey("progress.xpstatus.title", currentProgress.GetCurrentLevel().ToString());
		statusNumberLabel.text = string.Format("{0} / {1}", currentProgress.GetExperienceGainedOnCurrentLevel(), currentProgress.GetTotalExperienceForCurrentLevel());
	}

	[UsedImplicitly] void Update()
	{
		// At 4 alpha per second a full fade takes 0.25 s.
		panel.alpha = Mathf.MoveTowards(panel.alpha, targetAlpha, RealTime.deltaTime*4);
		if (panel.alpha <= 0f)
		{
			gameObject.SetActive(false);
		}
	}

	public void OnPress()
	{
		Enable(false);
	}

	public void Enable(bool enable)
	{
		if (enable)
		{
			gameObject.SetActive(true);
			GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.UI, "OpenXPStatus");
		}
		else
		{
			// Closing only sets the target; Update deactivates the object once alpha reaches 0.
			targetAlpha = 0;
		}
	}
}
