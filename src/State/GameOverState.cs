/*
 * Shows the game-over screen and records the run's results. Enter snapshots the previous
 * experience, coins, keys, stars, trophies and best results into GameOverPanel before
 * UpdateResults changes them, so the panel can show both before and after. It then logs analytics
 * for each level type, writes progress log records, and collects a reward for each level-up,
 * keeping the count in SessionParameters. After showing the view and submitting analytics, it
 * schedules StopGame for one second later. Navigation events first hand out pending level-up
 * rewards, consuming the event if any were pending.
 */
#region

using System;
using System.Collections.Generic;
using Connection;
using DarkTonic.MasterAudio;
using Generation;
using UnityEngine;

#endregion

namespace State
{
    /// <summary>
    /// State showing the game over screen.
    /// </summary>
    internal class GameOverState : AbstractGameplayState
    {
        #region Fields

        private SessionParameters sessionParameters;
        private ICancellable stopGameCancellable;
        private AccountManager accountManager;
        /// <summary>
        /// Captured in Enter so that Restart can choose between the upgrade screen and a direct
        /// restart.
        /// </summary>
        private LevelIdentifier currentLevelIdentifier;

        #endregion

        #region Constructors and Destructors

        public GameOverState(ReferenceHelper referenceHelper, SessionParameters sessionParameters, GameSession gameSession)
            : base(StateId.GameOver, referenceHelper, gameSession)
        {
            this.sessionParameters = sessionParameters;
        }

        #endregion

        #region Public Methods

        public override void Enter()
        {
            MasterAudio.StopBus("Gameplay");

            DistanceTracker distanceTracker = SingletonManager.DistanceTracker;
            GoalManager goalManager = SingletonManager.StateManager.GoalManager;
            LevelInstance currentLevel = levelManager.currentLevel;
            currentLevelIdentifier = currentLevel.levelParameters.Identifier;

            float maxDistance = distanceTracker.MaxDistanceThisRun;
            float playtime = SingletonManager.StateManager.TimeSpentInGameSession;
            Crashlytics.Log("GameOver: Distance=" + maxDistance + ", Playtime=" + playtime);

            GameProgress progress = SingletonManager.Progress;
            int previousLevel = progress.GetCurrentLevel();
            int previousExperience = progress.Experience;
            int previousStarsAchieved = progress.StarsAchievedInLevel(currentLevelIdentifier);
            int previousTrophiesAchieved = progress.TrophiesAchievedInLevel(currentLevelIdentifier);

            GameOverPanel gameOverPanel = menuManager.gameOverPanel;
            gameOverPanel.PreviousExperience = previousExperience;
            // Progress already includes this run's pickups, so subtracting them gives the earlier
            // total. For example, 500 coins with 40 collected gives 460.
            gameOverPanel.PreviousCoins = progress.Coins - currentLevel.CoinsCollected;
            gameOverPanel.PreviousKeys = progress.Keys - currentLevel.KeysCollected;
            gameOverPanel.KeysCollected = currentLevel.KeysCollected;
            gameOverPanel.CoinsCollected = currentLevel.CoinsCollected;
            gameOverPanel.PreviousStarsAchieved = previousStarsAchieved;
            gameOverPanel.PreviousTrophiesAchieved = previousTrophiesAchieved;
            gameOverPanel.PreviousBestTime = progress.BestTimeInLevel(currentLevelIdentifier);
            float previousBestDistance = progress.BestDistanceInLevel(currentLevelIdentifier);

            int goalsAchieved = goalManager.AchievedGoals.Count;
            // Runs only after all the snapshots above are taken; it returns whether this run set a
            // record.
            bool recordReached = progress.UpdateResults(currentLevelIdentifier, maxDistance, playtime, goalsAchieved, sessionParameters.birdType);
            if (recordReached)
            {
                messenger.NewRecordReached();
            }

            // Update level ups
            int currentLevel1 = progress.GetCurrentLevel();
            gameOverPanel.PendingLevelToReveal = progress.ExistsPendingLevelToReveal(currentLevelIdentifier.world, currentLevel1);

            var value = string.Format("level={0};distance={1};duration={2}", currentLevelIdentifier, maxDistance, playtime);
            switch (currentLevelIdentifier.levelType)
            {
                case LevelType.Endless:
                    if (recordReached)
                    {
                        // For each new 100-unit mark past the previous best, one Distance event is
                        // logged, capped at 2500. For example, a previous best of 230 and a run of
                        // 570 log "0300", "0400" and "0500".
                        int maxHundreds = System.Math.Min(25, Mathf.FloorToInt(maxDistance / 100f));
                        for (int i = Mathf.FloorToInt(previousBestDistance / 100f) + 1; i <= maxHundreds; ++i)
                        {
                            string distance = (i * 100).ToString("0000");
                            GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Progress, "Distance", currentLevelIdentifier.levelName + ":" + distance, hit: false);
                        }

                        value += string.Format(";coins={0};keys={1}", currentLevel.CoinsCollected, currentLevel.KeysCollected);
                    }

                    break;
                case LevelType.Stunt:
                    // For each star above the previous count, one Stars event and one timing in
                    // milliseconds are logged. For example, going from 1 star to 3 logs stars 2
                    // and 3.
                    for (int i = previousStarsAchieved + 1; i <= goalsAchieved; ++i)
                    {
                        var duration = SingletonManager.Progress.GetAccumulatedPlayTime(currentLevelIdentifier);
                        GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Progress, "Stars", i.ToString(), SingletonManager.Progress.GetNumberOfAttempts(currentLevelIdentifier));
                        GoogleAnalyticsHelper.LogTiming(GoogleAnalyticsCategory.Progress, duration * 1000, "Stars", i.ToString());
                    }

                    value += string.Format(";stars={0}", goalsAchieved);
                    break;
                case LevelType.Racing:
                    // Trophies are read after UpdateResults and compared with the snapshot taken
                    // before it.
                    int newTrophies = progress.TrophiesAchievedInLevel(currentLevelIdentifier);
                    for (int i = previousTrophiesAchieved + 1; i <= newTrophies; ++i)
                    {
                        var duration = SingletonManager.Progress.GetAccumulatedPlayTime(currentLevelIdentifier);
                        GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Progress, "Trophies", i.ToString(), SingletonManager.Progress.GetNumberOfAttempts(currentLevelIdentifier));
                        GoogleAnalyticsHelper.LogTiming(GoogleAnalyticsCategory.Progress, duration * 1000, "Trophies", i.ToString());
                    }

                    // A race counts as won when at least one goal was achieved.
                    value += string.Format(";win={0};currentTrophies={1}", goalsAchieved > 0, newTrophies);
                    break;
            }

            // Bird Upgrade ProgressManager accounting
            var bird = birdManager.activeBird.type.ToString();
            // Builds "<bird type>;level;level…" with one upgrade level per BirdAttribute value,
            // used in both the game_over and new_record records.
            foreach (var upgrade in System.Enum.GetValues(typeof(BirdAttribute)))
            {
                bird += ";" + progress.GetUpgradeLevel(birdManager.activeBird.type, (BirdAttribute) upgrade);
            }
            progress.LogProgress("game_over", value, bird);


            // Compute level up rewards
            sessionParameters.levelUpCount = Math.Max(0, currentLevel1 - previousLevel);

            // The level-up count stored just above is never negative; going from level 4 to 6
            // stores 2, and one reward is collected and logged for each of levels 5 and 6.
            if (currentLevel1 > previousLevel)
            {
                menuManager.lifeLevelIndicator.WaitForReward(true);

                for (int level = previousLevel + 1; level <= currentLevel1; ++level)
                {
                    progress.CollectLevelUpReward();
                    GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Progress, "LevelUp", level.ToString());
                    progress.LogProgress("level_up", level.ToString(), String.Empty);
                }
            }

            // The panel gets the count now, before GiveNewXpLevelPendingRewards later resets the
            // session value to zero.
            gameOverPanel.LevelUpRewardAvailableCount = sessionParameters.levelUpCount;

            if (distanceTracker.NewRecord)
            {
                // Log new record
                progress.LogProgress("new_record", value, bird);
            }

            progress.UpdateUnlockableItemsToShow();

            menuManager.ShowView(MenuManager.View.GameOver);

            GA_Queue.ForceSubmit();
            GoogleAnalyticsHelper.ForceSubmit();
            
            SingletonManager.ProgressManager.UpdateProgress(true);

            // Wait a bit until the animation starts before stopping the game
            stopGameCancellable = SingletonManager.TimeManager.NotifyAfter(1f, StopGame);
        }

        /// <summary>
        /// Called through the timer scheduled at the end of Enter; Exit cancels that timer if it is
        /// still pending.
        /// </summary>
        private void StopGame()
        {
            // Speed up to the next state
            SingletonManager.TimeManager.ShiftTime(0f, 2f, null);
        }

        public override Transition OnEvent(IGameEvent gameEvent)
        {
            switch (gameEvent.type)
            {
                case GameEventType.Restart:
                    // Each navigation event first checks for pending level-up rewards. If any are
                    // pending, the reward view is shown and null keeps this state; since the count
                    // is then zero, the next identical event navigates.
                    if (GiveNewXpLevelPendingRewards())
                    {
                        return null;
                    }
                    // Endless levels restart through the upgrade screen, while other level types
                    // restart directly.
                    if (this.currentLevelIdentifier.levelType == LevelType.Endless)
                    {
                        return TransitionToUpgrade();
                    }
                    else
                    {
                        return RestartGame();
                    }
                case GameEventType.Continue:
                    if (GiveNewXpLevelPendingRewards())
                    {
                        return null;
                    }
                    return Transition.FadeOutAndIn(StateId.Map);
                case GameEventType.GoToMap:
                case GameEventType.GoBack:
                    if (GiveNewXpLevelPendingRewards())
                    {
                        return null;
                    }
                    return Transition.FadeOutAndIn(StateId.Map);
                case GameEventType.SelectBird:
                    if (GiveNewXpLevelPendingRewards())
                    {
                        return null;
                    }
                    return Transition.FadeOutAndIn(StateId.BirdSelection);
                case GameEventType.PlayBackVideo:
                    EveryplayWrapper.EndGame();
                    menuManager.gameOverPanel.ShowShareDialog();
                    return null;
                case GameEventType.CheckLevelUpReward:
                    // Shows pending rewards without navigating, whatever the result.
                    GiveNewXpLevelPendingRewards();
                    return null;
                default:
                    return base.OnEvent(gameEvent);
            }
        }

        public override void PrepareToExit()
        {
            menuManager.gameOverPanel.HideLogoInstantly();
        }

        public override void Exit()
        {
            menuManager.lifeLevelIndicator.WaitForReward(false);

            // Gameplay cleanup is always requested when leaving the game-over screen.
            cleanupGameplayOnExit = true;
            stopGameCancellable.Cancel();

            MasterAudio.StopBus("GameOverSounds");
            base.Exit();
        }

        #endregion

        private bool GiveNewXpLevelPendingRewards()
        {
            // All pending level-ups are handled by a single reward view, whatever the count; the
            // rewards were already collected in Enter.
            if (sessionParameters.levelUpCount > 0)
            {
                sessionParameters.levelUpCount = 0;

                menuManager.ShowView(MenuManager.View.NewLevelReward);
                UniRate.Instance.LogEvent(false);

                TrackLevelUpToFacebook();

                return true;
            }

            return false;
        }

        private static void TrackLevelUpToFacebook()
        {
            var parameters = new Dictionary<string, object>();
            // Sends the current level, read after the level-ups have been applied.
            parameters["fb_level"] = SingletonManager.Progress.GetCurrentLevel();
            FB.AppEvents.LogEvent("fb_mobile_level_achieved", parameters: parameters);
        }
    }
}
