/*
 * Shows the player's level and a circle filled with progress through that level, both taken from
 * one float holding the whole level plus a fraction. AnimateExperience moves that float linearly
 * from its current value to a target over a given time, with a looping flash and sound until it
 * arrives. Progress syncs and enabling snap it instantly, and clicks toggle the status popup.
 */
using UnityEngine;
using State;

public class ExperienceView : MonoBehaviour
{
	public UILabel levelLabel;
	public FilledQuarterCircle experienceCircle;
	public TweenAlpha flash;

	[SoundGroup] public string newXpAddedSound;
	[SoundGroup] public string flashSound;
	public ExperienceStatus statusWindow;

	bool playingXpSound;

	float targetValue;
	float currentValue;
	float initialValue;
	int currentLevel;

	float timeToReachTarget;
	float animationTime;

	public void Start()
	{
		if (SingletonManager.Progress == null)
		{
			// Fall back on defaults, so the view is not empty when it controller loads but the progress is not ready
			targetValue = 0;
		}
		else
		{
			targetValue = GetNormalisedLevel(SingletonManager.Progress.Experience);
		}

		currentValue = targetValue;
		Refresh(false);
	}

	public void OnEnable()
	{
		UpdateExperienceInstantly();
		statusWindow.gameObject.SetActive(false);
		Messenger.syncProgress += OnSyncProgress;
	}

	void OnDisable()
   {
		StopXPSound();
		Messenger.syncProgress -= OnSyncProgress;
		statusWindow.gameObject.SetActive(false);
	}

	void OnSyncProgress(bool progressChanged)
	{
		if(progressChanged)
		{
			UpdateExperienceInstantly();
		}
	}
   
	public void OnClick()
	{
		statusWindow.Enable(!statusWindow.gameObject.activeSelf);
	}

	public void EnableExperienceButton(bool state)
	{
		GetComponent<Collider>().enabled = state;
	}

	public void UpdateExperienceInstantly()
	{
		targetValue = SingletonManager.Progress == null ? 0 : GetNormalisedLevel(SingletonManager.Progress.Experience);
		flash.style = UITweener.Style.Once;
		StopXPSound();
		currentValue = targetValue;
		Refresh(false);
	}

	public void AnimateExperienceToValue(int xpAmount, float duration)
	{
		AnimateExperience(GetNormalisedLevel(xpAmount), duration);
	}

	void AnimateExperience(float target, float duration)
	{
		targetValue = target;
		initialValue = currentValue;

		// The flash loops until Update sees the target reached.
		flash.style = UITweener.Style.Loop;
		flash.tweenFactor = 0.0f;
		flash.PlayForward();

		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(newXpAddedSound);
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(flashSound);
		playingXpSound = true;

		animationTime = 0;
		timeToReachTarget = duration;
	}

	void Refresh(bool celebrate = false)
	{
		// For example, 4.35 gives label 4 and a circle filled 0.35.
		var actualLevel = Mathf.FloorToInt(currentValue);
		var fractionalPartOnLevel = currentValue - actualLevel;

		// currentLevel starts at 0, so the first Refresh writes the label unless the level is 0.
		if (currentLevel != actualLevel)
		{
			// Reached new level
			levelLabel.text = actualLevel.ToString();
			currentLevel = actualLevel;

			if (celebrate)
			{
				var t = levelLabel.GetComponent<UITweener>();
				t.ResetToBeginning();
				t.PlayForward();
			}
		}

		experienceCircle.Fill(fractionalPartOnLevel);
	}

	float GetNormalisedLevel(int experience)
	{
		var parameters = ConfigurationManager.ProgressionParameters;
		// For example, level 4 plus a fraction of 0.35 gives 4.35.
		return parameters.ExperienceToLevel(experience) + parameters.GetFractionalExperienceGainedOnLevel(experience);
	}

	void Update()
	{
		animationTime += RealTime.deltaTime;

		if (!Mathf.Approximately(currentValue, targetValue))
		{
			// Linear in time. From 3.8 to 5.2 over 2 s, the value is 4.5 at 1 s, and crossing 4.0
			// triggers the celebration tween. Lerp clamps its t, so the value holds at the target
			// once time runs out.
			currentValue = Mathf.Lerp(initialValue, targetValue, animationTime/timeToReachTarget);
			Refresh(true);
		}
		else if(playingXpSound)
		{
			// Switching to Once lets the looping flash end.
			flash.style = UITweener.Style.Once;
			StopXPSound();
		}
	}

	public void StopXPSound()
	{
		playingXpSound = false;
		DarkTonic.MasterAudio.MasterAudio.StopAllOfSound(newXpAddedSound);
	}

	public void ShowExperience(int experience)
	{
		var value = GetNormalisedLevel(experience);
		// Both are set so that Update does not animate.
		currentValue = value;
		targetValue = value;
		Refresh(true);
	}
}
