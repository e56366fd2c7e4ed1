/*
 * Mirrors the session's energy in a slider whose colour runs from low through mid to high. The bar
 * flashes white when energy is picked up, and after a soft collision a trailing bar shrinks from
 * the previous energy down to the current one.
 */
using UnityEngine;

public class EnergyBar : MonoBehaviour
{
	private const float flashDuration = 0.2f;
	private const float lostEnergyLerpSpeed = 3;
	private UISlider slider;
	public Color barLow;
	public Color barMid;
	public Color barHi;
	private float flashStartTime;
	private bool flashing;
	public UISprite heartIcon;
	public UISprite lostEnergyBar;
	private readonly Color flashColor = Color.white;

	private void Start()
	{
		slider = GetComponent<UISlider>();
		lostEnergyBar.gameObject.SetActive(false);
		State.Messenger.energyUpdated += OnEnergyUpdated;
		State.Messenger.softCollision += EnergyHit;
		flashing = false;
	}

	private void OnDestroy()
	{
		State.Messenger.energyUpdated -= OnEnergyUpdated;
		State.Messenger.softCollision -= EnergyHit;
	}

	// Update is called once per frame
	private void Update()
	{
		if (!SingletonManager.Initialized || SingletonManager.StateManager.Menus) return;
		var selectedValue = SingletonManager.StateManager.gameSession.energy;
		slider.value = selectedValue;
		var barColor = GetBarColor(selectedValue);
		if (flashing)
			barColor = Flash(barColor);
		slider.foregroundWidget.color = barColor;
		if (lostEnergyBar.gameObject.activeInHierarchy)
		{
			// Eases toward 0.05 below the current energy rather than to it, so the fill drops
			// under the value and the bar hides itself instead of lingering just above.
			lostEnergyBar.fillAmount = Mathf.Lerp(lostEnergyBar.fillAmount,
			                                      selectedValue - 0.05f,
													         Time.deltaTime * lostEnergyLerpSpeed);
			if (lostEnergyBar.fillAmount < selectedValue)
			{
				lostEnergyBar.gameObject.SetActive(false);
			}
		}
	}

	private void OnEnergyUpdated(EnergyUpdateType energyUpdateType)
	{
		if (energyUpdateType == EnergyUpdateType.Pickup)
			StartFlash();
	}

	private void StartFlash()
	{
		flashStartTime = Time.time;
		flashing = true;
		TweenScale heartIconTween = heartIcon.GetComponent<TweenScale>();
		heartIconTween.ResetToBeginning();
		heartIconTween.PlayForward();
	}
	
	private void EnergyHit(float previousEnergy)
	{
		lostEnergyBar.fillAmount = previousEnergy;
		lostEnergyBar.gameObject.SetActive(true);
	}

	private Color Flash(Color color)
	{
		// Squared progress keeps the bar mostly white early: at 0.1 s of 0.2 the weight is 0.25,
		// and Color.Lerp clamps any value past 1.
		float flashPercentage = (Time.time - flashStartTime) / flashDuration;
		if (flashPercentage >= 1f)
		{
			flashing = false;
		}

		return Color.Lerp(flashColor, color, flashPercentage * flashPercentage);
	}

	/// <summary>
	/// Example: 0.2 is halfway from low to mid, 0.4 is mid, 0.65 is halfway from mid to high, and
	/// 0.9 and above stay high.
	/// </summary>
	private Color GetBarColor(float value)
	{
		if (value < 0.4f)
		{
			return Color.Lerp(barLow, barMid, value * 2.5f);
		}
		if (value < 0.9f)
		{
			return Color.Lerp(barMid, barHi, (value - 0.4f) * 2f);
		}
		return barHi;
	}
}
