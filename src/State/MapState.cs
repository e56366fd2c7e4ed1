/*
 * Runs the world map screen. Enter resets the audio to the menu playlist and may request an
 * interstitial ad. It retries sign-in once per run and refreshes configuration, server time and
 * offers. It shows the 3D map and may reveal a limited-time offer. OnEvent turns map actions into
 * a move to bird selection or into level unlocks paid with coins or keys. Every unlock goes
 * through UnlockLevel, and coins or keys are only charged once it reports success. Exit stops the
 * map ambience and turns the main camera back on, which Enter had switched off.
 */
using System;
using Analytics;
using DarkTonic.MasterAudio;
using Generation;
using Progress;
using UnityEngine;

namespace State
{
    internal class MapState : AbstractShopEnabledState
    {
        /// <summary>
        /// Sound name shared by Enter, which starts it, and Exit, which stops it.
        /// </summary>
        private const string AmbientSound = "AmbientMap";
        private const string MapSeagulls = "MapSeagulls";

        /// <summary>
        /// Shared with the other states; SelectLevel writes the chosen level into it before moving
        /// to bird selection.
        /// </summary>
        private SessionParameters sessionParameters;

        public MapState(ReferenceHelper referenceHelper, SessionParameters sessionParameters) : base(StateId.Map, referenceHelper)
        {
            this.sessionParameters = sessionParameters;
        }

        public override void Enter()
		{
			MasterAudio.StopMixer();
			MasterAudio.ChangePlaylistByName("Menu", true);

            // ShowInterstitial only asks for an ad when its own conditions hold, so calling it on
            // every map entry is expected.
            ShowInterstitial();

            // HasTriedAuthenticationAfterStartup makes this retry happen at most once while the
            // app is running, and only when the player is not signed in.
            if (!SingletonManager.AccountManager.IsAuthenticated && !SingletonManager.StateManager.HasTriedAuthenticationAfterStartup)
            {
                SingletonManager.StateManager.HasTriedAuthenticationAfterStartup = true;
                SingletonManager.AccountManager.RestartAuthentication(false);
            }

            // Check configuration updates only in the menu, so to avoid overriding config update timer during gameplay
            // In a multiplayer game, checking for updates during gameplay would also be a cheat because someone
            // could check for updates and wait for some configuration value to appear before stopping at the end of the run.
            ConfigurationManager.Refresh(false);

            SingletonManager.TimeManager.RefreshServerTime(false);

            FyberSDKManager.RefreshOffersIfNeeded();
            menuManager.lifeStatusPanel.WarmupLabels();

            menuManager.ShowView(MenuManager.View.Map);

            // The map has its own camera, so the main camera is switched off here and switched
            // back on in Exit.
            SingletonManager.MainCamera.enabled = false;

            // Detect unlockable items only once per app run, they are needed when exiting gameplay and even then we can
            // live with the one in memory instead of a persisted one.
            if (! sessionParameters.pendingLevelToRevealUpdated)
            {
                SingletonManager.Progress.UpdatePendingLevelToReveal();
                sessionParameters.pendingLevelToRevealUpdated = true;
            }

            menuManager.map3D.Show();

            EveryplayWrapper.EndGame();

            messenger.CoinsChanged();
            messenger.KeysChanged();

            LoadingIndicator.Hide();
            if (UniRate.Instance.ShouldPromptForRating())
            {
                UniRate.Instance.PromptIfNetworkAvailable();
            }

            SingletonManager.StateManager.playAchievementsManager.UpdateAchievementsIfNeeded();

            // The four-bird offer is checked before the three-bird one, so a player who already
            // has four birds gets the second offer with the number 3. That second offer also marks
            // the first offer as done.
            ShowLimitedTimeOffer(4, TutorialType.SecondTimeLimitedOffer);
            ShowLimitedTimeOffer(3, TutorialType.FirstTimeLimitedOffer);

            MasterAudio.PlaySoundAndForget(AmbientSound);
            MasterAudio.PlaySoundAndForget(MapSeagulls);

            // This runs a full collection while the menu is on screen, so the pause does not land
            // in gameplay.
            GC.Collect();
        }

        public override void FadeInCompleted()
        {
            SingletonManager.StateManager.ShowDailyRewardIfNeeded();
        }

        ///Handles to display of limited time offers for users
        private void ShowLimitedTimeOffer(int minimumBirdCount, TutorialType tutorialType)
        {
            // The offer stays hidden when any of these holds: too few unlocked birds, the offer
            // already shown, the last offer too recent (OfferTimeLeft must be at or below minus
            // MinimumSecondsBetweenOffers), a dialog already open, or map gestures turned off.
            if(SingletonManager.Progress.UnlockedBirdsCount() < minimumBirdCount ||
               SingletonManager.TutorialManager.IsTutorialCompleted(tutorialType) ||
               SingletonManager.Progress.OfferTimeLeft > -OffersManager.MinimumSecondsBetweenOffers ||
               (int)menuManager.dialogs.currentDialogId != (int)DialogManager.DialogId.None || menuManager.map3D.mapCamera.GesturesDisabled)
            {
                return;
            }

            //We want to be the first popup shared on screen.
            TimeLimitedOffer.popupNeedsToBeShown = true;

            SingletonManager.Progress.ActivateLimitedOffer();
            SingletonManager.TutorialManager.CompleteTutorial(tutorialType);

            // number labels the analytics event. It is 1 for the first offer, 2 for the second
            // when the first was already seen, and 3 when the second offer comes first and also
            // marks the first as completed.
            int number = 1;

            if (tutorialType == TutorialType.SecondTimeLimitedOffer)
            {
                number = 2;
                if (!SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.FirstTimeLimitedOffer))
                {
                    SingletonManager.TutorialManager.CompleteTutorial(TutorialType.FirstTimeLimitedOffer);
                    number = 3;
                }
            }

            GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Shop, "NewUserOffer", "Revealed" + number, null, false);

            if (SingletonManager.debug)
            {
                Debug.Log("Activating time limited offer: " + tutorialType);
            }
        }

        public override Transition OnEvent(IGameEvent gameEvent)
        {
            switch (gameEvent.type)
            {
                case GameEventType.SelectLevel:
                    // This cast throws if a SelectLevel event arrives without a LevelIdentifier
                    // value.
                    ValueEvent<LevelIdentifier> startLevelEvent = (ValueEvent<LevelIdentifier>)gameEvent;
                    sessionParameters.levelIdentifier = startLevelEvent.value;
                    return Transition.FadeOutAndIn(StateId.BirdSelection);

                case GameEventType.BuyLevel:
                    ValueEvent<LevelIdentifier> buyLevelEvent = (ValueEvent<LevelIdentifier>)gameEvent;
                    HandleEndlessLevelPurchase(buyLevelEvent.value);
                    return null;

                case GameEventType.UnlockStuntLevel:
                    ValueEvent<LevelIdentifier> openLevelEvent = (ValueEvent<LevelIdentifier>)gameEvent;
                    // LevelUnlocked is only sent when UnlockLevel reports success.
                    if (UnlockLevel(openLevelEvent.value)) {
                        messenger.LevelUnlocked(openLevelEvent.value);
                    }
                    return null;

                case GameEventType.InstantUnlockEndlessLevel:
                    ValueEvent<LevelIdentifier> instantUnlockEvent = (ValueEvent<LevelIdentifier>)gameEvent;
                    InstantUnlockEndlessLevel(instantUnlockEvent.value);
                    return null;

                case GameEventType.ShowSettings:
                	menuManager.ShowView(MenuManager.View.Settings);
                    return null;

                case GameEventType.ShowCredits:
					menuManager.ShowCredits();
                    return null;

                case GameEventType.HideCredits:
                    menuManager.HideCredits();
                    return null;

                case GameEventType.ShowDailyReward:
                    menuManager.ShowView(MenuManager.View.DailyReward);
                    return null;

                case GameEventType.GoBack:
                	// This shows a yes/no quit dialog sized 520 by 320. The app only quits on Yes;
                	// any other answer leaves the map unchanged.
                	menuManager.dialogs.ShowSmallDialog(new TextKey("exit.message"),
                	                                    new TextKey("exit.title"),
                        DialogManager.DialogId.YesNo,
                        520, 320,
                    	dialogEvent => {
                            if (dialogEvent == DialogManager.DialogEvent.Yes)
                            {
                                Application.Quit();
                            }
                        });
                    return null;
                default:
                    return base.OnEvent(gameEvent);
            }

        }

        public override void Exit()
        {
            MasterAudio.StopAllOfSound(AmbientSound);
            MasterAudio.StopAllOfSound(MapSeagulls);

            menuManager.map3D.gameObject.SetActive(false);

            SingletonManager.MainCamera.enabled = true;
        }

        /// <summary>
        /// If coins are short, the coins shop opens instead. Otherwise coins are deducted only
        /// after UnlockLevel succeeds. For example, a price of 800 with 1000 coins unlocks the
        /// level and leaves 200.
        /// </summary>
        private void HandleEndlessLevelPurchase(LevelIdentifier levelIdentifier) {
            int price = ConfigurationManager.EconomyParameters.GetEndlessLevelPrice(levelIdentifier);
            if (SingletonManager.Progress.Coins < price) {
                menuManager.OpenShopDialog(new TextKey("shop.recommendation.missingcoins"), new TextKey("shop.recommendation.message"), ShopDialogType.Coins);
            } else if (UnlockLevel(levelIdentifier)) {
                messenger.LevelUnlocked(levelIdentifier);
                SingletonManager.Progress.AddCoins(-price, true);
                if (SingletonManager.debug) {
                    Debug.Log("Purchased level " + levelIdentifier + " for " + price + " coins.");
                }
            }
        }

        private void InstantUnlockEndlessLevel(LevelIdentifier levelIdentifier)
        {
            // The key price depends on the level's world, not on the level itself.
            int price = ConfigurationManager.EconomyParameters.GetWorldInstantUnlockKeyPrice(levelIdentifier.world);
            if (SingletonManager.Progress.Keys < price)
            {
                menuManager.OpenShopDialog(new TextKey("shop.recommendation.missingkeys"), new TextKey("shop.recommendation.message"), ShopDialogType.Keys);
            }
            else if (UnlockLevel(levelIdentifier))
            {
                GoogleAnalyticsHelper.LogEvent(GoogleAnalyticsCategory.Progress, "InstantUnlock", levelIdentifier.world.ToString(), null, false);
                SingletonManager.Progress.AddKeys(-price, true);
                // On success this hides the instant-unlock panel and plays the reveal on the 3D
                // map, after the keys are deducted.
                menuManager.mapPanel.instantIslandUnlockPanel.Hide();
                menuManager.map3D.RevealAndUnlockEndlessLevel(levelIdentifier);

                if(SingletonManager.debug)
                {
                    Debug.Log("Unlocked island " + levelIdentifier + " for " + price + " keys.");
                }
            }
        }

        /// <summary>
        /// The code goes on only when MarkLevelAsUnlocked returns true. It then updates progress,
        /// logs analytics, plays the unlock sound and returns true. When MarkLevelAsUnlocked
        /// returns false, nothing else happens and callers skip charging and messages.
        /// </summary>
        private bool UnlockLevel(LevelIdentifier levelIdentifier) {
            bool alreadyUnlocked = SingletonManager.Progress.MarkLevelAsUnlocked(levelIdentifier);
            if (! alreadyUnlocked) return false;
            SingletonManager.ProgressManager.UpdateProgress(false);
            GoogleAnalyticsHelper.LogEventWithExperienceAndPlaytime(GoogleAnalyticsCategory.Progress, "UnlockLevel", GoogleAnalyticsHelper.GetLevelTrackingName(levelIdentifier), false);
            MasterAudio.PlaySoundAndForget("UnlockItem");
            return true;
        }

        private void ShowInterstitial()
        {
            // All three must hold: more than 5 stars in the Tropic world, some time already spent
            // in a game session, and no purchases on record.
            if (SingletonManager.LevelManager.StarsAchievedInWorld(World.Tropic)>5 &&
                SingletonManager.StateManager.TimeSpentInGameSession>0 &&
                !SingletonManager.Progress.HasTransactions)
            {
                FyberSDKManager.RequestInterstitial(HandleInterstitialResponse);
            }
        }

        private void HandleInterstitialResponse(bool adAvailable)
        {
            if (adAvailable)
            {
                FyberSDKManager.ShowInterstitial();
            }
            else if (SingletonManager.debug)
            {
                Debug.Log("Interstitial ad not available");
            }
        }
    }
}
