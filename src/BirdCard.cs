using JetBrains.Annotations;
using UnityEngine;

// A bird on the bird selection screen: a click selects the bird if the player has it, else offers to buy it with keys.
public class BirdCard : MonoBehaviour
{
	public BirdType birdType;

	[UsedImplicitly]
	private void OnClick()
	{
		State.GameEventType eventType = SingletonManager.Progress.IsBirdLocked(birdType) ? State.GameEventType.BuyBird : State.GameEventType.SelectBird;
		SingletonManager.StateManager.TriggerEvent(new State.ValueEvent<BirdType>(eventType, birdType));
	}
}
