/*
 * Base class for map panels that show one level. UpdatePanel stores the owning dialog, shows the
 * play and ranking buttons only when the level is unlocked, then passes the unlock state to the
 * subclass's LevelSelected.
 */
using UnityEngine;

public abstract class MapLevelPanel : MonoBehaviour
{
    public MapPlayButton playButton;
    public MapRankingButton rankingButton;

    private MapDialog dialog;

    public void UpdatePanel(MapDialog dialog, LevelIdentifier levelIdentifier, LevelUnlockRequirements unlockRequirements, MapDialogPreview dialogPreview)
    {
        this.dialog = dialog;

        bool unlocked = LevelManager.IsLevelUnlocked(levelIdentifier);
        // A locked level never reaches the buttons, so while hidden they keep whatever level they
        // were given before.
        if (unlocked)
        {
            playButton.LevelSelected(levelIdentifier);
            rankingButton.LevelSelected(levelIdentifier, dialog.titleColor.color);
        }

        playButton.gameObject.SetActive(unlocked);
        rankingButton.gameObject.SetActive(unlocked);

        LevelSelected(levelIdentifier, unlockRequirements, dialogPreview, unlocked);
    }

    protected abstract void LevelSelected(LevelIdentifier levelIdentifier, LevelUnlockRequirements unlockRequirements, MapDialogPreview dialogPreview, bool levelUnlocked);

    /// <summary>
    /// Uses the dialog stored by UpdatePanel, so it needs UpdatePanel to have run at least once.
    /// </summary>
    protected void UpdatePanelDimensions(int numberOfRows)
    {
        dialog.UpdatePanelDimensions(numberOfRows);
    }
}
