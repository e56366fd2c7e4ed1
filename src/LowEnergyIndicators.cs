/*
 * Drives the low-energy warnings on the HUD: a fading vignette, a blinking heart sprite with a
 * repeated sound, and a numbered countdown before a heart attack. Energy events from the messenger
 * move a four-value state. Update then shows the countdown digits when the session's remaining
 * time is at most five seconds, and while the state is not Off it toggles the heart and plays the
 * sound once per blinkRate. Leaving the gameplay and paused states clears everything at once, and
 * teleports and slow motion extend the countdown time.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class LowEnergyIndicators : MonoBehaviour
{

	/// <summary>
	/// Also the number of seconds that ResetHeartAttackTimer adds to the countdown.
	/// </summary>
	private const float TimeToShowTheCounter = 5f; // seconds

	[SoundGroupAttribute]
	public string lowEnergySound;

	public GameObject lowEnergyVignette;

	public UISprite barHeart;

	public GameObject countdown;

	private float blinkRate = 1.0f; // duration of "on" and "off" (half blink rate total)

	private int previousCountdownNumber;

	private bool blinkOn;

	private float blinkTimer;

	private UISprite warningVignette;

	private State state;

	private enum State
	{
		Off,
		Warning,
		Countdown,
		HeartAttack
	}

	// Use this for initialization
	void Start()
	{
		warningVignette = lowEnergyVignette.GetComponent<UISprite>();

		global::State.Messenger.energyUpdated += OnEnergyUpdated;
		global::State.Messenger.teleportEnded += ResetHeartAttackTimer;
		global::State.Messenger.slowMotionStarted += ResetHeartAttackTimer;

		// Starts in the Off state, with the vignette and countdown hidden and the heart colour set
		// to white.
		StopWarningsImmediately();
	}

	private void OnEnergyUpdated(EnergyUpdateType energyUpdateType)
	{
		switch (energyUpdateType)
		{
			case EnergyUpdateType.Collected:
				state = State.Off;
				StopWarnings();
				break;
			case EnergyUpdateType.Warning:
				state = State.Warning;
				// A warning fades the vignette with a 1-second tween, and a heart attack uses 0.5
				// seconds.
				warningVignette.GetComponent<UITweener>().duration = 1f;
				StartWarnings();
				break;
			case EnergyUpdateType.OutOfEnergy:
				// Only the state changes here, so the blinking started by the warning keeps
				// running and Update begins driving the countdown.
				state = State.Countdown;
				break;
			case EnergyUpdateType.HeartAttack:
				state = State.HeartAttack;
				warningVignette.GetComponent<UITweener>().duration = 0.5f;
				// A zero timer makes the first blink fire on the next Update, without waiting a
				// full period.
				blinkTimer = 0f;
				// StopWarnings fades the vignette and hides the countdown, but the state stays
				// HeartAttack, so the blinking and the sound continue.
				StopWarnings();
				break;
		}
	}

	private void Update()
	{
		global::State.GameSession session = SingletonManager.StateManager.gameSession;
		if (state == State.Countdown)
		{
			// The counter appears only in the last five seconds and hides again if the time goes
			// back above five, for example after ResetHeartAttackTimer.
			if (!countdown.activeSelf && session.timeToHeartAttack <= TimeToShowTheCounter)
			{
				countdown.SetActive(true);
			}

			if (countdown.activeSelf && session.timeToHeartAttack > TimeToShowTheCounter)
			{
				countdown.SetActive(false);
			}

			// Rounds up, so 3.2 seconds left shows digit 4, which switches to 3 only once the time
			// reaches 3.0. The sprite and tweens are touched only when the digit changes.
			int currentNumber = Mathf.CeilToInt(session.timeToHeartAttack);
			if (currentNumber != previousCountdownNumber)
			{
				UISprite sprite = countdown.GetComponent<UISprite>();
				sprite.spriteName = "Death_Counter_" + currentNumber;
				sprite.MakePixelPerfect();
				UITweener[] tweeners = countdown.GetComponents<UITweener>();
				foreach (UITweener tween in tweeners)
				{
					// Every tweener on the counter restarts, so each new digit replays its
					// animation from the start.
					tween.ResetToBeginning();
					tween.PlayForward();
				}

				previousCountdownNumber = currentNumber;
			}
		}

		// Outside gameplay and pause, all warnings are cleared immediately and blinking is skipped
		// for that frame.
		if (SingletonManager.StateManager.StateId != global::State.StateId.Gameplay
		    && SingletonManager.StateManager.StateId != global::State.StateId.Paused)
		{
			if (state != State.Off)
			{
				StopWarningsImmediately();
				state = State.Off;
			}

			return;
		}

		if (state != State.Off)
		{
			// Counts down with Time.deltaTime. Once the timer is below zero, the heart colour
			// flips, the sound plays and a full blinkRate period starts again.
			blinkTimer -= Time.deltaTime;
			if (blinkTimer < 0)
			{
				blinkOn = !blinkOn;

				PlayNotification();

				blinkTimer = blinkRate;
			}
		}
	}

	private void PlayNotification()
	{
		// White on the on phase and grey on the off phase; the sound plays on both phases.
		barHeart.color = blinkOn ? Color.white : Color.grey;
		MasterAudio.PlaySoundAndForget(lowEnergySound);
	}

	private void StartWarnings()
	{
		blinkOn = true;
		// The vignette's alpha tween restarts from its beginning before the vignette is activated,
		// so each warning starts from the same fade point.
		TweenAlpha vignetteTween = lowEnergyVignette.GetComponent<TweenAlpha>();
		vignetteTween.ResetToBeginning();
		vignetteTween.PlayForward();
		lowEnergyVignette.SetActive(true);
		// The first notification plays right away, and the next one fires after blinkRate seconds.
		blinkTimer = blinkRate;

		PlayNotification();
	}

	private void StopWarnings()
	{
		// The vignette fades out in a coroutine, unlike StopWarningsImmediately, which hides it in
		// one step.
		StartCoroutine(HideWarningVignette());
		countdown.gameObject.SetActive(false);
		barHeart.color = Color.white;
		MasterAudio.StopAllOfSound(lowEnergySound);
	}

	public void StopWarningsImmediately()
	{
		MasterAudio.StopAllOfSound(lowEnergySound);
		lowEnergyVignette.SetActive(false);
		countdown.gameObject.SetActive(false);
		barHeart.color = Color.white;
		state = State.Off;
	}

	private System.Collections.IEnumerator HideWarningVignette()
	{
		// The alpha tween is disabled so that it does not overwrite the manual fade below.
		lowEnergyVignette.GetComponent<TweenAlpha>().enabled = false;
		float startAlpha = warningVignette.alpha;
		float currentAlpha = startAlpha;
		float fadeTime = 0;
		// The Lerp factor fadeTime * 2 reaches 1 after half a second, where Lerp gives exactly 0
		// and the loop ends. A start alpha of 0 skips the loop and hides the vignette at once.
		// Time advances by RealTime.deltaTime rather than Time.deltaTime.
		while (currentAlpha > 0)
		{
			currentAlpha = Mathf.Lerp(startAlpha, 0f, fadeTime * 2f);
			warningVignette.alpha = currentAlpha;
			yield return null;
			fadeTime += RealTime.deltaTime;
		}

		lowEnergyVignette.SetActive(false);
	}

	private void ResetHeartAttackTimer()
	{
		// Only an active countdown is extended.
		if (state == State.Countdown)
		{
			float maximumTimeToHeartAttack = global::State.GameplayState.CalculateMaximumTimeToHeartAttack();
			// Adds five seconds but never goes past the maximum: with 2 s left and a maximum of 10
			// the result is 7, and with 8 s left it is 10.
			SingletonManager.StateManager.gameSession.timeToHeartAttack = Mathf.Min(maximumTimeToHeartAttack, SingletonManager.StateManager.gameSession.timeToHeartAttack + TimeToShowTheCounter);
		}
	}

}
