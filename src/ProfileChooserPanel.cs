/*
 * Sets up the profile choice dialog. It pauses the game and picks the description and title text
 * for either conflict resolution or account switching. Outside a conflict, unsynchronized
 * purchases on the current progress replace the description with a red warning. Both profile cards
 * are then refreshed.
 */
using JetBrains.Annotations;
using UnityEngine;

public class ProfileChooserPanel : MonoBehaviour
{
    public ProfileChooserElement currentProfileChooser;
    public ProfileChooserElement otherProfileChooser;
    public UILabel descriptionLabel;

    /// <summary>
    /// Private and marked UsedImplicitly, so it is reached by name from outside this class rather
    /// than by code shown here.
    /// </summary>
    [UsedImplicitly]
    private void InitDialog()
    {
        // Avoid exceptions in the inspector.
        if (!Application.isPlaying || SingletonManager.ProgressManager == null)
        {
            return;
        }

        SingletonManager.StateManager.PauseIfInGame();

        descriptionLabel
            .GetComponent<TextHandler>()
            .Key = SingletonManager.ProgressManager.IsResolvingConflict ? new TextKey("profile.choose.progress.message") : new TextKey("profile.choose.account.message");

        // Must come after the description assignment above, because the warning key overwrites it.
        if (!SingletonManager.ProgressManager.IsResolvingConflict && SingletonManager.ProgressManager.CurrentProgress.HasUnsynchronizedPurchases)
        {
            descriptionLabel.GetComponent<TextHandler>().Key = new TextKey("profile.choose.warning");
            descriptionLabel.color = Color.red;
            // warningTrigger is optional; Unity's object truth test skips it when it is unassigned
            // or destroyed.
            if (otherProfileChooser.warningTrigger)
            {
                otherProfileChooser.warningTrigger.gameObject.SetActive(true);
            }
        }

        TextKey titleKey = SingletonManager.ProgressManager.IsResolvingConflict ? new TextKey("profile.choose.progress.title") : new TextKey("profile.choose.account.title");
        BigDialog dialog = NGUITools.FindInParents<BigDialog>(transform);
        dialog.SetTitle(titleKey);

        currentProfileChooser.Refresh();
        otherProfileChooser.Refresh();
    }
}
