using JetBrains.Annotations;
using UnityEngine;

// A menu button whose click raises its event, without a value, in the current state: the map, settings, credits,
// shop, change-bird and replay buttons of the panels.
public class GameEventButton : MonoBehaviour
{
	public State.GameEventType eventType;

	[UsedImplicitly]
	private void OnClick()
	{
		SingletonManager.StateManager.TriggerEvent(eventType);
	}
}
