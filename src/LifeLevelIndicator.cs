/*
 * Shows the whole-number life count: white at one or more, red below one, and "???" when negative.
 * While not waiting for a reward, it rechecks about once per second of real time. Show activates
 * the indicator only when lives are consumed.
 */
using UnityEngine;

public class LifeLevelIndicator : MonoBehaviour {
	public UILabel lifeCount;
	public UILabel lostLivesLabel;
	private int lastLifeLevel = -1;
	private bool wait;
	private float timeToNextUpdate;

	public void Show(bool show)
	{
		if (show&&!SingletonManager.Progress.ShouldConsumeLives()) return;
		timeToNextUpdate = 0;
		gameObject.SetActive(show);
	}
	
	public void ShowLostLives(int lives)
	{
		// The loss is shown negated; for example, 2 lost lives displays "-2", and then tween group
		// 0 plays.
		lostLivesLabel.text = (-lives).ToString();
		UpdateLives();
		MenuManager.PlayTweenGroup(lostLivesLabel.gameObject, 0, false,false,false);
	}
    
	public void WaitForReward(bool wait)
	{
		this.wait = wait;
		if (!wait)
		{
			UpdateLives();
		}
	}

	void OnEnable()
	{
		if(!wait)
		{
		    int lifeLevel = Mathf.FloorToInt (SingletonManager.Progress.LifeLevel);
			lifeCount.text = lifeLevel >= 0 ? lifeLevel.ToString() : "???";
			lifeCount.color = lifeLevel >= 1 ? Color.white : Color.red;
		}
	}

	void Update()
	{
		if(wait) return;
		timeToNextUpdate -=RealTime.deltaTime;
		if (timeToNextUpdate>0) return;
		// Adds one second to the timer, so UpdateLives runs about once per second.
		timeToNextUpdate ++;
		UpdateLives();
	}
	
	void UpdateLives()
	{
        int lifeLevel = Mathf.FloorToInt (SingletonManager.Progress.LifeLevel);
		// Skips the label update when the floored count has not changed since the last update.
		if (lastLifeLevel==lifeLevel) return;
		lastLifeLevel = lifeLevel;
		lifeCount.text = lifeLevel >= 0 ? lifeLevel.ToString() : "???";
		lifeCount.color = lifeLevel >= 1 ? Color.white : Color.red;
	}
	
	public void DisableTemporarily()
	{
		var buttonCollider = GetComponentInChildren<BoxCollider>();
		if (buttonCollider == null) return;
		
		buttonCollider.enabled = false;
		// Ignores clicks on the child collider for one second, after which TimeManager re-enables
		// it.
		SingletonManager.TimeManager.NotifyAfter(1F, () => { buttonCollider.enabled = true; });
	}
}
