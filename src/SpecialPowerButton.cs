/*
 * Drives an in-game special power button from session state and messenger events. Init subscribes
 * to restart, energy and soft-collision events, and OnDestroy removes the same handlers. OnRestart
 * sets up or hides the button for the active bird. Update mirrors the charge count, drains the
 * fill while a press is active, and animates two colour flashes. Pressing the button sets the
 * pressed flag, which Update and OnSoftCollision later clear.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SpecialPowerButton : SpecialPowerDisplayButton
{
	/// <summary>
	/// Length of the refill flash in seconds; Update divides elapsed time by it.
	/// </summary>
	private const float flashDuration = 0.3f;
	/// <summary>
	/// Multiplies Time.time inside the sine of the out-of-energy flash, so one white-to-colour
	/// pulse lasts about π/5 ≈ 0.63 seconds.
	/// </summary>
	private const int flashLoopSpeed = 5;
	
	protected bool initialized;
	private UIPanel panel;
	/// <summary>
	/// Skill colour set in OnRestart; both flashes blend toward it and StopOutOfEnergyFlashing
	/// restores it.
	/// </summary>
	private Color fillColor;
	private bool refillFlashing;
	private float flashStartedTime;
	private bool outOfEnergyFlashing;
	private int countShown;
	/// <summary>
	/// Stays null until OnRestart finds a bird with a supported speciality; OnEnergyUpdated ignores
	/// events until then.
	/// </summary>
	private SpecialSkillInfo skillParams;
	
	private readonly Color flashColor = Color.white;

	public bool pressed {
		get;
		private set;
	}

	public void Awake()
	{
		Init();
	}
	
	public void Init()
	{
		// Guards against subscribing twice when Init is called both from Awake and from elsewhere.
		if (initialized) {
			return;
		}
		State.Messenger.initializationCompleted += OnRestart;
		State.Messenger.energyUpdated += OnEnergyUpdated;
		State.Messenger.softCollision += OnSoftCollision;
		panel = GetComponent<UIPanel>();
		initialized = true;
		// Runs setup at once when the SingletonManager already reports Initialized, instead of
		// waiting for initializationCompleted.
		if (SingletonManager.Initialized) {
			OnRestart();
		}
	}

	private void OnDestroy()
	{
		State.Messenger.initializationCompleted -= OnRestart;
		State.Messenger.energyUpdated -= OnEnergyUpdated;
		State.Messenger.softCollision -= OnSoftCollision;
	}

	private void Update()
	{
		if(!SingletonManager.StateManager.Alive) {
			return;
		}
		int currentCount = SingletonManager.StateManager.gameSession.specialPowerCount;
		if (currentCount != countShown) {
			countShown = currentCount;
			SetSlotCount(countShown.ToString());
		}

		// While a press is active, the fill follows the remaining relative time of the power. When
		// it reaches 0 with charges left, the fill returns to full and the refill flash starts.
		// With no charges left, pressed stays set and the fill stays empty.
		if (pressed && SingletonManager.Player != null && SingletonManager.Player.specialityLevel>0) {
			float fillLeft = SingletonManager.StateManager.gameSession.GetSpecialPowerRelativeTimeLeft();
			int counter = SingletonManager.StateManager.gameSession.specialPowerCount;

			if (fillLeft <= 0 && counter > 0) {
				fillLeft = 1f;
				pressed = false;
				flashStartedTime = Time.time;
				refillFlashing = true;
			}

			StopOutOfEnergyFlashing();
			SetFill(fillLeft);
		}

		if (outOfEnergyFlashing) {
			spriteFill.color = Color.Lerp(flashColor, fillColor, Mathf.Abs(Mathf.Sin(Time.time * flashLoopSpeed)));
		}
			
		if (refillFlashing) {
			// Example: 0.15 s after the start, interp = 0.5 and the lerp uses 0.25, so the colour
			// is a quarter of the way from white to the skill colour. At 0.3 s or later the flash
			// ends and the recharge sound plays once.
			float interp = (Time.time - flashStartedTime) / flashDuration;
			if (interp >= 1) {
				refillFlashing = false;
				MasterAudio.PlaySoundAndForget("SpecialSkillRecharged");
			}
			spriteFill.color = Color.Lerp(flashColor, fillColor, interp * interp);
		}
	}

	public void OnPress(bool isDown)
	{
		if (isDown) {
			TouchArea.InhibitCurrentTouchId();
		} else {
			TouchArea.AllowCurrentTouchId();
		}

		// Only a fresh press-down triggers the power, and not while a press is still active.
		// Touch-id handling above runs for both down and up.
		if (!isDown || pressed) {
			return;
		}
		FakePress();
		SingletonManager.StateManager.TriggerEvent(State.GameEventType.UseSpecialPower);
	}
	
	/// <summary>
	/// Sets the pressed state without raising the UseSpecialPower event.
	/// </summary>
	public void FakePress()
	{
		pressed = true;
	}
	
	private void OnRestart()
	{
		if (SingletonManager.BirdManager.activeBird == null) {
			return;
		}
		// Birds with no speciality or with EnergyTheft get no button.
		if (SingletonManager.BirdManager.activeBird.speciality == EffectType.EnergyTheft || SingletonManager.BirdManager.activeBird.speciality == EffectType.None) {
			gameObject.SetActive(false);
			return;
		}
		
		gameObject.SetActive(true);

		skillParams = ConfigurationManager.SpecialSkillParameters.GetBirdSpecialSkillParams(SingletonManager.BirdManager.activeBird.type);
		fillColor = skillParams.color;
		SetSpecialSkill(skillParams);
		countShown = SingletonManager.StateManager.gameSession.specialPowerCount;
		SetSlotCount(countShown.ToString());

		// A Revival skill starts dimmed to 0.33 alpha and unclickable; an energy Warning with
		// charges left enables it.
		if (skillParams.specialSkill == EffectType.Revival) {
			collider.enabled = false;
			panel.alpha = 0.33f;
		} else {
			collider.enabled = true;
			panel.alpha = 1.0f;
		}

		outOfEnergyFlashing = false;

		SetFill(1);
	}

	private void OnEnergyUpdated(EnergyUpdateType updateType)
	{
		if (skillParams == null) {
			return;
		}

		bool counterNotEmpty = SingletonManager.StateManager.gameSession.specialPowerCount > 0;

		switch (updateType) {
		case EnergyUpdateType.Warning:
			if (counterNotEmpty && skillParams.specialSkill == EffectType.Revival) {
				collider.enabled = true;
				panel.alpha = 1.0f;
			}
			break;
		case EnergyUpdateType.OutOfEnergy:
			// The out-of-energy pulse starts only when charges remain and no flash is already
			// running.
			if (counterNotEmpty && !refillFlashing && !outOfEnergyFlashing) {
				outOfEnergyFlashing = true;
			}
			break;
		case EnergyUpdateType.Collected:
			if (skillParams.specialSkill == EffectType.Revival) {
				collider.enabled = false;
				panel.alpha = 0.33f;
			}
			if (outOfEnergyFlashing) {
				StopOutOfEnergyFlashing();
			}
			break;
		}
	}

	private void StopOutOfEnergyFlashing()
	{
		outOfEnergyFlashing = false;
		spriteFill.color = fillColor;
	}

	/// <summary>
	/// A soft collision ends an active power. The fill returns to full with a refill flash if
	/// charges remain, and otherwise empties.
	/// </summary>
	private void OnSoftCollision(float energy)
	{
		if (pressed) {
			if (SingletonManager.StateManager.gameSession.specialPowerCount > 0) {
				SetFill(1);
				flashStartedTime = Time.time;
				refillFlashing = true;
			} else {
				SetFill(0);
			}
			pressed = false;
		}
	}
}
