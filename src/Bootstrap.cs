using JetBrains.Annotations;
using UnityEngine;

// Sits in the boot scene: starts the game logic (the SingletonManager spawn) and the in-app purchase bridge, which
// StateManager.DelayedStart needs. defaultLevel/defaultBird are a developer shortcut: StateManager starts that level
// directly when defaultLevel is set (empty in release builds).
public class Bootstrap : MonoBehaviour
{
	public string defaultLevel;
	public BirdType defaultBird = BirdType.Undefined;

	[UsedImplicitly]
	private void Awake()
	{
		if (SingletonManager.Instance != null && SingletonManager.InAppPurchasesManager == null)
			SingletonManager.InitInAppPurchasesManager();
	}
}
