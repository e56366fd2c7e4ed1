using UnityEngine;

// The instant island unlock panel's button: unlocks an island's endless level with keys before the experience level allows it.
public class BuyInstantIslandUnlockButton : MonoBehaviour
{
    public UILabel priceLabel;

    private LevelIdentifier levelIdentifier;

    public void Configure(LevelIdentifier level, int keyPrice)
    {
        levelIdentifier = level;
        priceLabel.text = keyPrice.ToString("D");
    }

    private void OnClick()
    {
        SingletonManager.StateManager.TriggerEvent(new State.ValueEvent<LevelIdentifier>(State.GameEventType.InstantUnlockEndlessLevel, levelIdentifier));
    }
}
