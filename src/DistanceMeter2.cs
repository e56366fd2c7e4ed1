/*
 * Drives the in-game distance bar: each frame it fills the slider by progress from the previous
 * target to the current one and shows the run's best distance. Messenger events for restart,
 * target reached and new record move the targets, replay the welding effect and queue prompt
 * texts; tutorial and challenge levels skip the target and record reactions. Challenge levels
 * measure to the finish line instead of using tracker targets.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

public class DistanceMeter2 : MonoBehaviour
{
	/// <summary>
	/// Font sizes for the three prompt kinds, also used to prewarm their glyphs.
	/// </summary>
	private const int NextTargetFontSize = 42;
	private const int TargetReachedFontSize = 75;
	private const int NewRecordFontSize = 75;

	private UISlider slider;
	public Color barLow;
	public Color barMid;
	public Color barHi;
	public UILabel labelDistance;
	public UILabel labelNextTargetText;
	public UILabel labelNextTargetNumber;
	public PromptText promptText;
	public DistanceMeterWeldingEffect weldingEffect;
	public DistanceMeterMilestone distanceMeterMilestone;

	private DistanceTracker tracker;
	private float previousTargetDistance;
	private float targetDistance;
	private int lastIntegerDistance;
	private readonly Color nextTargetColor = Color.white;
	private readonly Color targetReachedColor = new Color(1f, 1f, 1f, 0.75f);
	private readonly Color newRecordColor = new Color(1f, 1f, 1f, 0.75f);
	private readonly TextKey stageCompleteKey = new TextKey("gameplay.prompt.stagecomplete");
	private readonly TextKey newRecordKey = new TextKey("gameplay.prompt.newrecord");
	private readonly TextKey nextStageKey = new TextKey("gameplay.prompt.nextstage");
	/// <summary>
	/// True for Stunt and Racing levels, which measure to the finish line and get no stage or
	/// record prompts.
	/// </summary>
	private bool isChallengeLevel;

	
	[UsedImplicitly]
	void Start()
	{
		slider = GetComponent<UISlider>();
		State.Messenger.initializationCompleted += OnRestart;
		State.Messenger.distanceTargetReached += OnDistanceTargetAchieved;
		State.Messenger.newRecordReached += OnNewRecordAchieved;
		tracker = SingletonManager.DistanceTracker;
		InitForNewLevel();
		UpdateNextTargetLabel();
		weldingEffect.Initialize();
		// Invoke finds the method by name, so renaming ShowNextStageText silently stops the
		// prompt.
		Invoke("ShowNextStageText", 2);
	}

	
	[UsedImplicitly]
	private void OnEnable()
	{
		StartCoroutine(PrewarmPromptLabel());
	}

	
	[UsedImplicitly]
	void OnDestroy()
	{
		State.Messenger.initializationCompleted -= OnRestart;
		State.Messenger.distanceTargetReached -= OnDistanceTargetAchieved;
		State.Messenger.newRecordReached -= OnNewRecordAchieved;
	}

	private void OnDistanceTargetAchieved()
	{
		// The tutorial check reads the level identifier, while the challenge check uses the flag
		// set in InitForNewLevel.
		if (SingletonManager.LevelManager.currentLevel.levelParameters.Identifier.levelType == LevelType.Tutorial
		    || isChallengeLevel)
		{
			return;
		}
		// The target just reached becomes the bar's lower end, and the tracker's next target
		// becomes its upper end.
		previousTargetDistance = tracker.TargetDistance;
		targetDistance = tracker.NextTargetDistance;
		UpdateNextTargetLabel();
		weldingEffect.RestartTrail();

		promptText.EnqueueMessage(stageCompleteKey, targetReachedColor, TargetReachedFontSize);
		// delay is a workaround since the new target comes after this event
		Invoke("ShowNextStageText", 0.1f);
	}

	private void OnNewRecordAchieved()
	{
		if (SingletonManager.LevelManager.currentLevel.levelParameters.Identifier.levelType == LevelType.Tutorial
		    || isChallengeLevel)
		{
			return;
		}
		weldingEffect.Activate();

		promptText.EnqueueMessage(newRecordKey, newRecordColor, NewRecordFontSize);
		distanceMeterMilestone.Show(false);
	}

	
	[UsedImplicitly]
	void Update()
	{
		if (SingletonManager.StateManager.paused)
		{
			return;
		}

		// Example: previous 100, target 200 and a best of 150 this run leave 50 over a range of
		// 100, so the bar sits at 1 - 0.5 = 0.5.
		float distanceLeftToCover = targetDistance - tracker.MaxDistanceThisRun;
		float range = targetDistance - previousTargetDistance;
		float indicatorSliderValue = distanceLeftToCover / range;
		float sliderValue = 1f - indicatorSliderValue;

		slider.value = sliderValue;
		int integerDistance = Mathf.RoundToInt(tracker.MaxDistanceThisRun);
		// The label text is rebuilt only when the rounded distance changes, not every frame.
		if (integerDistance != lastIntegerDistance)
		{
			UpdateDistanceLabel(integerDistance);
			lastIntegerDistance = integerDistance;
		}
	}

	private void UpdateDistanceLabel(int integerDistance)
	{
		labelDistance.text = Language.GetFormattedDistance(integerDistance);
	}

	private void UpdateNextTargetLabel()
	{
		// Unity's null check also covers a destroyed label.
		if (labelNextTargetNumber)
		{
			labelNextTargetNumber.GetComponent<TextHandler>().Key =
				new TextKey("quantity.meter", Mathf.RoundToInt(targetDistance).ToString());
		}
	}

	private void OnRestart()
	{
		// Starts the bar again from zero so that it spans 0 up to the first target.
		previousTargetDistance = 0;
		InitForNewLevel();
		UpdateDistanceLabel(0);
		UpdateNextTargetLabel();
		weldingEffect.Disable();
		promptText.Restart();
		Invoke("ShowNextStageText", 2);
	}

	private void InitForNewLevel()
	{
		Generation.LevelInstance currentLevel = SingletonManager.LevelManager.currentLevel;
		// With no level loaded, the previous target and flags are kept.
		if (currentLevel == null)
		{
			return;
		}
		isChallengeLevel = currentLevel.levelParameters.levelType == LevelType.Stunt
		             || currentLevel.levelParameters.levelType == LevelType.Racing;

		// Example: a finish line at x 500 and the player at x 20 give a target of 480.
		var challengeTarget = currentLevel.levelParameters.finishLine.x - currentLevel.levelParameters.playerPosition.x;
		targetDistance = isChallengeLevel ? challengeTarget : tracker.TargetDistance;

		labelNextTargetText.GetComponent<TextHandler>().Key = isChallengeLevel ? new TextKey("gameplay.finish") : new TextKey("gameplay.target");

		distanceMeterMilestone.Show(false);
		// The milestone marker appears only on Endless levels, and only when a best distance above
		// zero is stored for this level.
		if (currentLevel.levelParameters.levelType == LevelType.Endless)
		{
			float otherProfileBestDistance = SingletonManager.Progress.BestDistanceInLevel(currentLevel.levelParameters.Identifier);
			if (otherProfileBestDistance > 0f)
			{
				distanceMeterMilestone.UpdatePosition(otherProfileBestDistance, targetDistance);
				distanceMeterMilestone.Show(true);
			}
		}
	}

	/// <summary>
	/// Requests the prompt glyphs at their rendered sizes one frame apart, spreading the font
	/// texture work over several frames.
	/// </summary>
	private IEnumerator PrewarmPromptLabel()
	{
		var promptLabel = promptText.GetComponent<UILabel>();
		var promptHandler = promptText.GetComponent<TextHandler>();
		DynamicFont promptFont =
			FontManager.GetDynamicFont(FontSubstitutionSettings.GetReplacement(
				promptHandler.fontType, Language.Current));
		var promptStyle = promptLabel.fontStyle;
		yield return null;

		// we prewarm the fonts we use to avoid a hitch the first time we need to use it
		promptFont.RequestCharactersInTexture("0123456789 m)_-" + Language.GetText(nextStageKey),
		                      promptLabel.GetRenderedFontSize(NextTargetFontSize), promptStyle);
		yield return null;
		promptFont.RequestCharactersInTexture(Language.GetText(stageCompleteKey) + ")_-",
		                      promptLabel.GetRenderedFontSize(TargetReachedFontSize), promptStyle);
		yield return null;
		promptFont.RequestCharactersInTexture(Language.GetText(newRecordKey) + ")_-",
		                      promptLabel.GetRenderedFontSize(NewRecordFontSize), promptStyle);
	}

	private void ShowNextStageText()
	{
		// Shown only once the Energy tutorial is complete, and never on challenge levels.
		if (SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.Energy) && !isChallengeLevel)
		{
			promptText.EnqueueMessage(new TextKey("gameplay.prompt.nextstage", targetDistance.ToString()), nextTargetColor,
			                          NextTargetFontSize);
		}
	}
}
