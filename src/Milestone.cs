using State;
using UnityEngine;

// A friend's best distance on an endless level: a sign with the friend's picture, name and distance. Flying past
// it pays its coin reward once.
public class Milestone : MonoBehaviour
{
	public TextMesh distance;
	public TextMesh friendName;
	public SpriteRenderer picture;
	public SpriteRenderer background;
	public int coinsReward;

	private void Update()
	{
		Bird player = SingletonManager.Player;
		if (coinsReward <= 0 || player == null || player.transform.position.x < transform.position.x || !SingletonManager.StateManager.Alive)
		{
			return;
		}
		SingletonManager.StateManager.TriggerEvent(new ValueEvent<int>(GameEventType.MultiCoinsCollected, coinsReward));
		coinsReward = 0;
	}
}
