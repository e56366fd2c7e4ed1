using System;
using UnityEngine;

// The clouds over an island whose endless level has not been revealed yet. They part when the level is revealed;
// tapping them while the player's experience level is still too low offers to unlock the island at once with keys.
public class IslandClouds : MonoBehaviour
{
    public UITweener dismissTween;

    private LevelIdentifier levelIdentifier;
    private LevelUnlockRequirements unlockRequirements;
    private int backgroundId;

    public void Initialize(LevelIdentifier level, LevelUnlockRequirements requirements, int background)
    {
        levelIdentifier = level;
        unlockRequirements = requirements;
        backgroundId = background;
        UpdateClouds();
    }

    public void UpdateClouds()
    {
        bool covered = !SingletonManager.Progress.LockedLevelHasBeenRevealed(levelIdentifier) && unlockRequirements.minimumXpLevel > 0;
        if (covered && dismissTween != null)
        {
            dismissTween.enabled = false;
            dismissTween.tweenFactor = 0f;
            dismissTween.Sample(0f, false);
        }
        gameObject.SetActive(covered);
    }

    public void DismissClouds(bool animated, Action onFinished)
    {
        if (!animated || dismissTween == null || !gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
            onFinished.SafeInvoke();
            return;
        }

        dismissTween.tweenFactor = 0f;
        dismissTween.onFinished.Clear();
        dismissTween.onFinished.Add(new EventDelegate(() =>
        {
            gameObject.SetActive(false);
            onFinished.SafeInvoke();
        }));
        dismissTween.PlayForward();
    }

    private void OnClick()
    {
        MapCamera mapCamera = SingletonManager.StateManager.MenuManager.map3D.mapCamera;
        if (!mapCamera.ValidClick() || SingletonManager.Progress.GetCurrentLevel() >= unlockRequirements.minimumXpLevel)
        {
            return;
        }

        mapCamera.mapPanel.ShowInstantIslandUnlockPanel(levelIdentifier, backgroundId,
            new TextKey("map.instantunlock.xp", unlockRequirements.minimumXpLevel));
    }
}
