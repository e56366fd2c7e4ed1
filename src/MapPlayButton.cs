/*
 * Keeps the level chosen on the map and raises a SelectLevel event for it when clicked.
 */
using UnityEngine;

public class MapPlayButton : MonoBehaviour
{
    private LevelIdentifier levelIdentifier;

    public void LevelSelected(LevelIdentifier levelIdentifier)
    {
        this.levelIdentifier = levelIdentifier;
    }

    private void OnClick()
    {
        // The unlock state is checked again at click time, not only when the level was set.
        if (LevelManager.IsLevelUnlocked(levelIdentifier))
        {
            SingletonManager.StateManager.TriggerEvent(new State.ValueEvent<LevelIdentifier>(State.GameEventType.SelectLevel, levelIdentifier));
        }
    }
}
