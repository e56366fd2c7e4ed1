/*
 * Hosts the map screen's overlays and routes map events to them. It opens and closes the level
 * dialog, shows the Facebook button and a time-limited offer icon, and plays bottle reward
 * effects. While enabled it listens for connection changes, which refresh the button and the icon.
 * It also listens for progress syncs, which check for social rewards and, when progress changed,
 * close open panels. Each enable may also show a one-time speech prompt to connect Facebook, and
 * it refreshes the endless panel's friend scores.
 */
using System;
using UnityEngine;

public class MapPanel : MonoBehaviour
{
    public MapDialog mapDialog;

    public GameObject coinsRewardPrefab;

    public Transform coinsParticlesTarget;

    public GameObject keysRewardPrefab;

    public Transform keysParticlesTarget;

    public GameObject facebookButton;

    public GameObject limitedOfferMapIcon;

    public TimeLimitedOfferPanel limitedOfferPanel;

    public LevelIdentifier currentSelectedLevel;

    public MapInstantIslandUnlockPanel instantIslandUnlockPanel;

    public MapRankingPanel rankingPanel;

    private void OnEnable()
    {
        // The UI is refreshed once before subscribing, so it is correct even if no connection
        // change arrives.
        RefreshMapUI();
        State.Messenger.connectionStateChanged += RefreshMapUI;
        State.Messenger.syncProgress += OnSyncProgress;

        RemindAboutFacebookConnect();

        mapDialog.endlessLevelPanel.UpdateFriendScores();

        // The ranking panel starts hidden each time the map is shown.
        rankingPanel.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        State.Messenger.connectionStateChanged -= RefreshMapUI;

        State.Messenger.syncProgress -= OnSyncProgress;
    }

    private void RefreshMapUI()
    {
        facebookButton.SetActive(FacebookAvailable);
        RefreshTimeLimitedOffer();
    }

    private static bool FacebookAvailable
    {
        get
        {
            // True only while no Facebook account is linked and the Facebook reward tutorial is
            // not completed; this value drives both the button and the reminder.
            return !SingletonManager.AccountManager.IsLinkedToPlatform("Facebook") && !SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.FacebookReward);
        }
    }

    public void RefreshTimeLimitedOffer()
    {
        limitedOfferMapIcon.SetActive(ShowTimeLimitedOffer());
    }

    private bool ShowTimeLimitedOffer()
    {
        // The icon shows only when a new-user offer product exists and some offer time remains.
        return SingletonManager.InAppPurchasesManager.NewUserOfferProduct != null &&
               SingletonManager.Progress.OfferTimeLeft > 0;
    }

    private void RemindAboutFacebookConnect()
    {
        // The reminder needs all of these: Facebook still available, a possible connection, the
        // Facebook tutorial not yet completed, and a current level of at least 3.
        if (!FacebookAvailable || !SingletonManager.AccountManager.CanConnectToFacebook ||
            SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.Facebook) ||
            SingletonManager.Progress.GetCurrentLevel() < 3)
        {
            return;
        }

        if (!FacebookElementEnabler.FacebookAvailable())
        {
            return;
        }

        // The dialog's callback marks the tutorial completed, which stops later reminders, and
        // then opens the social connect panel.
        SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(SpeechCharacter.Franky,
                                                                                 UIScreenPosition.Left,
                                                                                 (DialogManager.DialogEvent dialogEvent) =>
                                                                                {
                                                                                    SingletonManager.TutorialManager.CompleteTutorial(TutorialType.Facebook);
                                                                                    SingletonManager.StateManager.MenuManager.socialPanel.ShowConnectPanel(true);
                                                                                },
                                                                                new TextKey("tutorial.facebook"));
    }

    // ==============================================================================
    // External MapDialog messages
    // ==============================================================================
    public void HideLevelPanel(bool animated, bool forced = false)
    {
        // With no level selected there is nothing to hide unless the caller forces it. Either way,
        // the selection is cleared afterwards.
        if (!forced && this.currentSelectedLevel == null)
        {
            return;
        }

        this.mapDialog.Hide(animated);
        this.currentSelectedLevel = null;
    }

    public void ShowLevelPanel(Vector3 worldPosition, LevelIdentifier levelIdentifier, Color panelColor, MapData.MapLocationPreviewParameters previewParameters, LevelUnlockRequirements unlockRequirements)
    {
        // The level is stored before the dialog is shown, so HideLevelPanel can tell that a panel
        // is open.
        this.currentSelectedLevel = levelIdentifier;
        this.mapDialog.Show(worldPosition, levelIdentifier, panelColor, previewParameters, unlockRequirements);
    }

    // ==============================================================================
    // End of External MapDialog messages
    // ==============================================================================
    // ==============================================================================
    // Reward feedback
    // ==============================================================================
    public void SendBottleKeys(Vector3 worldPosition, int amount, Action<int> onFinished)
    {
        float animationDuration = AnimateBottleReward(worldPosition, amount, this.keysRewardPrefab, this.keysParticlesTarget, new TextKey("map.pluskeys", amount));

        // onFinished receives the amount once the duration returned by the reward animation has
        // elapsed.
        SingletonManager.TimeManager.NotifyAfter(animationDuration, () => onFinished(amount));
    }

    public void SendBottleCoins(Vector3 worldPosition, int amount, Action<int> onFinished)
    {
        float animationDuration = AnimateBottleReward(worldPosition, amount, this.coinsRewardPrefab, this.coinsParticlesTarget, new TextKey("map.pluscoins", amount));
        SingletonManager.TimeManager.NotifyAfter(animationDuration, () => onFinished(amount));

    }

    private float AnimateBottleReward(Vector3 worldPosition, int amount, GameObject rewardParticles, Transform target, TextKey rewardTextKey)
    {
        // Each reward creates a new instance from the prefab and parents it under this panel.
        MapBottleReward currentBottleReward = (UnityEngine.Object.Instantiate(rewardParticles) as GameObject).GetComponent<MapBottleReward>();
        currentBottleReward.transform.parent = transform;
        // Scale is reset after reparenting, so the effect uses its own scale of one under this
        // panel.
        currentBottleReward.transform.localScale = Vector3.one;

        // Returns the animation duration, which the callers use to delay onFinished.
        return currentBottleReward.AnimateReward(worldPosition, target, amount, rewardTextKey);
    }

    private void OnSyncProgress(bool progressChanged)
    {
        // Rewards are checked on every sync, even when progress did not change.
        SingletonManager.StateManager.MenuManager.socialPanel.CheckForReward();

        if (!progressChanged)
        {
            return;
        }

        // Changed progress hides the level dialog without animation, and the instant unlock panel,
        // so neither keeps showing values from before the sync.
        this.mapDialog.Hide(false);
        this.instantIslandUnlockPanel.Hide();
    }

    public void ShowInstantIslandUnlockPanel(LevelIdentifier levelIdentifier, int idBackground, TextKey xpLimitKey)
    {
        // The map dialog turns the background index into a sprite name before the unlock panel
        // uses it.
        instantIslandUnlockPanel.Show(levelIdentifier, mapDialog.GetPreviewBackgroundSpriteName(idBackground), xpLimitKey);
    }
}
