/*
 * Runs the upgrade screen. Entering shows the upgrade view and resets time. OnEvent turns menu
 * events into transitions or purchases and passes anything else to the shop-enabled base state.
 * Starting a game may first consume lives; in that case a short delay is scheduled, and every
 * event except the delayed continue is ignored until it arrives. Purchases read the owned level
 * and price from the economy configuration and spend coins, or keys for the Speciality attribute.
 */
using System;
using DarkTonic.MasterAudio;

namespace State {
	class UpgradeState : AbstractShopEnabledState {
		private SessionParameters sessionParameters;
		private bool pendingDelayedGameStart;

		public UpgradeState(ReferenceHelper referenceHelper, SessionParameters sessionParameters) : base(StateId.Upgrade, referenceHelper) {
			this.sessionParameters = sessionParameters;
		}

		public override void Enter() {
			menuManager.ShowView(MenuManager.View.Upgrade);
			SingletonManager.TimeManager.ResetTime();
			// Cleared on each entry, so a delay left pending from an earlier visit cannot block
			// input.
			pendingDelayedGameStart = false;
		}

		public override void FadeInCompleted() {
			SingletonManager.StateManager.ShowDailyRewardIfNeeded();
		}

		public override Transition OnEvent(IGameEvent gameEvent) {
			if(pendingDelayedGameStart && gameEvent.type != GameEventType.DelayedContinue) {
				// Ignore inputs while waiting for delayed game start
				return null;
			}

			switch (gameEvent.type) {
				case GameEventType.Continue:
					if(!SingletonManager.Progress.ShouldConsumeLives()) {
						return StartGame();
					}

					// On success, shows one lost life, saves progress and fires DelayedContinue
					// after 0.25 seconds, so the loss is visible before the game starts. On
					// failure, the life status view opens instead.
					if (SingletonManager.Progress.ConsumeLives()) {
						pendingDelayedGameStart = true;
						menuManager.lifeLevelIndicator.ShowLostLives(1);
                        SingletonManager.ProgressManager.SaveProgressState(true);
						SingletonManager.TimeManager.NotifyAfter(0.25f, () => {
							SingletonManager.StateManager.TriggerEvent(GameEventType.DelayedContinue);
						});
						return null;
					} else {
						menuManager.ShowView(MenuManager.View.LifeStatus);
						return null;
					}
				case GameEventType.DelayedContinue:
					return StartGame();
				case GameEventType.SelectBird:
					return Transition.FadeOutAndIn(StateId.BirdSelection);
				case GameEventType.GoBack:
					if (menuManager.upgradePanel.upgradeTutorialStarted) {
						return null; // Do not allow to go back to the map during tutorial
					}
					return Transition.FadeOutAndIn(StateId.Map);
				case GameEventType.GoToMap:
					return Transition.FadeOutAndIn(StateId.Map);
				case GameEventType.BuyUpgrade:
					// The cast assumes each BuyUpgrade event is a ValueEvent that carries the
					// attribute.
					var buyEvent = (ValueEvent<BirdAttribute>) gameEvent;
					HandleUpgrade(buyEvent.value);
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

		private Transition StartGame() {
			// Counts game starts since the last upgrade and resets the stunt restart count before
			// fading to game initialization.
			SingletonManager.StateManager.timesUpgradePanelOpenedSinceLastUpgrade++;
			sessionParameters.ResetStuntRestartsCount();
			return Transition.FadeToGameInitialization();
		}

		public override void Exit() {
			base.Exit();
			SingletonManager.ProgressManager.SaveProgressState(false);
			// Stop background sound of upgrade screen which may still be going on when we exit the state through the back button
			MasterAudio.StopBus("UpgradeSounds");
		}

		void HandleUpgrade(BirdAttribute attribute){
			var birdType = sessionParameters.birdType;
			
			var currentlyOwnedLevel = SingletonManager.Progress.GetUpgradeLevel (birdType, attribute);
			var economyParams = ConfigurationManager.EconomyParameters.GetBirdEconomyParams(birdType);
			var attributeParams = economyParams.GetAttributeParams(attribute);
			var maxLevel = attributeParams.GetMaxLevel();

			// Nothing happens at max level. Otherwise the next level's price is checked against
			// the matching currency, and a shortfall opens the matching shop dialog.
			if (currentlyOwnedLevel < maxLevel) {
				var nextLevel = currentlyOwnedLevel + 1;
				var nextLevelPrice = attributeParams.GetPrice(nextLevel);

				bool payWithCoins = attribute != BirdAttribute.Speciality;
				if (payWithCoins) {
					if (SingletonManager.Progress.Coins >= nextLevelPrice) {
						// The price goes in the coin argument with zero keys; the Speciality
						// branch below swaps the two.
						SingletonManager.Progress.UpgradeBird(birdType, attribute, nextLevel, nextLevelPrice, 0);
						menuManager.upgradePanel.SkillUpgraded(attribute);
					} else {
						menuManager.OpenShopDialog (new TextKey ("shop.recommendation.missingcoins"), new TextKey ("shop.recommendation.message"), ShopDialogType.Coins);
					}
				} else {
					if (SingletonManager.Progress.Keys >= nextLevelPrice) {
						SingletonManager.Progress.UpgradeBird(birdType, attribute, nextLevel, 0, nextLevelPrice);
						menuManager.upgradePanel.SkillUpgraded(attribute);
					} else {
						menuManager.OpenShopDialog (new TextKey ("shop.recommendation.missingkeys"), new TextKey ("shop.recommendation.message"), ShopDialogType.Keys);
					}
				}
			}
		}
	}
}
