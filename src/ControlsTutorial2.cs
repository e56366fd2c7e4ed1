/// <summary>
/// Controls tutorial, the first lesson of the tutorial level:
///
/// * Franky tells the player to learn to fly, then the joystick tutorial teaches holding and steering.
/// * The tutorial is considered finished when the bird reaches the end tunnel of the level.
/// </summary>
public class ControlsTutorial2 : Tutorial
{
    // Section starts of the tutorial level, as in LevelInstance.LastCheckpointForTutorial.
    private const float EndTunnelDistance = 560f;

    public static readonly TextKey ControlsMainMessageKey = new TextKey("tutorial.controls.main");
    public static readonly TextKey ControlsSubMessageKey = new TextKey("tutorial.controls.sub");

    private JoystickTutorial joystickTutorial;
    private bool dialogShown;

    public TutorialType type
    {
        get { return TutorialType.Controls; }
    }

    public void Prepare()
    {
    }

    public bool IsRelevant()
    {
        return SingletonManager.LevelManager.currentLevel.levelParameters.Identifier.levelType == LevelType.Tutorial;
    }

    public void Start()
    {
        joystickTutorial = SingletonManager.StateManager.MenuManager.gameplayPanel.joystickTutorial;
        joystickTutorial.Initialize();
        dialogShown = false;
    }

    public void Clean()
    {
        joystickTutorial.HideMessage();
    }

    public bool Update()
    {
        if (SingletonManager.Player == null || !SingletonManager.StateManager.Alive)
        {
            return false;
        }

        if (!dialogShown)
        {
            dialogShown = true;
            joystickTutorial.Pause();
            SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(
                SpeechCharacter.Franky,
                UIScreenPosition.Left,
                (eventType) =>
                {
                    TouchArea.touchEnabled = true;
                    joystickTutorial.ShowMessage(ControlsMainMessageKey, ControlsSubMessageKey);
                    joystickTutorial.EnableTeaching();
                },
                new TextKey("tutorial.controls.learntofly"));
            return false;
        }

        return SingletonManager.Player.transform.position.x > EndTunnelDistance;
    }
}
