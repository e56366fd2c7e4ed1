using UnityEngine;

// The map dialog's button that buys a locked endless level with coins (MapState checks the coins and unlocks it).
public class BuyLevelButton : MonoBehaviour
{
    public UILabel priceLabel;

    private LevelIdentifier levelIdentifier;

    public void LevelSelected(LevelIdentifier level)
    {
        levelIdentifier = level;
        priceLabel.text = ConfigurationManager.EconomyParameters.GetEndlessLevelPrice(level).ToString("D");
    }

    private void OnClick()
    {
        SingletonManager.StateManager.TriggerEvent(new State.ValueEvent<LevelIdentifier>(State.GameEventType.BuyLevel, levelIdentifier));
    }
}
