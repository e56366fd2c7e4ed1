namespace State
{
	// Base of the menu states from which the shop can be opened (Map, BirdSelection, Upgrade).
	internal abstract class AbstractShopEnabledState : AbstractState
	{
		protected AbstractShopEnabledState(StateId id, ReferenceHelper referenceHelper) : base(id, referenceHelper)
		{
		}

		public override Transition OnEvent(IGameEvent gameEvent)
		{
			switch (gameEvent.type)
			{
				case GameEventType.OpenShop:
					menuManager.shopPanel.gameObject.SetActive(true);
					return null;
				case GameEventType.ProductListFailed:
					ShopPanel.ShowUnknownError();
					return null;
				default:
					return base.OnEvent(gameEvent);
			}
		}
	}
}
