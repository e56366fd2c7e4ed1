/*
 * Sets up the stunt level restart button each time it is enabled: it shows how many restarts
 * remain, or a wings icon when none are left. Both are hidden on endless levels or when lives are
 * not consumed. Clicking lowers the shown count by one and resets the dialogs.
 */
using JetBrains.Annotations;
using UnityEngine;

public class StuntLevelRestartButton : MonoBehaviour
{
    public UISprite wingsIcon;
	public UILabel counterLabel;
	private int count;

	[UsedImplicitly]
	private void OnEnable()
	{
		if (SingletonManager.LevelManager.currentLevel.levelParameters.levelType == LevelType.Endless || !SingletonManager.Progress.ShouldConsumeLives()) {
			wingsIcon.gameObject.SetActive(false);
			counterLabel.gameObject.SetActive(false);
			return;
		}
		count = SingletonManager.StateManager.SessionParameters.stuntRestartsRemainingCount;
		// With restarts remaining the number is shown; at 0 or below, the wings icon replaces it.
		wingsIcon.gameObject.SetActive(count <= 0);
		counterLabel.gameObject.SetActive(count > 0);
		counterLabel.text = count.ToString();
		EventDelegate.Add(gameObject.GetComponentInChildren<UIButton>().onClick, ButtonClicked);
	}

	private void ButtonClicked()
	{
		// Only the label changes here; count itself keeps its value until the next OnEnable reads
		// the session again.
		counterLabel.text = (count-1).ToString();
		SingletonManager.StateManager.MenuManager.dialogs.InstantReset();
	}
}
