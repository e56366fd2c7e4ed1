using DarkTonic.MasterAudio;
using State;
using UnityEngine;

// A sign with a laser across the flight path: an endless level's stage checkpoint (showing its distance) or the
// finish line of the other levels. An active marker reacts once when the bird flies through its laser.
public class CheckpointMarker : MonoBehaviour
{
	public TextHandler textHandler;
	public GameObject sign;
	public GameObject laser;
	[SoundGroup]
	public string passSound;

	private bool active;

	public void SetActive(bool active)
	{
		this.active = active;
		if (laser != null)
		{
			laser.SetActive(active);
		}
	}

	public void SetDistance(int distance)
	{
		textHandler.Key = new TextKey("quantity.meter", distance.ToString());
	}

	public void TriggerEnter(Collider collider)
	{
		if (!active || collider.gameObject.layer != LayerMask.NameToLayer("PlayerMesh") || !SingletonManager.StateManager.Alive)
		{
			return;
		}
		SetActive(false);
		MasterAudio.PlaySoundAndForget(passSound);
		if (SingletonManager.LevelManager.currentLevel.levelParameters.levelType != LevelType.Endless)
		{
			SingletonManager.StateManager.GoalManager.RecordAchievedGoals();
			SingletonManager.Player.OnFinishLineReached();
			SingletonManager.StateManager.TriggerEvent(GameEventType.Finish);
		}
	}
}
