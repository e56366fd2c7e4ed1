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
    private bool answered;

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
        answered = false;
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
                    answered = true;
                    TouchArea.touchEnabled = true;
                    joystickTutorial.ShowMessage(ControlsMainMessageKey, ControlsSubMessageKey);
                    joystickTutorial.EnableTeaching();
                },
                new TextKey("tutorial.controls.learntofly"));
            return false;
        }

        // The special skill's bubble, two seconds into the flight, takes the place of one not answered yet (and its
        // answer): the player flies on without the touch box, with the message; the coins tutorial teaches the box.
        if (!answered && SingletonManager.StateManager.MenuManager.dialogs.currentDialogType == DialogManager.DialogType.None)
        {
            answered = true;
            TouchArea.touchEnabled = true;
            joystickTutorial.ShowMessage(ControlsMainMessageKey, ControlsSubMessageKey);
        }

        return SingletonManager.Player.transform.position.x > EndTunnelDistance;
    }
}
