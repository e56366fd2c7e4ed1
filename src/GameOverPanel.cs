/*
 * Runs the game-over screen's results sequence for endless, stunt and racing levels. OnEnable
 * reads the Previous* and *Collected properties and schedules the sub-panels to appear through
 * CoordinatePanels. It then starts one coroutine chain for the level type. The endless chain
 * counts up the distance, scrolls the coin and key counters, then feeds them into running totals.
 * Between steps it applies a coin-doubling offer that may finish at any time, tracked by
 * doubleCoinsPending. OnDisable stops every coroutine and credits a pending doubling, so a reward
 * that was earned is not lost when the screen closes early.
 */
using DarkTonic.MasterAudio;
using Fabric;
using Generation;
using JetBrains.Annotations;
using State;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UI;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class GameOverPanel : MonoBehaviour
{
    /// <summary>
    /// Shows the distance reached this run in endless levels; its text counts up in AnimateDistance
    /// and its color shifts once the run passes the previous record.
    /// </summary>
    public UILabel distanceLabel;
    [SoundGroup]
    public string distanceCounterSound;
    [SoundGroup]
    public string uiSwooshSound;
    [SoundGroup]
    public string scrollResultsSound;
    /// <summary>
    /// Results root for endless levels, shown after ResultsPanelDelay by CoordinatePanels.
    /// </summary>
    public GameObject endlessResultsPanel;
    public StuntResults stuntResultsPanel;
    public RacingResults racingResultsPanel;
    public UILabel bestDistanceLabel;
    public UILabel coinsLabel;
    public UILabel keysLabel;
    public UILabel totalCoinsLabel;
    public UILabel totalKeysLabel;
    public UISprite backgroundDimmer;
    public GameObject filmPanel;
    /// <summary>
    /// Anchors the film panel is re-parented under; racing levels use the stunt anchor.
    /// </summary>
    public Transform filmPanelEndlessLevelTransform;
    public Transform filmPanelStuntLevelTransform;
    public UITexture filmThumbnail;
    public GameObject filmPlayButton;
    public RankingList rankingList;
    public UILabel rankingListTitle;
    public UILabel levelNameTitle;
    public GameObject facebookConnect;
    public ExperienceView experienceView;
    /// <summary>
    /// Running total of coins on screen, advanced in steps by UpdateTotalCoins while particles
    /// arrive.
    /// </summary>
    public UILabel totalCoinsCounter;
    public UILabel totalKeysCounter;
    public LightweightFireworks newRecordFireworks;
    public FinalFireworks finalFireworks;
    [SoundGroup]
    public string newRecordCounterSound;
    public FlyingParticles experienceParticles;
    public FlyingParticles keysParticles;
    public FlyingParticles coinsParticles;
    /// <summary>
    /// Its value reaching 1 ends WaitForLogo, which gates the end of the stunt and racing
    /// sequences.
    /// </summary>
    public TweenAlpha hiddenLogoTween;
    /// <summary>
    /// Slides the coin and key panel in; OnEnable resets it to its start pose before each endless
    /// run.
    /// </summary>
    public TweenPosition coinsAndKeysPanelTweener;
    public GameObject levelKeys;
    public GameObject levelCoins;
    public GameObject totalCoinsAndKeys;
    public GameObject endlessLevelNavigationButtons;
    public GameObject newLevelsAvailableBadge;
    /// <summary>
    /// Root of the coin doubler button; its first child carries the BoxCollider that receives
    /// clicks.
    /// </summary>
    public GameObject coinDoublerAdButton;
    public UISprite coinDoublerSprite;
    public UILabel coinDoublerAdMessage;
    public GameObject stuntLevelNavigationButtons;
    public GameObject stuntRestartNavigationButton;
    public TweenColor levelCoinsColorTween;
    public TweenColor levelKeysColorTween;
    public TweenColor totalCoinsColorTween;
    public TweenColor totalKeysColorTween;
    public GameObject restartTutorialIndicator;

    /// <summary>
    /// True only for endless runs that collected at least MinimumCoinsNeededToShowOffers coins;
    /// cleared once a doubling reward is granted so it cannot be claimed twice.
    /// </summary>
    private bool offersEnabled;
    /// <summary>
    /// Set when an offer was rewarded while the screen is open; the next CollectDoubleCoinsIfNeeded
    /// call or OnDisable consumes it and credits CoinsCollected a second time.
    /// </summary>
    private bool doubleCoinsPending;
    private bool resumeEveryplayAfterOffer;
    /// <summary>
    /// Displayed totals, seeded from PreviousKeys and PreviousCoins on enable; they only drive
    /// labels and are never written to Progress here.
    /// </summary>
    private int totalKeys;
    private int totalCoins;
    /// <summary>
    /// Lets RefreshFacebookButtonVisibility detect a Facebook login that happened while this screen
    /// was open.
    /// </summary>
    private bool wasAuthenticatedViaFacebookUponEntering;
    /// <summary>
    /// Set after such a login so the next friends-highscores message refreshes the ranking list
    /// once.
    /// </summary>
    private bool waitingForFriendHighscores;

    /// <summary>
    /// Tween group id passed to MenuManager.PlayTweenGroup for every panel entrance and for the
    /// dimmer.
    /// </summary>
    private const int TweenGroupAnimatedPanel = 15;
    /// <summary>
    /// Delays in unscaled seconds after enabling: results at 0.6, film at 1.2, ranking list and
    /// dimmer at 1.4.
    /// </summary>
    private const float DimmerDelay = 1.4f;
    private const float RankingPanelDelay = 1.4f;
    private const float FilmPanelDelay = 1.2f;
    private const float ResultsPanelDelay = 0.6f;
    /// <summary>
    /// Seconds a level counter takes to drain to zero; the speed of the total counter is derived
    /// from it.
    /// </summary>
    private const float KeysCoinsCounterDuration = 0.3f;
    private const float ScrollCounterDuration = 0.12f;
    /// <summary>
    /// An endless run with fewer coins than this never shows the coin doubler.
    /// </summary>
    private const int MinimumCoinsNeededToShowOffers = 50;
    private readonly Color normalCoinDoublerColor = new Color(101f / 255f, 197f / 255f, 0f / 255f);
    private readonly Color disabledColor = new Color(0.5f, 0.5f, 0.5f);
    private static readonly Color DistanceTextNormalColor = new Color(0f, 102f / 255f, 180f / 255f);
    /// <summary>
    /// Break and hot are the ends of the record gradient: the distance label lerps from the first
    /// to the second between the old record and this run's distance.
    /// </summary>
    private static readonly Color DistanceTextBreakColor = new Color(180f / 255f, 0f, 8f / 255f);
    private static readonly Color DistanceTextHotColor = new Color(252 / 255f, 195 / 255f, 65 / 255f);

    [SoundGroup]
    public string fireworksAtmosphere;

    [SoundGroup]
    public string fanfare;

    /// <summary>
    /// Snapshot of progress taken before the run. OnEnable and the sequences read these, so they
    /// must be set before the panel is enabled.
    /// </summary>
    public int PreviousExperience { get; set; }
    public int PreviousCoins { get; set; }
    public int CoinsCollected { get; set; }
    public int PreviousKeys { get; set; }
    public int KeysCollected { get; set; }
    public int PreviousStarsAchieved { get; set; }
    public int PreviousTrophiesAchieved { get; set; }
    public float PreviousBestTime { get; set; }
    /// <summary>
    /// Number of pending level-up rewards; ReceiveNewLevelRewardKeys multiplies it by the keys per
    /// level-up.
    /// </summary>
    public int LevelUpRewardAvailableCount { get; set; }
    public bool PendingLevelToReveal { get; set; }

    private bool EveryplayEnabled
    {
        get { return EveryplayWrapper.Enabled; }
    }

    /// <summary>
    /// Texts pushed through WarmupLabels so the best-distance label has its glyphs ready. The first
    /// covers every digit, since the record number can contain any of them.
    /// </summary>
    private static readonly TextKey[] BestDistancePrewarmKeys = {
        new TextKey("gameover.record", "1234567890 m:"),        // Range for older devices
        new TextKey("gameplay.prompt.newrecord")
    };

    [UsedImplicitly]
    private void Awake()
    {
        // Hooks the click on the child that EnableCollider sizes, not on the button root.
        UIEventListener.Get(coinDoublerAdButton.transform.GetChild(0).gameObject).onClick = OnCoinDoubleButtonClicked;
    }

    [UsedImplicitly]
    void OnDisable()
    {
        // Unsubscribes the handlers OnEnable added; without this a disabled panel would still
        // react to connection and highscore messages.
        Messenger.connectionStateChanged -= RefreshFacebookButtonVisibility;
        Messenger.friendsHighscoresReceived -= RefreshRankingList;

        // A doubling earned but not yet animated is credited here, so closing the screen
        // mid-sequence still pays it out once.
        if (doubleCoinsPending)
        {
            doubleCoinsPending = false;
            SingletonManager.Progress.AddCoins(CoinsCollected, true);
        }

        // Halts every running counter and sequence; totals on screen stop wherever they were.
        StopAllCoroutines();
        EveryplayWrapper.EndGame();
        if (SingletonManager.Initialized && experienceView != null)
        {
            // Jumps the experience bar to its final value, since its animation may have been cut
            // off.
            experienceView.UpdateExperienceInstantly();
            MasterAudio.StopAllOfSound(distanceCounterSound);
        }

        // Restores the crispness setting that the endless branch of OnEnable switched off for the
        // scaling distance label.
        distanceLabel.keepCrispWhenShrunk = UILabel.Crispness.Always;
        EnableLoopTween(totalCoinsColorTween, false);
        EnableLoopTween(totalKeysColorTween, false);

        restartTutorialIndicator.SetActive(false);
    }

    [UsedImplicitly]
    void OnEnable()
    {
        // Resets every per-showing flag first, so state left over from a previous game over cannot
        // leak into this one.
        offersEnabled = false;
        doubleCoinsPending = false;
        resumeEveryplayAfterOffer = false;
        wasAuthenticatedViaFacebookUponEntering = SingletonManager.AccountManager.IsAuthenticatedViaFacebook;
        waitingForFriendHighscores = false;

        // Subscribed before the early return, so OnDisable's unsubscription always has a matching
        // subscription.
        Messenger.connectionStateChanged += RefreshFacebookButtonVisibility;
        Messenger.friendsHighscoresReceived += RefreshRankingList;

        // In menus or before the singletons exist there is no finished run to present, so no panel
        // is scheduled.
        if (!SingletonManager.Initialized || SingletonManager.StateManager.Menus)
        {
            return;
        }

        LevelIdentifier currentLevel = SingletonManager.LevelManager.currentLevel.levelParameters.Identifier;

        backgroundDimmer.alpha = 0f;
        hiddenLogoTween.gameObject.SetActive(true);

        // Schedules the delayed reveal of the results, film and ranking panels and of the dimmer;
        // the coroutines below wait for those panels.
        CoordinatePanels(currentLevel);

        filmPlayButton.SetActive(EveryplayEnabled);
        finalFireworks.gameObject.SetActive(false);
        experienceView.ShowExperience(PreviousExperience);

        totalKeys = PreviousKeys;
        totalCoins = PreviousCoins;

        coinDoublerAdMessage.gameObject.SetActive(false);
        var data = new Dictionary<string, object>();
        data.Add("Time", Mathf.FloorToInt(SingletonManager.StateManager.TimeSpentInGameSession * 1000f));

        switch (currentLevel.levelType)
        {
            case LevelType.Endless:
                newLevelsAvailableBadge.SetActive(PendingLevelToReveal);
                stuntLevelNavigationButtons.SetActive(false);
                endlessLevelNavigationButtons.SetActive(true);
                coinDoublerAdButton.SetActive(false);

                // Example: 49 coins leave offers off, while 50 enable the doubler for this
                // showing.
                offersEnabled = CoinsCollected >= MinimumCoinsNeededToShowOffers;

                EnableLoopTween(levelCoinsColorTween, false);
                EnableLoopTween(levelKeysColorTween, false);
                experienceParticles.gameObject.SetActive(false);
                coinsParticles.gameObject.SetActive(false);
                keysParticles.gameObject.SetActive(false);
                coinsAndKeysPanelTweener.gameObject.SetActive(false);
                // Snaps the slide tween to its start so CollectLevelCoins can replay it from the
                // top.
                coinsAndKeysPanelTweener.Sample(0f, false);
                levelKeys.SetActive(false);
                levelCoins.SetActive(false);
                totalCoinsAndKeys.SetActive(false);

                bestDistanceLabel.GetComponent<TextHandler>().Key = new TextKey("gameover.record", DistanceString(SingletonManager.DistanceTracker.LastRecord));
                // The counter starts at zero; AnimateDistance raises it to MaxDistanceThisRun.
                distanceLabel.GetComponent<TextHandler>().Key = Language.Literal(DistanceString(0f));
                distanceLabel.color = DistanceTextNormalColor;
                newRecordFireworks.gameObject.SetActive(false);
                distanceLabel.transform.localScale = Vector3.one;
                // The label is scale-tweened on a new record; crisp rendering is turned back on in
                // OnDisable.
                distanceLabel.keepCrispWhenShrunk = UILabel.Crispness.Never;
                bool rtl = Language.Current == LanguageType.Arabic;
                // For Arabic the label is right-pivoted, so the growing number extends leftward
                // from a fixed right edge.
                distanceLabel.pivot = rtl ? UIWidget.Pivot.Right : UIWidget.Pivot.Left;

                data.Add("Distance", Mathf.FloorToInt(SingletonManager.DistanceTracker.MaxDistanceThisRun));

                this.StartCoroutineIfActive(AnimateEndlessLevelSequence());
                break;
            case LevelType.Stunt:
                stuntLevelNavigationButtons.SetActive(true);
                stuntRestartNavigationButton.SetActive(true);
                endlessLevelNavigationButtons.SetActive(false);
                coinDoublerAdButton.SetActive(false);

                data.Add("Stars", SingletonManager.StateManager.GoalManager.AchievedGoals.Count);

                this.StartCoroutineIfActive(AnimateStuntLevelSequence(currentLevel));
                break;

            case LevelType.Racing:
                stuntLevelNavigationButtons.SetActive(true);
                endlessLevelNavigationButtons.SetActive(false);
                coinDoublerAdButton.SetActive(false);

                int currentTrophies = SingletonManager.Progress.TrophiesAchievedInLevel(currentLevel);
                // The restart button is offered only when the run won no new trophy; a gained
                // trophy hides it.
                stuntRestartNavigationButton.SetActive(currentTrophies == PreviousTrophiesAchieved);

                float time = SingletonManager.StateManager.TimeSpentInGameSession;
                this.StartCoroutineIfActive(AnimateRacingLevelSequence(currentLevel, currentTrophies, time));
                break;
        }
        // Facebook connect is never offered on racing levels and is also subject to
        // ShowFacebookConnect's highscore count check.
        bool showFacebook = SingletonManager.AccountManager.CanConnectToFacebook && currentLevel.levelType != LevelType.Racing
            && FacebookElementEnabler.FacebookAvailable();
        ShowFacebookConnect(showFacebook);
        EveryplayWrapper.TakeSnapshot(filmThumbnail);
    }

    /// <summary>
    /// Even when connecting is allowed, the button is hidden once the level's sorted highscore list
    /// has five or more entries.
    /// </summary>
    private void ShowFacebookConnect(bool showFacebook)
    {
        if (showFacebook)
        {
            IList<RecordedFlight> highscores = SingletonManager.ProgressManager.GetSortedHighscoresForLevel(
                SingletonManager.LevelManager.currentLevel.levelParameters.Identifier, true);

            if (highscores.Count > 4)
            {
                showFacebook = false;
            }
        }
        facebookConnect.SetActive(showFacebook);
    }

    /// <summary>
    /// Each counter step is followed by CollectDoubleCoinsIfNeeded, so an offer rewarded
    /// mid-sequence is applied at the next checkpoint rather than waiting for the end.
    /// </summary>
    private IEnumerator AnimateEndlessLevelSequence()
    {
        // Configuration decides whether the doubler appears right away or only after the distance
        // has finished counting.
        bool showCoinDoublerImmediately = ConfigurationManager.ShowCoinDoublerImmediately;
        if (showCoinDoublerImmediately)
        {
            ShowCoinDoublerButton();
        }

        yield return this.WaitForUnscaledSeconds(FilmPanelDelay);

        yield return StartCoroutine(AnimateDistance());

        if (!showCoinDoublerImmediately)
        {
            ShowCoinDoublerButton();
        }

        yield return StartCoroutine(CollectLevelCoins());
        yield return StartCoroutine(CollectDoubleCoinsIfNeeded());

        yield return StartCoroutine(CollectLevelKeys());
        yield return StartCoroutine(CollectDoubleCoinsIfNeeded());

        yield return StartCoroutine(ShowTotalKeysAndCoinsCollectedThisRun());
        yield return StartCoroutine(CollectDoubleCoinsIfNeeded());

        PerformLastActionsAfterEverythingIsDone();
    }

    /// <summary>
    /// Waits for CoordinatePanels to activate the stunt results panel (after ResultsPanelDelay)
    /// before initializing it.
    /// </summary>
    private IEnumerator AnimateStuntLevelSequence(LevelIdentifier currentLevel)
    {
        yield return this.WaitForGameObject(stuntResultsPanel.gameObject, true);
        yield return StartCoroutine(stuntResultsPanel.Initialize(currentLevel, PreviousStarsAchieved, PreviousExperience, PreviousBestTime));

        yield return StartCoroutine(stuntResultsPanel.AnimateStar(1, experienceView));
        yield return StartCoroutine(stuntResultsPanel.AnimateStar(2, experienceView));
        yield return StartCoroutine(stuntResultsPanel.AnimateStar(3, experienceView));

        yield return this.WaitForUnscaledSeconds(1f);

        // SendStarsCoins hands its reward to a callback, which runs AnimateRewardCoins; the
        // sequence resumes only when that animation triggers the signal.
        var starCoinsRewardedSignal = new FinishSignal();
        yield return StartCoroutine(stuntResultsPanel.SendStarsCoins((reward, finishSignal) => { StartCoroutine(AnimateRewardCoins(reward, finishSignal)); }, starCoinsRewardedSignal));
        yield return this.WaitForFinishSignal(starCoinsRewardedSignal);

        // The stunt and racing sequences end only after the logo tween has fully shown.
        yield return StartCoroutine(WaitForLogo());

        PerformLastActionsAfterEverythingIsDone();
    }

    private IEnumerator AnimateRacingLevelSequence(LevelIdentifier currentLevel, int currentTrophies, float newTimeInSeconds)
    {
        yield return this.WaitForGameObject(racingResultsPanel.gameObject, true);
        yield return StartCoroutine(racingResultsPanel.Initialize(currentLevel, currentTrophies, PreviousTrophiesAchieved, newTimeInSeconds, PreviousBestTime));
        // Fireworks are passed as the celebration callback, so they run only if the racing panel
        // decides a trophy is new.
        yield return StartCoroutine(racingResultsPanel.CelebrateNewTrophy(StartFireworks));
        yield return StartCoroutine(racingResultsPanel.SendExperience(experienceView, PreviousExperience));
        yield return this.WaitForUnscaledSeconds(1f);
        yield return StartCoroutine(WaitForLogo());

        PerformLastActionsAfterEverythingIsDone();
    }

    /// <summary>
    /// Greys out the button and disables its collider while the offer plays, blocking repeated
    /// clicks; OnOfferWatched re-enables it if no reward is given.
    /// </summary>
    private void OnCoinDoubleButtonClicked(GameObject go)
    {
        if (offersEnabled && FyberSDKManager.OffersAvailable)
        {
            FyberSDKManager.DisplayOffer(OnOfferWatched);
            CoinDoublerButtonEnabled(false, true);
        }
    }

    /// <summary>
    /// Without updateCollider only the color changes; ShowCoinDoublerButton uses this so the
    /// collider stays off until the scale-in tween ends.
    /// </summary>
    private void CoinDoublerButtonEnabled(bool enable, bool updateCollider)
    {
        if (updateCollider)
        {
            EnableCollider(enable);
        }
        coinDoublerSprite.color = enable ? normalCoinDoublerColor : disabledColor;
    }

    /// <summary>
    /// When enabled, the collider is recentred on the sprite and padded by 20 units per axis; a
    /// 100x40 sprite gets a 120x60 hit box.
    /// </summary>
    private void EnableCollider(bool enable)
    {
        GameObject child = coinDoublerAdButton.transform.GetChild(0).gameObject;
        var collider = child.GetComponent<BoxCollider>();
        collider.enabled = enable;
        if (enable)
        {
            collider.center = coinDoublerSprite.transform.localPosition;
            collider.size = new Vector3(coinDoublerSprite.width + 20f, coinDoublerSprite.height + 20f, 1f);
        }
    }

    /// <summary>
    /// A declined or failed offer restores the button and keeps offersEnabled, so the player can
    /// try again.
    /// </summary>
    private void OnOfferWatched(bool canGiveReward)
    {
        if (resumeEveryplayAfterOffer)
        {
            resumeEveryplayAfterOffer = false;
            EveryplayWrapper.ResumeGame();
        }

        if (!canGiveReward)
        {
            CoinDoublerButtonEnabled(true, true);
            return;
        }

        GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Ads, "Completed", "DoubleCoins");

        offersEnabled = false;

        // If the screen already closed, the doubling is credited at once because no coroutine is
        // left to consume doubleCoinsPending.
        if (!gameObject.activeInHierarchy)
        {
            SingletonManager.Progress.AddCoins(CoinsCollected, true);
        }
        else
        {
            doubleCoinsPending = true;
            // With totals already on screen the endless sequence may have passed its last
            // checkpoint, so the doubling is started here directly.
            if (totalCoinsAndKeys.gameObject.activeSelf)
            {
                StartCoroutine(CollectDoubleCoinsIfNeeded());
            }
        }
    }

    /// <summary>
    /// Clears the flag before crediting so overlapping calls (from the sequence and from
    /// OnOfferWatched) pay out only once. The payout is a second AddCoins of CoinsCollected, and
    /// the animation then counts that same amount into the total label.
    /// </summary>
    private IEnumerator CollectDoubleCoinsIfNeeded()
    {
        if (!doubleCoinsPending)
        {
            yield break;
        }

        doubleCoinsPending = false;
        SingletonManager.Progress.AddCoins(CoinsCollected, true);
        // Re-syncs the total label with the tracked total before the extra coins are counted into
        // it.
        totalCoinsCounter.text = totalCoins.ToString("f0");

        // Remembered so the totals panel is scrolled out now and brought back, with the doubled
        // figure, at the end.
        bool showTotals = totalCoinsAndKeys.gameObject.activeSelf;

        if (showTotals)
        {
            MasterAudio.PlaySoundAndForget(scrollResultsSound);
            yield return this.WaitWhileScriptActive(TweenPosition.Begin(totalCoinsAndKeys, ScrollCounterDuration, new Vector3(0, 100, 0)));
        }

        var scaleTween = coinDoublerAdButton.GetComponent<TweenScale>();
        // Shrinks the doubler button away and puts the confirmation message in its place.
        scaleTween.PlayReverse();
        totalCoinsAndKeys.SetActive(false);
        coinDoublerAdMessage.gameObject.SetActive(true);

        // Aligns the message horizontally with the button sprite by adding the button's and the
        // sprite's local x.
        float xPosition = coinDoublerAdButton.transform.localPosition.x + coinDoublerSprite.transform.localPosition.x;
        coinDoublerAdMessage.transform.localPosition = new Vector3(xPosition, coinDoublerAdMessage.transform.localPosition.y, coinDoublerAdMessage.transform.localPosition.z);

        var scaleTweenMessage = coinDoublerAdMessage.GetComponent<TweenScale>();
        var alphaTweenMessage = coinDoublerAdMessage.GetComponent<TweenAlpha>();
        scaleTweenMessage.tweenFactor = 0f;
        alphaTweenMessage.tweenFactor = 0f;
        scaleTweenMessage.Sample(0f, false);
        alphaTweenMessage.Sample(0f, false);
        scaleTweenMessage.PlayForward();
        alphaTweenMessage.PlayForward();

        // The message stays 3.5 seconds from now, then its tweens reverse to hide it; this runs on
        // the timer even if the coroutine is stopped.
        SingletonManager.TimeManager.NotifyAfter(3.5f, () => { scaleTweenMessage.PlayReverse(); alphaTweenMessage.PlayReverse(); });

        yield return this.WaitForUnscaledSeconds(1.5f);

        MasterAudio.PlaySoundAndForget(scrollResultsSound);

        yield return this.WaitForUnscaledSeconds(0.25f);

        // Animates the extra coins as a normal level-coin counter, feeding UpdateTotalCoins.
        yield return StartCoroutine(ShowCounter(levelCoins, CoinsCollected, coinsLabel, levelCoinsColorTween, coinsParticles,
            totalCoinsColorTween, UpdateTotalCoins));

        // Doubled only after the extra count, so later totals panels show, for example, 120 for a
        // 60-coin run.
        CoinsCollected *= 2;

        if (showTotals)
        {
            yield return StartCoroutine(ShowTotalKeysAndCoinsCollectedThisRun());
        }
    }

    private GameObject GetResultsPanel(LevelType levelType)
    {
        switch (levelType)
        {
            case LevelType.Endless:
                return endlessResultsPanel;
            case LevelType.Stunt:
                return stuntResultsPanel.gameObject;
            case LevelType.Racing:
                return racingResultsPanel.gameObject;
            default:
                return endlessResultsPanel;
        }
    }

    /// <summary>
    /// Each delayed callback checks activeInHierarchy because the screen may close before the delay
    /// runs out.
    /// </summary>
    private void CoordinatePanels(LevelIdentifier levelIdentifier)
    {
        LevelType levelType = levelIdentifier.levelType;
        TimeManager timeManager = SingletonManager.TimeManager;
        Transform filmPanelTransform = filmPanel.transform;
        GameObject resultsPanel = GetResultsPanel(levelType);

        timeManager.NotifyAfter(ResultsPanelDelay, () =>
        {
            if (gameObject.activeInHierarchy)
            {
                resultsPanel.SetActive(true);
                AnimatePanel(resultsPanel);
            }
        });

        // Endless runs anchor the film panel to the endless transform and every other type to the
        // stunt transform; scale and position are then reset under the new parent.
        filmPanelTransform.parent = levelType == LevelType.Endless ? filmPanelEndlessLevelTransform : filmPanelStuntLevelTransform;
        filmPanelTransform.localScale = Vector3.one;
        filmPanelTransform.position = Vector3.zero;

        if (EveryplayEnabled)
        {
            timeManager.NotifyAfter(FilmPanelDelay, () =>
            {
                if (gameObject.activeInHierarchy)
                {
                    filmPanel.SetActive(true);
                    AnimatePanel(filmPanel);
                }
            });
        }

        timeManager.NotifyAfter(RankingPanelDelay, () =>
        {
            if (gameObject.activeInHierarchy)
            {
                rankingList.gameObject.SetActive(true);
                rankingList.UpdateRows();
                rankingListTitle.GetComponent<TextHandler>().Key = GetRankingListTitle(levelIdentifier);
                levelNameTitle.GetComponent<TextHandler>().Key = GetLevelName(levelIdentifier);
                AnimatePanel(rankingList.gameObject);
            }
        });

        timeManager.NotifyAfter(DimmerDelay, () =>
        {
            if (gameObject.activeInHierarchy)
            {
                backgroundDimmer.gameObject.SetActive(true);
                MenuManager.PlayTweenGroup(backgroundDimmer.gameObject, TweenGroupAnimatedPanel, false, false, false);
            }
        });
    }

    private TextKey GetRankingListTitle(LevelIdentifier levelIdentifier)
    {
        switch (levelIdentifier.levelType)
        {
            case LevelType.Endless:
                return new TextKey("gameover.ranking.title");
            case LevelType.Racing:
                return new TextKey("gameover.ranking.title.results");
            case LevelType.Stunt:
                return new TextKey("gameover.ranking.title");
        }
        return new TextKey("gameover.ranking.title");
    }

    private TextKey GetLevelName(LevelIdentifier levelIdentifier)
    {
        switch (levelIdentifier.levelType)
        {
            case LevelType.Endless:
                // Endless level names map to a lowercased localization key; stunt and racing
                // titles are formatted with the challenge index.
                return new TextKey("levelname." + levelIdentifier.levelName.ToLower());
            case LevelType.Stunt:
                return new TextKey("gameover.ranking.stunttitle",
                    ConfigurationManager.MapData.GetChallengeLevelIndex(levelIdentifier, false, true));
            case LevelType.Racing:
                return new TextKey("gameover.ranking.racetitle",
                    ConfigurationManager.MapData.GetChallengeLevelIndex(levelIdentifier, true, false));
            default:
                return Language.Empty;
        }
    }

    /// <summary>
    /// Panels whose parents are inactive are skipped, so neither the tween nor the swoosh plays for
    /// them.
    /// </summary>
    private void AnimatePanel(GameObject panel)
    {
        if (panel.activeInHierarchy)
        {
            MenuManager.PlayTweenGroup(panel, TweenGroupAnimatedPanel, false, false, false);
            MasterAudio.PlaySoundAndForget(uiSwooshSound);
        }
    }

    private string DistanceString(float distance)
    {
        return Language.GetFormattedDistance(Mathf.RoundToInt(distance));
    }

    /// <summary>
    /// Polled once per frame until the logo tween reaches its end value.
    /// </summary>
    private IEnumerator WaitForLogo()
    {
        while (hiddenLogoTween.value < 1f)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Counts the distance label from 0 to MaxDistanceThisRun using Stopwatch ticks, so it ignores
    /// the game's time scale. The experience bar is animated over the same span.
    /// </summary>
    private IEnumerator AnimateDistance()
    {
        float distance = 0f;
        DistanceTracker distanceTracker = SingletonManager.DistanceTracker;
        float endDistance = distanceTracker.MaxDistanceThisRun;
        long prevTime = Stopwatch.GetTimestamp();
        // The duration grows with the square root of the distance: 1800 m gives sqrt(9)/3 = 1
        // second and 7200 m gives 2 seconds.
        float countTime = Mathf.Sqrt(endDistance / 200f) / 3f;
        // The speed is in distance per Stopwatch tick, so elapsed ticks times speed gives the
        // distance to add each frame.
        float speed = (endDistance - distance) / countTime / Stopwatch.Frequency;

        experienceParticles.gameObject.SetActive(true);
        experienceParticles.Emit(countTime);

        // The bar starts moving once the first particles have had time to arrive at it.
        SingletonManager.TimeManager.NotifyAfter(experienceParticles.particleLifeTime, () =>
        {
            if (gameObject.activeInHierarchy)
            {
                experienceView.AnimateExperienceToValue(SingletonManager.Progress.Experience, countTime);
            }
        });

        bool newRecordExploded = false;

        MasterAudio.PlaySoundAndForget(distanceCounterSound);

        var distanceTextHandler = distanceLabel.GetComponent<TextHandler>();

        // With zero distance the loop never runs and the label just gets its final text below.
        while (distance < endDistance)
        {
            yield return null;
            long curTime = Stopwatch.GetTimestamp();
            // Clamped so the last frame lands exactly on endDistance and ends the loop.
            distance = Mathf.Min(endDistance, distance + (curTime - prevTime) * speed);
            prevTime = curTime;

            distanceTextHandler.Key = Language.Literal(DistanceString(distance));

            if (distance > distanceTracker.LastRecord)
            {
                // The first frame past the old record plays the record effects once; later frames
                // only recolor the label.
                if (!newRecordExploded)
                {
                    newRecordExploded = true;
                    MasterAudio.PlaySoundAndForget(newRecordCounterSound);

                    Transform fireworksTransform = newRecordFireworks.transform;
                    // Centers the fireworks on the printed text: the label's left side, measured
                    // in the fireworks' parent space, plus half the printed width.
                    float distanceCounterCenterX = distanceLabel.GetSides(fireworksTransform.parent)[0].x + distanceLabel.printedSize.x * 0.5f;
                    Vector3 newFireworksPosition = fireworksTransform.localPosition;
                    newFireworksPosition.x = distanceCounterCenterX;
                    fireworksTransform.localPosition = newFireworksPosition;
                    newRecordFireworks.gameObject.SetActive(true);

                    var newRecordTweeners = newRecordFireworks.GetComponentsInChildren<UITweener>(true);
                    foreach (UITweener newRecordTweener in newRecordTweeners)
                    {
                        // Each child tweener is rewound so the effect replays from its start on
                        // every showing.
                        newRecordTweener.tweenFactor = 0f;
                        newRecordTweener.PlayForward();
                    }

                    newRecordFireworks.Trigger();

                    var distanceLabelTween = distanceLabel.GetComponent<TweenScale>();
                    distanceLabelTween.tweenFactor = 0f;
                    distanceLabelTween.PlayForward();

                    StartFireworks();
                }

                // Example: a record of 1000, a run of 2000 and a current value of 1500 give 0.5,
                // halfway from break color to hot color.
                float lerpFactor = MathUtils.Map(distance, distanceTracker.LastRecord, endDistance, 0f, 1f);
                distanceLabel.color = Color.Lerp(DistanceTextBreakColor, DistanceTextHotColor, lerpFactor);
            }
        }

        MasterAudio.StopAllOfSound(distanceCounterSound);
        // Sets the exact final distance, since the loop text was computed from floats.
        distanceTextHandler.Key = Language.Literal(DistanceString(SingletonManager.DistanceTracker.MaxDistanceThisRun));
        if (newRecordExploded)
        {
            bestDistanceLabel.GetComponent<TextHandler>().Key = new TextKey("gameplay.prompt.newrecord");
            var tweener = bestDistanceLabel.GetComponent<TweenAlpha>();
            // After the new-record prompt fades in, UpdateBestDistance swaps in the new best
            // distance; clearing first stops handlers from earlier showings piling up.
            tweener.onFinished.Clear();
            tweener.onFinished.Add(new EventDelegate(UpdateBestDistance));
            tweener.ResetToBeginning();
            tweener.PlayForward();
        }

        yield return this.WaitForUnscaledSeconds(0.1f);
    }

    private void StartFireworks()
    {
        MasterAudio.PlaySoundAndForget(fanfare);
        MasterAudio.PlaySoundAndForget(fireworksAtmosphere);
        finalFireworks.gameObject.SetActive(true);
        // The callback hides the fireworks and fades the ambience out over one second when the
        // display ends.
        finalFireworks.StartFireworks(() =>
        {
            finalFireworks.gameObject.SetActive(false);
            MasterAudio.FadeOutAllOfSound(fireworksAtmosphere, 1f);
        });
    }

    private void UpdateBestDistance()
    {
        bestDistanceLabel.GetComponent<TextHandler>().Key = new TextKey("gameover.record", DistanceString(SingletonManager.DistanceTracker.BestDistance()));
        bestDistanceLabel.alpha = 1f;
    }

    private IEnumerator CollectLevelKeys()
    {
        return ShowCounter(levelKeys, KeysCollected, keysLabel, levelKeysColorTween, keysParticles, totalKeysColorTween, UpdateTotalKeys);
    }

    private IEnumerator CollectLevelCoins()
    {
        coinsAndKeysPanelTweener.tweenFactor = 0f;
        coinsAndKeysPanelTweener.PlayForward();
        coinsAndKeysPanelTweener.gameObject.SetActive(true);
        return ShowCounter(levelCoins, CoinsCollected, coinsLabel, levelCoinsColorTween, coinsParticles,
            totalCoinsColorTween, UpdateTotalCoins);
    }

    /// <summary>
    /// A zero amount skips the whole step, so a run without keys shows no key counter. Otherwise
    /// the counter slides in from y 100 to 0, pauses 0.4 seconds, drains and slides out to y -100.
    /// </summary>
    private IEnumerator ShowCounter(GameObject counter, int amountToAdd, UILabel label, TweenColor iconTween, FlyingParticles particles, TweenColor totalCounterIconTween, Action<int> updateTotalCounter)
    {
        if (amountToAdd == 0)
        {
            yield break;
        }
        label.text = amountToAdd.ToString("f0");
        counter.transform.localPosition = new Vector3(0, 100, 0);
        counter.SetActive(true);

        yield return this.WaitWhileScriptActive(TweenPosition.Begin(counter, ScrollCounterDuration, Vector3.zero));

        yield return this.WaitForUnscaledSeconds(0.4f);

        yield return StartCoroutine(AnimateCounter(amountToAdd, label, iconTween, particles, totalCounterIconTween, updateTotalCounter));

        MasterAudio.PlaySoundAndForget(scrollResultsSound);

        yield return this.WaitWhileScriptActive(TweenPosition.Begin(counter, ScrollCounterDuration, new Vector3(0, -100, 0)));

        counter.SetActive(false);
    }

    /// <summary>
    /// Drains the level label to zero over KeysCoinsCounterDuration using unscaled time, while
    /// AnimateTotalCounter adds the same quantity to the total once particles land. It returns only
    /// when both have finished.
    /// </summary>
    private IEnumerator AnimateCounter(int quantity, UILabel label, TweenColor iconTween, FlyingParticles particles, TweenColor totalCounterIconTween, Action<int> updateTotalCounter)
    {
        float counterAmount = quantity;
        // Example: 30 coins drain at 100 per second, so the label empties in 0.3 seconds.
        float speed = counterAmount / KeysCoinsCounterDuration;

        particles.gameObject.SetActive(true);
        particles.Emit(KeysCoinsCounterDuration, quantity);

        var totalCounterFinished = new FinishSignal();
        // Delayed by particle lifetime so the total starts rising as the flying particles reach
        // it.
        StartCoroutine(AnimateTotalCounter(particles.particleLifeTime, quantity, totalCounterIconTween, speed, updateTotalCounter, totalCounterFinished));

        EnableLoopTween(iconTween, true);

        while (counterAmount > 0)
        {
            yield return null;
            counterAmount = Mathf.Max(0, counterAmount - RealTime.deltaTime * speed);
            label.text = counterAmount.ToString("f0");
        }

        EnableLoopTween(iconTween, false);

        label.text = "0";

        yield return this.WaitForFinishSignal(totalCounterFinished);
    }

    private IEnumerator AnimateTotalCounter(float delay, int quantity, TweenColor iconTween, float speed, Action<int> updateTotalCounter, FinishSignal totalCounterFinished = null)
    {
        yield return this.WaitForUnscaledSeconds(delay);

        EnableLoopTween(iconTween, true);

        // Starts at 1 so the first frame always adds at least one unit. With speed 100 and a 0.016
        // s frame the counter reaches 2.6; 2 are added and 0.6 carries over. Whole units are
        // clamped to what is left, so the sum equals quantity exactly.
        float counter = 1f;
        while (quantity > 0)
        {
            yield return null;
            counter = Mathf.Max(0f, counter + RealTime.deltaTime * speed);
            int amountToAdd = Mathf.Clamp(Mathf.FloorToInt(counter), 0, quantity);
            if (amountToAdd > 0)
            {
                updateTotalCounter(amountToAdd);
                quantity -= amountToAdd;
                counter -= amountToAdd;
            }
        }

        EnableLoopTween(iconTween, false);
        // The signal is optional; AnimateRewardCoins waits on this coroutine directly and passes
        // none.
        if (totalCounterFinished != null)
        {
            totalCounterFinished.Trigger();
        }
    }

    /// <summary>
    /// The total helpers only move the on-screen counters and do nothing once the screen is hidden;
    /// coin and key totals in Progress are not changed here.
    /// </summary>
    private void UpdateTotalKeys(int amount)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        totalKeys += amount;
        totalKeysCounter.text = totalKeys.ToString("f0");
    }

    private void UpdateTotalCoins(int amount)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        totalCoins += amount;
        totalCoinsCounter.text = totalCoins.ToString("f0");
    }

    /// <summary>
    /// Example: 5 keys per level-up with 2 rewards pending adds 10 to the displayed total.
    /// </summary>
    public void ReceiveNewLevelRewardKeys()
    {
        UpdateTotalKeys(ConfigurationManager.ProgressionParameters.keysGivenForLevelUp * LevelUpRewardAvailableCount);
    }

    private IEnumerator ShowTotalKeysAndCoinsCollectedThisRun()
    {
        // The totals panel slides in from y 100 showing this run's coins and keys, already doubled
        // if a doubling has been applied.
        totalCoinsLabel.text = CoinsCollected.ToString("f0");
        totalKeysLabel.text = KeysCollected.ToString("f0");

        totalCoinsAndKeys.transform.localPosition = new Vector3(0f, 100f, 0f);
        totalCoinsAndKeys.SetActive(true);

        MasterAudio.PlaySoundAndForget(scrollResultsSound);

        yield return this.WaitWhileScriptActive(TweenPosition.Begin(totalCoinsAndKeys, ScrollCounterDuration, Vector3.zero));
    }

    /// <summary>
    /// The 0.5 in the speed makes any non-zero reward finish in about half a second; the signal is
    /// triggered even for a zero reward so the stunt sequence can continue.
    /// </summary>
    private IEnumerator AnimateRewardCoins(int rewardCoins, FinishSignal finishSignal)
    {
        if (rewardCoins > 0)
        {
            float speed = rewardCoins / 0.5f;
            yield return StartCoroutine(AnimateTotalCounter(0, rewardCoins, totalCoinsColorTween, speed, UpdateTotalCoins));
        }
        finishSignal.Trigger();
    }

    /// <summary>
    /// Skipped when the screen is hidden; otherwise it schedules ending the recording at 0.5
    /// seconds and the level-up reward check at 1 second.
    /// </summary>
    private void PerformLastActionsAfterEverythingIsDone()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        SingletonManager.TimeManager.NotifyAfter(0.5f, EveryplayWrapper.EndGame);
        SingletonManager.TimeManager.NotifyAfter(1f, () => SingletonManager.StateManager.TriggerEvent(GameEventType.CheckLevelUpReward));
        SingletonManager.StateManager.MenuManager.ShowRestartTutorial();
    }

    /// <summary>
    /// Logged as shown only when the button actually appears; the collider turns on when the
    /// scale-in tween finishes, so it cannot be clicked while still growing.
    /// </summary>
    private void ShowCoinDoublerButton()
    {
        if (!offersEnabled || !FyberSDKManager.OffersAvailable)
        {
            return;
        }

        GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Ads, "ButtonShown", "DoubleCoins");

        coinDoublerAdButton.SetActive(true);

        CoinDoublerButtonEnabled(true, false);

        var tween = coinDoublerAdButton.GetComponent<TweenScale>();
        tween.tweenFactor = 0f;
        tween.onFinished.Clear();
        tween.onFinished.Add(new EventDelegate(() => EnableCollider(true)));
        tween.PlayForward();
        MasterAudio.PlaySoundAndForget("BubbleAppear", ResultsPanelDelay);
    }

    /// <summary>
    /// Runs on every connection-state change. A Facebook login made while this screen is open arms
    /// a one-time ranking refresh, but only for endless and stunt levels.
    /// </summary>
    private void RefreshFacebookButtonVisibility()
    {
        LevelInstance currentLevel = SingletonManager.LevelManager.currentLevel;
        bool isEndlessOrStunt = currentLevel != null && currentLevel.levelParameters.levelType != LevelType.Racing;

        bool showFacebook = SingletonManager.AccountManager.CanConnectToFacebook && isEndlessOrStunt && FacebookElementEnabler.FacebookAvailable();
        ShowFacebookConnect(showFacebook);
        if (SingletonManager.AccountManager.IsAuthenticatedViaFacebook && !wasAuthenticatedViaFacebookUponEntering)
        {
            waitingForFriendHighscores = isEndlessOrStunt;
        }
    }

    /// <summary>
    /// Refreshes the rows only for the highscores message that follows such a login, then disarms.
    /// </summary>
    private void RefreshRankingList()
    {
        if (!waitingForFriendHighscores)
        {
            return;
        }

        waitingForFriendHighscores = false;
        rankingList.AutoUpdateRows();
    }

    public void ShowShareDialog()
    {
        StartCoroutine(ShowShareDialogCoroutine());
    }

    /// <summary>
    /// Waits three frames before opening the share dialog.
    /// </summary>
    private IEnumerator ShowShareDialogCoroutine()
    {
        yield return null;
        yield return null;
        yield return null;
        EveryplayWrapper.ShowShareDialog();
    }

    public void HideLogoInstantly()
    {
        hiddenLogoTween.gameObject.SetActive(false);
    }

    /// <summary>
    /// Enabling restarts the tweener from 0 in loop mode. Disabling switches it to play once, so a
    /// running tweener finishes its current pass and stops, while an idle one is snapped back to
    /// its start.
    /// </summary>
    public static void EnableLoopTween(UITweener tweener, bool enable)
    {
        if (enable)
        {
            tweener.style = UITweener.Style.Loop;
            tweener.tweenFactor = 0f;
            tweener.PlayForward();
        }
        else
        {
            tweener.style = UITweener.Style.Once;
            if (!tweener.enabled)
            {
                tweener.Sample(0f, false);
            }
        }
    }

    /// <summary>
    /// Builds the texts this screen will show for the session's level and runs them through
    /// MiscUtils.WarmupLabel on the labels that display them.
    /// </summary>
    public void WarmupLabels()
    {
        LevelIdentifier level = SingletonManager.StateManager.SessionParameters.levelIdentifier;
        MiscUtils.WarmupLabel(rankingListTitle, Language.GetText(GetRankingListTitle(level)));
        MiscUtils.WarmupLabel(levelNameTitle, Language.GetText(GetLevelName(level)));

        rankingList.WarmupLabels(bestDistanceLabel);

        foreach (TextKey key in BestDistancePrewarmKeys)
        {
            MiscUtils.WarmupLabel(bestDistanceLabel, Language.GetText(key));
        }

        switch (level.levelType)
        {
            case LevelType.Stunt:
                stuntResultsPanel.WarmupLabels();
                break;
            case LevelType.Racing:
                racingResultsPanel.WarmupLabels();
                break;
        }
    }

    /// <summary>
    /// Hides every delayed sub-panel so that the reveals scheduled in OnEnable start from a hidden
    /// state.
    /// </summary>
    public void Prepare()
    {
        backgroundDimmer.gameObject.SetActive(false);
        rankingList.gameObject.SetActive(false);
        stuntResultsPanel.gameObject.SetActive(false);
        endlessResultsPanel.SetActive(false);
        racingResultsPanel.gameObject.SetActive(false);
        filmPanel.SetActive(false);
    }
}
