/*
 * Shows a one-off key reward panel. Enabling it resets every tween, scales the panel in and plays
 * a sound. When the panel finishes scaling in, fireworks start and the key icon scales in. The
 * claim button fades, and when that fade ends AnimateKeys runs. If the FacebookReward tutorial
 * flag is already set, the panel just closes. Otherwise it emits particles, sets the flag, adds
 * the keys and counts both the panel label and the menu key counter before closing. Closing
 * reverses the panel scale and, once that finishes, deactivates this object, its parent and the
 * background.
 */
using UnityEngine;
using System.Collections;
using System;
using DarkTonic.MasterAudio;


public class FacebookReward : MonoBehaviour
{
	public TweenScale panelTweenScale;
	public TweenScale keyTweenScale;
	public TweenAlpha keyTweenAlpha;
	public TweenAlpha backgroundTweenAlpha;
	public FlyingParticles flyingParticles;
	public UILabel keyRewardLabel;
	public UIButton claimRewardButton;
	public FinalFireworks finalFireworks;

	[SoundGroup]
	public string levelUpFanfare;

	[SoundGroup]
	public string fireworksAtmosphere;

	[SoundGroup]
	public string flyawaySound;

	/// <summary>
	/// Replaced on every enable by the economy configuration value.
	/// </summary>
	private int rewardCount = 5;
	
	private void Awake()
	{
		// Clearing first leaves StartAnimations as the only click handler, dropping any delegates
		// assigned elsewhere.
		claimRewardButton.onClick.Clear();
		claimRewardButton.onClick.Add(new EventDelegate(StartAnimations));
	}

	private void OnEnable()
	{
		rewardCount = ConfigurationManager.EconomyParameters.facebookReward;

		backgroundTweenAlpha.gameObject.SetActive(true);
		backgroundTweenAlpha.tweenFactor = 0;
		backgroundTweenAlpha.Sample(0, false);

		keyTweenScale.tweenFactor = 0;
		keyTweenScale.Sample(0, false);
		keyTweenScale.enabled = false;

		keyTweenAlpha.tweenFactor = 0;
		keyTweenAlpha.Sample(0, false);
		keyTweenAlpha.enabled = false;

		// ClosePanel leaves Disable on this list; without clearing it, reopening would deactivate
		// the panel as soon as it finished scaling in.
		panelTweenScale.onFinished.Clear();

		TweenAlpha claimButtonAlphaTween = claimRewardButton.GetComponent<TweenAlpha>();
		claimButtonAlphaTween.onFinished.Clear();
		claimButtonAlphaTween.ResetToBeginning();
		claimButtonAlphaTween.enabled = false;

		keyRewardLabel.text = "+" + rewardCount;

		TweenAlpha labelTweenAlpha = keyRewardLabel.GetComponent<TweenAlpha>();
		labelTweenAlpha.ResetToBeginning();
		labelTweenAlpha.enabled = false;

		EventDelegate.Add(panelTweenScale.onFinished, OnPanelShown);
		panelTweenScale.tweenFactor = 0;
		panelTweenScale.PlayForward();
		backgroundTweenAlpha.PlayForward();

		MasterAudio.PlaySoundAndForget(flyawaySound);
	}

	private void StartFireworks()
	{
		MasterAudio.PlaySoundAndForget(fireworksAtmosphere);
		MasterAudio.PlaySoundAndForget(levelUpFanfare);

		finalFireworks.gameObject.SetActive(true);
		finalFireworks.StartFireworks(() => { finalFireworks.gameObject.SetActive(false); });
	}

	public void DisableButtonTemporarily()
	{
		var buttonCollider = claimRewardButton.GetComponentInChildren<BoxCollider>();
		if (buttonCollider == null)
			return;
		
		buttonCollider.enabled = false;
		// The collider is re-enabled through the TimeManager after a delay of 1, which blocks
		// repeated clicks while the claim sequence starts.
		SingletonManager.TimeManager.NotifyAfter(1, () => { buttonCollider.enabled = true; });
	}

	private void StartAnimations()
	{
		DisableButtonTemporarily();
		
		TweenAlpha claimButtonAlphaTween = claimRewardButton.GetComponent<TweenAlpha>();
		claimButtonAlphaTween.onFinished.Clear();
		// The key animation is chained to the end of the button fade, so it starts only after the
		// button has faded.
		EventDelegate.Add(claimButtonAlphaTween.onFinished, () => { StartCoroutine(AnimateKeys()); });
		claimButtonAlphaTween.ResetToBeginning();
		claimButtonAlphaTween.PlayForward();

		// Snapping to full first makes the reverse fade start from fully visible even if the
		// fade-in was still running.
		backgroundTweenAlpha.Sample(1, false);
		backgroundTweenAlpha.PlayReverse();
	}

	private IEnumerator AnimateKeys()
	{
		if (SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.FacebookReward))
		{
			ClosePanel();
			yield break;
		}

		flyingParticles.Emit(1, rewardCount);

		SingletonManager.TutorialManager.SetTutorialCompletion(TutorialType.FacebookReward, true);
		SingletonManager.Progress.AddKeys(rewardCount);

		// Not awaited: the panel label counts down from the reward to 0 over one second (5, 4, ...
		// 0) while the particles fly.
		StartCoroutine(AnimateCounter(1, rewardCount, 0, (keys) => { keyRewardLabel.text = keys.ToString("D"); }));

		yield return this.WaitForUnscaledSeconds(0.8f);

		CollectableCount keyCounter = SingletonManager.StateManager.MenuManager.scoreCountersPanel.keys;

		// AddKeys has already run, so Keys includes the reward; with Keys 12 and a reward of 5 the
		// menu counter climbs from 7 to 12.
		yield return StartCoroutine(AnimateCounter(1, SingletonManager.Progress.Keys - rewardCount,
			SingletonManager.Progress.Keys, (keys) => { keyCounter.SetValue(keys); }));

		TweenAlpha labelTweenAlpha = keyRewardLabel.GetComponent<TweenAlpha>();
		labelTweenAlpha.PlayForward();
		keyTweenAlpha.PlayForward();

		ClosePanel();
	}

	/// <summary>
	/// Steps once per frame using RealTime.deltaTime, so it runs on unscaled time. Each value is
	/// the floor of the interpolation, so halfway from 5 to 0 shows 2. The final call always lands
	/// exactly on toValue.
	/// </summary>
	private IEnumerator AnimateCounter(float totalSeconds, int fromValue, int toValue, Action<int> updateValue)
	{
		float currentSeconds = 0;

		while (currentSeconds < totalSeconds)
		{
			yield return null;

			currentSeconds += RealTime.deltaTime;

			float currentValue = Mathf.Lerp(fromValue, toValue, currentSeconds / totalSeconds);
			updateValue((int)Mathf.FloorToInt(currentValue));
		}

		updateValue(toValue);
	}

	public void OnPanelShown()
	{
		// An open settings panel is hidden before the reward plays.
		if (SingletonManager.StateManager.MenuManager.settingsPanel.activeInHierarchy)
			SingletonManager.StateManager.MenuManager.settingsPanel.SetActive(false);

		StartFireworks();

		keyTweenScale.PlayForward();
	}

	private void ClosePanel()
	{
		panelTweenScale.onFinished.Clear();
		EventDelegate.Add(panelTweenScale.onFinished, Disable);
		panelTweenScale.PlayReverse();

		MasterAudio.PlaySoundAndForget(flyawaySound);
	}

	private void Disable()
	{
		gameObject.SetActive(false);
		// Requires a parent; the whole container is switched off, not just this panel.
		transform.parent.gameObject.SetActive(false);
		backgroundTweenAlpha.gameObject.SetActive(false);
	}
}
