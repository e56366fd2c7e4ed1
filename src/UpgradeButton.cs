using JetBrains.Annotations;
using UnityEngine;

// A button of the upgrade screen: buys the next level of its attribute for the bird being played.
public class UpgradeButton : MonoBehaviour
{
	public BirdAttribute attribute;

	[UsedImplicitly]
	private void OnClick()
	{
		SingletonManager.StateManager.TriggerEvent(new State.ValueEvent<BirdAttribute>(State.GameEventType.BuyUpgrade, attribute));
	}
}
