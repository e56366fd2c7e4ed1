using UnityEngine;

// The hub of the user interface (on the object tagged MenuManager in the _UI scene): holds the panels and shows the one each state asks for.
public class MenuManager : MonoBehaviour
{
	public enum View
	{
		Map,
		BirdSelection,
		Upgrade,
		Gameplay,
		Pause,
		Collided,
		CrashedStunt,
		GameOver,
		Settings,
		LifeStatus,
		DailyReward,
		NewLevelReward
	}

	public Map3D map3D;
	public MapPanel mapPanel;
	public DialogManager dialogs;
	public GameplayPanel gameplayPanel;
	public SpecialPowerButton specialPowerButton;
	public PausePanel pausePanel;
	public PreGameOverPanel preGameOverPanel;
	public GameOverPanel gameOverPanel;
	public GameObject birdSelectionPanel;
	public UpgradePanel upgradePanel;
	public ShopPanel shopPanel;
	public SocialPanel socialPanel;
	public GameObject settingsPanel;
	public LifeLevelIndicator lifeLevelIndicator;
	public LifeStatusPanel lifeStatusPanel;
	public ScoreCountersPanel scoreCountersPanel;
	public AchievementsPanel achievementsPanel;
	public BirdAvatars birdAvatars;
	public GameObject dailyRewardPanel;
	public GameObject newLevelRewardPanel;
	public GameObject creditsPanel;
	public GameObject updateDialogPanel;
	public GameObject playerNamePrefab;
	public ReplayBirdUserInterface replayBirdUserInterface = new ReplayBirdUserInterface();

	// Screens replace one another; the other views open over the current screen and are closed by their own panels.
	public void ShowView(View view)
	{
		GameObject overlay = OverlayPanel(view);
		if (overlay != null)
		{
			overlay.SetActive(true);
			return;
		}
		mapPanel.gameObject.SetActive(view == View.Map);
		birdSelectionPanel.SetActive(view == View.BirdSelection);
		upgradePanel.gameObject.SetActive(view == View.Upgrade);
		gameplayPanel.gameObject.SetActive(view == View.Gameplay || view == View.Pause);
		pausePanel.gameObject.SetActive(view == View.Pause);
		preGameOverPanel.gameObject.SetActive(view == View.CrashedStunt);
		gameOverPanel.gameObject.SetActive(view == View.GameOver);
		settingsPanel.SetActive(false);
		lifeStatusPanel.gameObject.SetActive(false);
		lifeLevelIndicator.Show(view != View.Gameplay && view != View.Collided);
		if (view == View.Gameplay)
			gameplayPanel.goals.Refresh();
	}

	private GameObject OverlayPanel(View view)
	{
		switch (view)
		{
			case View.Settings:
				return settingsPanel;
			case View.LifeStatus:
				return lifeStatusPanel.gameObject;
			case View.DailyReward:
				return dailyRewardPanel;
			case View.NewLevelReward:
				return newLevelRewardPanel;
			default:
				return null;
		}
	}

	// A state change is starting: the panels opened over the old screen do not carry over.
	public void FadeOut()
	{
		settingsPanel.SetActive(false);
		shopPanel.gameObject.SetActive(false);
		lifeStatusPanel.gameObject.SetActive(false);
		dailyRewardPanel.SetActive(false);
		newLevelRewardPanel.SetActive(false);
		HideCredits();
	}

	public void ShowCredits()
	{
		creditsPanel.SetActive(true);
	}

	public void HideCredits()
	{
		creditsPanel.SetActive(false);
	}

	// Not enough coins or keys: offers the shop, opened at the products of the missing kind.
	public void OpenShopDialog(TextKey title, TextKey message, ShopDialogType type)
	{
		dialogs.ShowSmallDialog(message, title, DialogManager.DialogId.EnterShop, dialogDelegate: dialogEvent =>
		{
			if (dialogEvent != DialogManager.DialogEvent.Yes_OK)
				return;
			shopPanel.gameObject.SetActive(true);
			shopPanel.ScrollTo(type == ShopDialogType.Coins ? ShopPanel.FocusType.Coins : ShopPanel.FocusType.Keys);
		});
	}

	// After a challenge level, points once at the restart button.
	public void ShowRestartTutorial()
	{
		TutorialManager tutorialManager = SingletonManager.TutorialManager;
		if (tutorialManager.IsTutorialCompleted(TutorialType.RestartLevel) || !gameOverPanel.stuntRestartNavigationButton.activeInHierarchy)
			return;
		gameOverPanel.restartTutorialIndicator.SetActive(true);
		tutorialManager.CompleteTutorial(TutorialType.RestartLevel);
	}

	// Plays, from its start (or its end when reversed), every tweener of the group on the object and its children.
	public static void PlayTweenGroup(GameObject target, int group, bool reverse, bool instant, bool includeInactive)
	{
		foreach (UITweener tweener in target.GetComponentsInChildren<UITweener>(includeInactive))
		{
			if (tweener.tweenGroup != group)
				continue;
			if (instant)
			{
				tweener.tweenFactor = reverse ? 0f : 1f;
				tweener.Sample(tweener.tweenFactor, true);
				tweener.enabled = false;
				continue;
			}
			tweener.tweenFactor = reverse ? 1f : 0f;
			if (reverse)
				tweener.PlayReverse();
			else
				tweener.PlayForward();
		}
	}
}
