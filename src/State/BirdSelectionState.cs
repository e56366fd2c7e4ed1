/*
 * Runs the screen where a bird is chosen or bought, and turns the screen's events into state
 * transitions. On entry it refreshes the unlockable items and shows the selection view. Once the
 * fade-in ends it lets the state manager offer a daily reward. Choosing a bird stores the choice
 * in the shared SessionParameters and moves on to the upgrade screen. Buying a bird either spends
 * keys or opens the shop dialog for keys. Events not matched here fall through to the shop-enabled
 * base class.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

namespace State
{
    /// <summary>
    /// Screen where the user can select or purchase birds.
    /// </summary>
    internal class BirdSelectionState : AbstractShopEnabledState
    {
        #region Fields

        /// <summary>
        /// Shared session object passed in by the constructor; this state writes the chosen bird
        /// type into it for the states that follow.
        /// </summary>
        private SessionParameters sessionParameters;

        #endregion

        #region Constructors and Destructors

        public BirdSelectionState(ReferenceHelper referenceHelper, SessionParameters sessionParameters)
            : base(StateId.BirdSelection, referenceHelper)
        {
            this.sessionParameters = sessionParameters;
        }

        #endregion

        #region Public Methods

        public override void Enter()
        {
            SingletonManager.Progress.UpdateUnlockableItemsToShow();
            menuManager.ShowView(MenuManager.View.BirdSelection);
        }

        public override void FadeInCompleted()
        {
            // Deferred until the fade-in has finished; the state manager decides whether a reward
            // is actually due.
            SingletonManager.StateManager.ShowDailyRewardIfNeeded();
        }

        public override Transition OnEvent(IGameEvent gameEvent)
        {
            switch (gameEvent.type)
            {
                case GameEventType.SelectBird:
                    ValueEvent<BirdType> selectBirdEvent = (ValueEvent<BirdType>) gameEvent;
                    // Blocky cannot be selected: the request is logged as an error and null is
                    // returned, so the state and session stay unchanged.
                    if (selectBirdEvent.value == BirdType.Blocky)
                    {
                        Debug.LogError("Trying to select Blocky bird");
                        return null;
                    }
                    sessionParameters.birdType = selectBirdEvent.value;
                    // Each new selection resets the stunt restart counter, which
                    // GameInitializationState decrements on every entry.
                    sessionParameters.ResetStuntRestartsCount();
                    return TransitionToUpgrade();
                case GameEventType.GoToMap:
                case GameEventType.GoBack:
                    // Both map and back navigation fade out of this screen to the map.
                    return Transition.FadeOutAndIn(StateId.Map);
                case GameEventType.BuyBird:
                    ValueEvent<BirdType> buyBirdEvent = (ValueEvent<BirdType>) gameEvent;
                    HandleBirdPurchase(buyBirdEvent.value);
                    // Returning null keeps this state active; the purchase result shows up through
                    // the dialog or the messenger instead.
                    return null;
                case GameEventType.ShowDailyReward:
                    menuManager.ShowView(MenuManager.View.DailyReward);
                    return null;
                case GameEventType.ForcePlayerToMap:
                    return Transition.FadeOutAndIn(StateId.Map);
                default:
                    return base.OnEvent(gameEvent);
            }
        }

        #endregion

        #region Routines

        private void HandleBirdPurchase(BirdType type)
        {
            var birdEconomyParameters = ConfigurationManager.EconomyParameters.GetBirdEconomyParams(type);

            // The purchase goes ahead when Keys is at least the price. For example, with a price
            // of 30, holding 30 keys buys the bird, while holding 29 opens the shop recommendation
            // for keys.
            if (SingletonManager.Progress.Keys < birdEconomyParameters.birdPrice)
            {
                menuManager.OpenShopDialog(new TextKey("shop.recommendation.missingkeys"), new TextKey("shop.recommendation.message"), ShopDialogType.Keys);
            }
            else
            {
                MasterAudio.PlaySoundAndForget("UnlockItem");
                // UnlockBird gets the price along with the type; progress is then updated, logged
                // to analytics, and broadcast through the messenger, in that order.
                SingletonManager.Progress.UnlockBird(type, birdEconomyParameters.birdPrice);
                SingletonManager.ProgressManager.UpdateProgress(false);
                GoogleAnalyticsHelper.LogEventWithExperienceAndPlaytime(GoogleAnalyticsCategory.Progress, "UnlockBird", type.ToString());
                messenger.BirdUnlocked(type);
                if (SingletonManager.debug)
                {
                    Debug.Log("Purchased bird " + type + " for " + birdEconomyParameters.birdPrice + " keys.");
                }
            }
        }

        #endregion
    }
}
