using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Map dialog panel for an endless level. On selection it always shows an unlocked preview, plus
/// either a purchase button or the friends' score board depending on whether the level is unlocked.
/// It remembers the last selected level, so a levelUnlocked message for that level swaps the
/// purchase items for the board without reselecting.
/// </summary>
public class MapEndlessLevelPanel : MapLevelPanel
{
    public BuyLevelButton buyLevelButton;
    public LevelSelectionFriendsBoard friendsBoard;
    public GameObject levelLockedPurchaseItems;
    public GameObject levelUnlockedItems;

    private LevelIdentifier lastLevelSelected;

    [UsedImplicitly]
    private void Start()
    {
        State.Messenger.levelUnlocked += OnLevelUnlocked;
    }

    [UsedImplicitly]
    private void OnDestroy()
    {
        State.Messenger.levelUnlocked -= OnLevelUnlocked;
    }

    protected override void LevelSelected(LevelIdentifier levelIdentifier, LevelUnlockRequirements unlockRequirements, MapDialogPreview mapDialogPreviewInstance, bool levelUnlocked)
    {
        lastLevelSelected = levelIdentifier;
        mapDialogPreviewInstance.LockPreview(false);
        UpdatePanelDimensions(1);  // because there is the extra new best score label

        // A locked level hands its identifier to the buy button; the friends board is filled only
        // once the level is unlocked.
        if (!levelUnlocked)
        {
            buyLevelButton.LevelSelected(levelIdentifier);
            UpdatePanelItems(false);
        }
        else
        {
            EnableUnlockedItems(levelIdentifier);
        }
    }

    private void EnableUnlockedItems(LevelIdentifier levelIdentifier)
    {
        friendsBoard.LevelSelected(levelIdentifier);
        UpdatePanelItems(true);
    }

    private void UpdatePanelItems(bool levelUnlocked)
    {
       levelUnlockedItems.SetActive(levelUnlocked);
        levelLockedPurchaseItems.SetActive(!levelUnlocked);
    }

    private void OnLevelUnlocked(LevelIdentifier levelIdentifier)
    {
        // Unlock messages for any level other than the last selected one are ignored.
        if (levelIdentifier != lastLevelSelected)
        {
            return;
        }

        EnableUnlockedItems(levelIdentifier);
    }

    /// <summary>
    /// MapPanel calls this each time it is enabled, so the board reloads its scores whenever the
    /// map is shown.
    /// </summary>
    public void UpdateFriendScores()
    {
        friendsBoard.OnHighscoresReceived();
    }
}
