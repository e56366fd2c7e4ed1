/// <summary>
/// Braking tutorial, on the braking lesson level:
///
/// * Shortly after the start time is slowed down and the brake panel shows how to brake.
/// * The player's next touch closes the panel and time runs again.
/// * It is shown on every run of the level until the level has been finished with three stars.
/// </summary>
public class BrakingTutorial : Tutorial
{
    private const string BrakingLevelName = "Tropic_BrakingTutorial2";
    private const float SecondsBeforeHint = 1.5f;

    private enum State
    {
        Started,
        Waiting,
        Showing,
        Done
    }

    private State state;
    private GameplayPanel gameplayPanel;
    private TouchArea touchArea;

    public TutorialType type
    {
        get { return TutorialType.BrakingTutorialThreeStars; }
    }

    public void Prepare()
    {
    }

    public bool IsRelevant()
    {
        LevelIdentifier level = SingletonManager.StateManager.CurrentLevel;
        return level.levelName == BrakingLevelName && SingletonManager.Progress.StarsAchievedInLevel(level) < 3;
    }

    public void Start()
    {
        var menuManager = SingletonManager.StateManager.MenuManager;
        gameplayPanel = menuManager.gameplayPanel;
        touchArea = menuManager.GetComponent<TouchArea>();
        state = State.Started;
    }

    public void Clean()
    {
        if (state == State.Showing)
        {
            gameplayPanel.brakeTutorialPanel.SetActive(false);
        }
        state = State.Done;
    }

    public bool Update()
    {
        switch (state)
        {
            case State.Started:
                state = State.Waiting;
                SingletonManager.TimeManager.NotifyAfter(SecondsBeforeHint, ShowHint);
                break;

            case State.Showing:
                if (touchArea.JustPressed)
                {
                    gameplayPanel.ShowBrakeTutorial(false);
                    state = State.Done;
                }
                break;
        }
        return false;
    }

    private void ShowHint()
    {
        if (state != State.Waiting || !SingletonManager.StateManager.Alive)
        {
            return;
        }
        gameplayPanel.ShowBrakeTutorial(true);
        state = State.Showing;
    }
}
