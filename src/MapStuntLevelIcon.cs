/*
 * Shows up to three stars on a played stunt level icon, gold when earned and dimmed black
 * otherwise. RevealAndUnlock records the unlock, refreshes progress and shows the unlocked icon.
 * Clicks on early, locked Tropic levels before a tutorial is completed go through distance and
 * star checks first. When only the star requirement is met, the camera pans to the icon before the
 * panel opens.
 */
using UnityEngine;

/// <summary>
/// Class for stunt levels on the map.
/// </summary>
public class MapStuntLevelIcon : MapChallengeLevelIcon
{
    private const string GoldStar = "Star_Small_Golden";
    private const string BlackStar = "Star_Small_Black";

    public GameObject starsPanel;
    public UISprite star1;
    public UISprite star2;
    public UISprite star3;

    protected override bool UpdateIconItems(bool levelPlayed)
    {
        if (starsPanel.activeSelf != levelPlayed)
        {
            starsPanel.SetActive(levelPlayed);
        }

        // For unplayed levels the star sprites are left as they were, since their panel is hidden.
        if (levelPlayed == false)
        {
            return true;
        }

        int starsAchieved = SingletonManager.Progress.StarsAchievedInLevel(LevelIdentifier);

        // With 2 stars achieved, the first two are gold and the third is black at alpha 0.4.
        StarAchieved(star1, starsAchieved > 0);
        StarAchieved(star2, starsAchieved > 1);
        StarAchieved(star3, starsAchieved > 2);

        return true;
    }

    private void StarAchieved(UISprite star, bool achieved)
    {
        star.spriteName = achieved ? GoldStar : BlackStar;
        star.alpha = achieved ? 1f : 0.4f;
    }

    public void RevealAndUnlock()
    {
        // The unlock is stored before progress is updated, so the refresh sees the level as
        // unlocked.
        SingletonManager.Progress.MarkLevelAsUnlocked(LevelIdentifier);
        SingletonManager.ProgressManager.UpdateProgress(false);

        gameObject.SetActive(true);
        ShowUnlockedIcon();
    }

    protected override void OnLevelIconClicked()
    {
        // The special path needs all four: the tutorial not completed, the Tropic world, a
        // previous stunt level number below 6, and the level still locked.
        if (!SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.ContinueOnEndless)
            && LevelIdentifier.world == Generation.World.Tropic
            && UnlockRequirements.previousStuntLevelNumber < 6
            && !LevelManager.IsLevelUnlocked(LevelIdentifier))
        {
            LevelIdentifier endlessLevelIdentifier = LevelManager.GetEndlessLevelIdentifier(LevelIdentifier.world);
            float bestDistanceEndlessLevel = SingletonManager.Progress.BestDistanceInLevel(endlessLevelIdentifier);
            bool distanceRequirement = bestDistanceEndlessLevel >= UnlockRequirements.requiredDistanceInEndlessLevel;

            // Meeting the endless distance opens the panel directly, with no camera move.
            if (distanceRequirement)
            {
                OpenLevelPanel();

                return;
            }

            int starsFirstStyle = SingletonManager.LevelManager.StarsAchievedInWorld(LevelIdentifier.world);
            bool starsRequirement = starsFirstStyle >= UnlockRequirements.requiredStarsInStuntLevels;

            if (!starsRequirement)
            {
                OpenLevelPanel();

                return;
            }

            // Reached only when the distance is short but the stars are met: the camera pans to
            // the icon (0.7 passed as the first value) and opens the panel at the end.
            MapCamera.LookAt(transform.localPosition, 0.7f, false, true, OpenLevelPanel);
        }
        else
        {
            OpenLevelPanel();
        }
    }
}
