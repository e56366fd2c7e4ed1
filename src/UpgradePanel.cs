/*
 * Shows each attribute's upgrade level for the session's bird type, in the label whose index is
 * the attribute's enum value. It fills every label when enabled and one label after each upgrade.
 * The first upgrade after enabling completes the first-upgrade tutorial, unless that tutorial was
 * already completed.
 */
using System;
using UnityEngine;

// The upgrade screen of the bird being played: shows the level of each attribute and runs the first-upgrade tutorial.
public class UpgradePanel : MonoBehaviour
{
	public UILabel[] attributeLevelLabels = new UILabel[0];
	public bool upgradeTutorialStarted;

	void OnEnable()
	{
		// Enabling before the singletons exist shows nothing, since the levels and tutorial state
		// come from them.
		if (!SingletonManager.Initialized)
			return;
		upgradeTutorialStarted = !SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.FirstUpgrade);
		foreach (BirdAttribute attribute in Enum.GetValues(typeof(BirdAttribute)))
			ShowLevel(attribute);
	}

	public void SkillUpgraded(BirdAttribute attribute)
	{
		ShowLevel(attribute);
		if (upgradeTutorialStarted)
		{
			upgradeTutorialStarted = false;
			SingletonManager.TutorialManager.CompleteTutorial(TutorialType.FirstUpgrade);
		}
	}

	private void ShowLevel(BirdAttribute attribute)
	{
		int index = (int)attribute;
		// An attribute whose value falls past the end of the array has no label and is skipped.
		if (index < attributeLevelLabels.Length)
			attributeLevelLabels[index].text = SingletonManager.Progress.GetUpgradeLevel(SingletonManager.StateManager.SessionParameters.birdType, attribute).ToString();
	}
}
