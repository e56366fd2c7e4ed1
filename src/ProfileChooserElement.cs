/*
 * Fills one profile card of the profile chooser from either the local or the cloud progress
 * summary, chosen by the action on its child CommonAction. Coins, keys, level and the experience
 * fill are shown in every case. While a progress conflict is being resolved, the card shows the
 * last update time and clears both platform labels. Otherwise it hides the time and shows up to
 * two platform ids.
 */
using JetBrains.Annotations;
using System.Globalization;
using UnityEngine;

public class ProfileChooserElement : MonoBehaviour
{
    public UILabel buttonLabel;
    public UILabel lastUpdateLabel;

    public UILabel coinCount;
    public UILabel keyCount;
    public GameObject warningTrigger;
    public FilledQuarterCircle experienceCircle;
    public UILabel levelLabel;
    public PlatformIdLabel platformIdLabel1;
    public PlatformIdLabel platformIdLabel2;

    /// <summary>
    /// Reads live ProgressManager state on each call, so it must be called again after that state
    /// changes. ProfileChooserPanel calls it for both cards when its dialog is initialised.
    /// </summary>
    public void Refresh()
    {
        CommonAction action = GetComponentInChildren<CommonAction>();
        // The card counts as local only when its action is SelectCurrentProfile; any other action
        // shows the cloud summary.
        bool local = action.action == CommonAction.Action.SelectCurrentProfile;
        GameProgressSummary progressSummary = local ? SingletonManager.ProgressManager.LocalProgressSummary : SingletonManager.ProgressManager.CloudProgressSummary;
        bool popup = SingletonManager.ProgressManager.IsResolvingConflict;

        coinCount.text = progressSummary.coins.ToString(CultureInfo.InvariantCulture);

        keyCount.text = progressSummary.keys.ToString(CultureInfo.InvariantCulture);

        ProgressionParameters progressionParameters = ConfigurationManager.ProgressionParameters;
        levelLabel.text = progressionParameters.ExperienceToLevel(progressSummary.experience).ToString(CultureInfo.InvariantCulture);
        experienceCircle.Fill(progressionParameters.GetFractionalExperienceGainedOnLevel(progressSummary.experience));

        if (popup)
        {
            lastUpdateLabel.gameObject.SetActive(true);
            TextKey updateTimeKey = progressSummary.UpdateTimeKey;
            lastUpdateLabel
                .GetComponent<TextHandler>()
                .Key = updateTimeKey != Language.Empty ? new TextKey("profile.choose.lastupdate", updateTimeKey) : Language.Empty;

            buttonLabel.GetComponent<TextHandler>().Key = local ? new TextKey("profile.choose.local.button") : new TextKey("profile.choose.cloud.button");

            platformIdLabel1.PlatformId = null;
            platformIdLabel2.PlatformId = null;
        }
        else
        {
            lastUpdateLabel.gameObject.SetActive(false);
            // Outside a conflict, the cloud card's button offers a switch instead of a choice.
            buttonLabel.GetComponent<TextHandler>().Key = local ? new TextKey("profile.choose.local.button") : new TextKey("profile.choose.switch");

            // Only the first two ids are displayed. With three ids, ids[0] and ids[1] are shown
            // and the third is dropped.
            switch (progressSummary.platformIds.Count)
            {
                case 0:
                    platformIdLabel1.PlatformId = null;
                    platformIdLabel2.PlatformId = null;
                    break;
                case 1:
                    platformIdLabel1.PlatformId = progressSummary.platformIds[0];
                    platformIdLabel2.PlatformId = null;
                    break;
                default:
                    platformIdLabel1.PlatformId = progressSummary.platformIds[0];
                    platformIdLabel2.PlatformId = progressSummary.platformIds[1];
                    break;
            }
        }
    }
}
