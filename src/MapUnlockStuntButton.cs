using UnityEngine;

// The map dialog's button that unlocks a stunt or race level once its requirements are met; dimmed until then.
public class MapUnlockStuntButton : MonoBehaviour
{
    private const float DisabledAlpha = 0.35f;

    public UISprite buttonSprite;

    private LevelIdentifier levelIdentifier;
    private bool unlockable;

    public void LevelSelected(LevelIdentifier level, LevelUnlockRequirements unlockRequirements, bool canUnlock)
    {
        levelIdentifier = level;
        unlockable = canUnlock && unlockRequirements != null;
        buttonSprite.alpha = unlockable ? 1f : DisabledAlpha;
    }

    private void OnClick()
    {
        if (unlockable)
        {
            SingletonManager.StateManager.TriggerEvent(new State.ValueEvent<LevelIdentifier>(State.GameEventType.UnlockStuntLevel, levelIdentifier));
        }
    }
}
