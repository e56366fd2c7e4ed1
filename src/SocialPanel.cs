/*
 * Hosts the Facebook connect prompt and the Facebook reward prompt, each a child object toggled
 * together with this panel. Showing the connect prompt first closes the settings panel if it is
 * open, then fills in the reward amount. CheckForReward opens the reward prompt only for a player
 * who is signed in to Facebook, on the map, and has not completed the FacebookReward tutorial.
 */
using UnityEngine;

public class SocialPanel : MonoBehaviour
{
    public GameObject facebookConnect;
    public GameObject facebookReward;

    public UILabel connectTextLabel;

    public UILabel keysRewardLabel;
    public UILabel keysRewardLabelArabic;

    void OnDisable()
    {
        ShowConnectPanel(false);
        ShowRewardPanel(false);
    }

    public void ShowConnectPanel(bool state)
    {
        if (SingletonManager.StateManager.MenuManager.settingsPanel.activeInHierarchy)
            SingletonManager.StateManager.MenuManager.settingsPanel.SetActive(false);

        gameObject.SetActive(state);
        facebookConnect.SetActive(state);

        if (state)
        {
            // Arabic uses a separate amount label; only the parent of the label for the current
            // text direction is shown.
            var isRtl = Language.Current == LanguageType.Arabic;

            var keyRewardAmount = ConfigurationManager.EconomyParameters.facebookReward;
            connectTextLabel.GetComponent<TextHandler>().Key = new TextKey("social.facebook.reward", keyRewardAmount);

            if (isRtl)
            {
                // The D format writes the amount as plain digits, so 5 becomes "5".
                keysRewardLabelArabic.text = keyRewardAmount.ToString("D");
            }
            else
            {
                keysRewardLabel.text = keyRewardAmount.ToString("D");
            }

            keysRewardLabel.transform.parent.gameObject.SetActive(!isRtl);
            keysRewardLabelArabic.transform.parent.gameObject.SetActive(isRtl);
        }
    }

    public void ShowRewardPanel(bool state)
    {
        gameObject.SetActive(state);
        facebookReward.SetActive(state);
    }

    public void CheckForReward()
    {
        if (SingletonManager.AccountManager.IsAuthenticatedViaFacebook &&
            !SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.FacebookReward) &&
            SingletonManager.StateManager.StateId == State.StateId.Map)
        {
            ShowRewardPanel(true);
        }
    }
}
