/*
 * Shows the trophy count on a racing level icon. When the level reaches or drops below its trophy
 * maximum, it swaps the normal and max-trophy badges inside a fade-out, swap and fade-in.
 * UpdateIconItems returns false while that change is starting or still animating, and true
 * otherwise.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Class for racing levels on the map.
/// </summary>
public class MapRacingLevelIcon : MapChallengeLevelIcon
{
    private const float IconFadeDuration = 0.4f;

    public UILabel trophiesLabel;
    public GameObject badgeNormal;
    public GameObject badgeMaxTrophies;

    private bool hasMaxTrophies;
    private bool updatingBadge;

    protected override bool UpdateIconItems(bool levelPlayed)
    {
        int trophiesAchieved = SingletonManager.Progress.TrophiesAchievedInLevel(LevelIdentifier);
        trophiesLabel.text = trophiesAchieved.ToString("D");

        int maxTrophies = LevelManager.GetMaxTrophies(LevelIdentifier);
        // For example, 3 of 3 trophies counts as maximum; a maximum of 0 always does.
        bool hasMaxTrophiesNow = trophiesAchieved >= maxTrophies;

        // The flag starts false, so a level already at maximum triggers the badge animation on its
        // first update.
        if (hasMaxTrophies != hasMaxTrophiesNow)
        {
            hasMaxTrophies = hasMaxTrophiesNow;
            this.StartCoroutineIfActive(UpdateBadge(hasMaxTrophies));

            return false;
        }

        return !updatingBadge;
    }

    private IEnumerator UpdateBadge(bool maxTrophies)
    {
        updatingBadge = true;

        // Waits for the base class's freezing flag to clear before touching the panel.
        while (freezing)
        {
            yield return null;
        }

        // The panel is kept non-static during the fades so alpha changes are redrawn, then made
        // static again at the end.
        MakePanelStatic(false);
        UpdateState();

        var panel = GetComponent<UIPanel>();
        yield return StartCoroutine(AnimatePanelAlpha(panel, 1f, 0f));

        badgeNormal.SetActive(!maxTrophies);
        badgeMaxTrophies.SetActive(maxTrophies);

        yield return StartCoroutine(AnimatePanelAlpha(panel, 0f, 1f));

        MakePanelStatic(true);
        updatingBadge = false;
    }

    private IEnumerator AnimatePanelAlpha(UIPanel panel, float fromValue, float toValue)
    {
        float currentTime = 0;

        while (currentTime < IconFadeDuration)
        {
            currentTime += RealTime.deltaTime;
            // Lerp clamps t at 1, so an overshooting last frame still ends at the target.
            panel.alpha = Mathf.Lerp(fromValue, toValue, currentTime / IconFadeDuration);

            yield return null;
        }

        // Sets the exact end value in case the loop never ran.
        panel.alpha = toValue;
    }

    protected override void OnLevelIconClicked()
    {
        OpenLevelPanel();
    }
}
