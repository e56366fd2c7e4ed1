using System.Linq;
using UnityEngine;

/// <summary>
/// Map dialog panel for a race level. A locked level shows the unlock button and a locked,
/// blue-chained preview. An unlocked level shows the player's best flight, the trophies out of the
/// race maximum, and a status line that reports a global rank, full trophies or the normal text.
/// While enabled, it refreshes the race data on connection changes, on syncs that changed progress,
/// and on race highscores for the selected level. The panelEnabled flag and the early returns limit
/// refreshes to an enabled panel with an unlocked level selected.
/// </summary>
public class MapRaceLevelPanel : MapLevelPanel
{
    public MapUnlockStuntButton unlockButton;
    public GameObject levelLockedItems;
    public GameObject levelUnlockedItems;
    public GameObject levelAvailableItems;
    public GameObject levelNotAvailableItems;

    public GameObject waitingForPlayersItems;

    public GameObject playerData;
    public FriendScore playerScore;
    public UILabel trophiesAmount;
    public UILabel maxTrophiesAmount;

    public GameObject statusText;

    private bool panelEnabled;
    private LevelIdentifier lastLevelIdentifier;

    private void OnEnable()
    {
        State.Messenger.connectionStateChanged += UpdateRaceOpponentsAndPanel;
        State.Messenger.raceHighscoresReceived += RefreshRacingPanel;
        State.Messenger.syncProgress += OnSyncProgress; ;

        UpdateRaceOpponentsAndPanel();
        // Set after the first refresh, so LevelSelected knows whether it must refresh by itself.
        // While the panel is disabled, OnEnable does the refresh instead.
        panelEnabled = true;
    }

    private void OnDisable()
    {
        State.Messenger.connectionStateChanged -= UpdateRaceOpponentsAndPanel;
        State.Messenger.raceHighscoresReceived -= RefreshRacingPanel;
        State.Messenger.syncProgress -= OnSyncProgress;

        panelEnabled = false;
    }

    private void OnSyncProgress(bool progressChanged)
    {
        if (!progressChanged)
        {
            return;
        }
        UpdateRaceOpponentsAndPanel();
    }

    protected override void LevelSelected(LevelIdentifier levelIdentifier, LevelUnlockRequirements unlockRequirements, MapDialogPreview mapDialogPreviewInstance, bool levelUnlocked)
    {
        // Stored first, because every later refresh reads this field rather than a parameter.
        lastLevelIdentifier = levelIdentifier;

        levelLockedItems.SetActive(!levelUnlocked);
        levelUnlockedItems.SetActive(levelUnlocked);

        mapDialogPreviewInstance.LockPreview(!levelUnlocked);

        if (!levelUnlocked)
        {
            mapDialogPreviewInstance.SetChain(true);
            UpdatePanelDimensions(0);
            // A locked race level always gets an unlock button marked unlockable, and no extra
            // panel rows.
            unlockButton.LevelSelected(levelIdentifier, unlockRequirements, true);
        }
        else
        {
            UpdatePanelDimensions(2); // new best label + separator

            if(panelEnabled)
                UpdateRaceOpponentsAndPanel();

            // The race introduction speech plays on the first unlocked race selection and is
            // marked completed right away.
            if(!SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.RaceIntroduction))
            {
                SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(SpeechCharacter.Franky, UIScreenPosition.Left, null, new TextKey("tutorial.raceintroduction"));
                SingletonManager.TutorialManager.CompleteTutorial(TutorialType.RaceIntroduction);
            }
        }
    }

    private void UpdateRaceOpponentsAndPanel()
    {
        if (lastLevelIdentifier == null)
        {
            return;
        }

        // Being active, the unlocked items mark the selected level as unlocked, because
        // LevelSelected sets them from that flag.
        if (!levelUnlockedItems.activeSelf)
        {
            return;
        }

        RacingLevelConfiguration race = LevelManager.GetRaceConfiguration(lastLevelIdentifier);

        // Opponents are updated when the level manager finds it needed, and then the panel is
        // drawn from the same configuration.
        LevelManager.UpdateRaceOpponentsIfNeeded(race);

        RefreshRacingPanel(race);
    }

    private void RefreshRacingPanel(LevelIdentifier levelIdentifier)
    {
        // Highscore messages for levels other than the selected one are ignored.
        if (lastLevelIdentifier != levelIdentifier)
        {
            return;
        }

        RacingLevelConfiguration race = LevelManager.GetRaceConfiguration(lastLevelIdentifier);
        RefreshRacingPanel(race);
    }

    private void RefreshRacingPanel(RacingLevelConfiguration raceConfiguration)
    {
        OwnFlightData ownFlightData = SingletonManager.Progress.BestFlightDataInLevel(lastLevelIdentifier);
        
        // A missing configuration, a configuration that is not yet updated, or no best flight of
        // the player's own each show the not-available items and hide the rest.
        if (raceConfiguration == null || raceConfiguration.IsNotUpdated || ownFlightData == null)
        {
            levelNotAvailableItems.SetActive(true);

            levelAvailableItems.SetActive(false);
            waitingForPlayersItems.SetActive(false);
            playerData.SetActive(false);
        }
        else
        {
            // The player's best is wrapped as a recorded flight, labelled with the localized "you"
            // text and the linked platform ids, so the same friend-score widget can show it.
            RecordedFlight ownBestHistoryFlight = new RecordedFlight(new PlayerRef(Language.GetText("social.you", (string)null), SingletonManager.AccountManager.LinkedPlatformIds), ownFlightData.levelVersion, ownFlightData.score, ownFlightData.distance, ownFlightData.timeInSeconds, ownFlightData.starsAchieved, null, BirdType.Undefined);
            BirdType bestFlightBird = ReplayManager.DetectReplayBirdType(ownBestHistoryFlight.replay);

            playerScore.ShowFriendData(ownBestHistoryFlight.playerRef.name, SingletonManager.AccountManager.GetProfileImage(ownBestHistoryFlight.playerRef.ids, false), ownBestHistoryFlight.distance, ownBestHistoryFlight.time, false, bestFlightBird);

            // Trophies are capped at the race maximum: 12 earned with a maximum of 10 shows as 10
            // next to /10.
            trophiesAmount.text = Mathf.Min((int)ownFlightData.Trophies,(int)raceConfiguration.MaxTrophies).ToString("D");
            maxTrophiesAmount.text = "/" + raceConfiguration.MaxTrophies.ToString("D");
            playerData.SetActive(true);

            levelNotAvailableItems.SetActive(false);

            trophiesAmount.MarkAsChanged();

            // While the race is updating, the waiting-for-players items replace the available
            // items.
            if (raceConfiguration.IsUpdating)
            {
                levelAvailableItems.SetActive(false);
                waitingForPlayersItems.SetActive(true);
            }
            else
            {
                // Reaching the maximum counts as a win. The rank line also needs the player to be
                // in the roster and authenticated; otherwise the max-trophies text is shown.
                bool hasWon = (int) ownFlightData.Trophies >= raceConfiguration.MaxTrophies;
                statusText.SetActive(true);
                var textHandler = statusText.GetComponent<TextHandler>();

                var overallRanking = SingletonManager.ProgressManager.RaceOpponentScores.GetPlayerRankingForLevel(lastLevelIdentifier);
                if (hasWon)
                {
                    if (overallRanking.IsPlayerInRoster && SingletonManager.AccountManager.IsAuthenticated)
                    {
                        var position = overallRanking.PlayerPosition;
                        textHandler.Key = new TextKey("multiplayer.globalranking", Language.GetRankText(position));
                    }
                    else
                    {
                        textHandler.Key = new TextKey("multiplayer.maxtrophies");
                    }
                }
                else
                {
                    textHandler.Key = new TextKey("multiplayer.mapdialog.normal");
                }

                levelAvailableItems.SetActive(true);
                waitingForPlayersItems.SetActive(false);
            }
        }
    }
}
