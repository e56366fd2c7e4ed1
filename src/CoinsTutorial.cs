/// <summary>
/// Coins tutorial, the second lesson of the tutorial level (after the controls tutorial):
///
/// * Time is slowed down and Franky points at the coins of the end tunnel; then the joystick tutorial goes on with the
///   coins message and the touch box, which a new touch on it answers.
/// * The tutorial is considered finished when the bird has passed the coins, short of the energy field.
/// </summary>
public class CoinsTutorial : Tutorial
{
    // The energy collectible of the next lesson lies at 675 (EnergyTutorial); its dialog opens before the bird gets there.
    private const float CoinsEndDistance = 640f;

    public static readonly TextKey MainMessageKey = new TextKey("tutorial.coins.main");
    public static readonly TextKey SubMessageKey = new TextKey("tutorial.coins.sub");

    private JoystickTutorial joystickTutorial;
    private bool dialogShown;

    public TutorialType type
    {
        get { return TutorialType.Coins; }
    }

    public void Prepare()
    {
    }

    public bool IsRelevant()
    {
        return SingletonManager.LevelManager.currentLevel.levelParameters.Identifier.levelType == LevelType.Tutorial &&
            SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.Controls);
    }

    public void Start()
    {
        joystickTutorial = SingletonManager.StateManager.MenuManager.gameplayPanel.joystickTutorial;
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
            joystickTutorial.gameObject.SetActive(false);
            SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(
                SpeechCharacter.Franky,
                UIScreenPosition.Left,
                (eventType) =>
                {
                    joystickTutorial.gameObject.SetActive(true);
                    joystickTutorial.ShowMessage(MainMessageKey, SubMessageKey);
                    // Time stays slowed until a touch on the touch box.
                    joystickTutorial.EnableTeaching();
                },
                new TextKey("tutorial.coins.bubble"));
            return false;
        }

        return SingletonManager.Player.transform.position.x > CoinsEndDistance;
    }
}
