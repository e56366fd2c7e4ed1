/*
 * Runs the energy step of the tutorial level as a three-state machine that the caller polls
 * through Update. On the first tick it pauses the joystick teaching, places a pooled energy pickup
 * and opens a two-message speech dialog. The dialog callbacks switch on energy drain and then move
 * to waiting for the player to pass a distance mark. Crossing that mark opens a closing dialog
 * whose callback runs the finish sequence, and Update returns true on that tick. Start must run
 * before Update because it subscribes to events and caches the joystick helper, prefab and player;
 * Clean unsubscribes and hands the pickup back.
 */
using UnityEngine;

public class EnergyTutorial : Tutorial
{
    /// <summary>
    /// Measured from the level's starting player x, not from world zero: the step ends once the
    /// player is more than this far to the right of the start.
    /// </summary>
    private const float EnergyFieldEndDistance = 704.5f;

    public readonly static TextKey SubMessageKey = new TextKey("tutorial.energy.glide");

    private enum State
    {
        Started,
        WaitingForDialogs,
        WaitingForEnergyCollection
    }

    private State state;
    private JoystickTutorial joystickTutorial;
    /// <summary>
    /// Keeps the glide hint from being re-shown on every OutOfEnergy event, and lets Collected hide
    /// it only when it is actually showing.
    /// </summary>
    private bool showingEnergyMessage;
    private GameObject energyPrefab;
    /// <summary>
    /// Pooled pickup; it is reused only while this tutorial still owns it.
    /// </summary>
    private GenericCollectible energy;
    private Bird player;
    private readonly Vector3 energyPosition = new Vector3(675f, -103f, 0f);

    public TutorialType type
    {
        get { return TutorialType.Energy; }
    }

    public void Prepare()
    {
    }

    public bool IsRelevant()
    {
        // Relevant only in a tutorial-type level, and only after the coins tutorial is completed.
        return SingletonManager.LevelManager.currentLevel.levelParameters.Identifier.levelType == LevelType.Tutorial &&
            SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.Coins);
    }

    public void Start()
    {
        global::State.Messenger.energyUpdated += OnEnergyUpdated;
        global::State.Messenger.tutorialRewind += OnTutorialRewind;
        joystickTutorial = SingletonManager.StateManager.MenuManager.gameplayPanel.joystickTutorial;
        state = State.Started;
        showingEnergyMessage = false;
        energyPrefab = Resources.Load<GameObject>("Energy");
        player = SingletonManager.Player;
    }

    public void Clean()
    {
        global::State.Messenger.energyUpdated -= OnEnergyUpdated;
        global::State.Messenger.tutorialRewind -= OnTutorialRewind;

        var gameplayPanel = SingletonManager.StateManager.MenuManager.gameplayPanel;
        gameplayPanel.joystickTutorial.Clean();
        // Puts the energy bar back on this layer, undoing the switch to the UI layer made when the
        // first dialog advanced.
        MiscUtils.SetLayerRecursively(gameplayPanel.energyBar, LayerMask.NameToLayer("Everyplay UI"));

        // The pickup is handed back only while this tutorial still owns it.
        if (energy != null && energy.IsOwner(this))
        {
            energy.ReturnedBy(this);
        }
    }

    public void GenerateEnergyIfNeeded()
    {
        // A new pickup is taken when none exists or this tutorial no longer owns the last one;
        // this runs both on the first tick and after a completed rewind.
        if (energy == null || !energy.IsOwner(this))
        {
            energy = SingletonManager.PoolManager.Take(energyPrefab, this, energyPosition).GetComponent<GenericCollectible>();
        }
    }

    public bool Update()
    {
        // Until a player exists, every tick reports not finished.
        if (player == null)
        {
            return false;
        }

        switch (state)
        {
            case State.Started:
                joystickTutorial.Pause();
                GenerateEnergyIfNeeded();
                joystickTutorial.messageContainer.gameObject.SetActive(false);
                joystickTutorial.gameObject.SetActive(false);
                SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(
                    SpeechCharacter.Franky,
                    UIScreenPosition.Left,
                    (eventType) =>
                    {
                        // On ShowNextMessage, drain starts and the energy bar slides in. Any other
                        // event re-shows the joystick, calls StartConsumingEnergy again (which
                        // resets energy to 0.4) and moves on to waiting for collection.
                        if (eventType == DialogManager.DialogEvent.ShowNextMessage)
                        {
                            var gameplayPanel = SingletonManager.StateManager.MenuManager.gameplayPanel;
                            StartConsumingEnergy();
                            // The tween is reset to factor 0 and its position is snapped to its
                            // start, so the slide-in plays from the beginning.
                            var tweener = gameplayPanel.energyBar.transform.Find("PositionTweener").GetComponent<TweenPosition>();
                            tweener.tweenFactor = 0f;
                            tweener.enabled = true;
                            tweener.transform.position = tweener.from;
                            MiscUtils.SetLayerRecursively(gameplayPanel.energyBar, LayerMask.NameToLayer("UI Layer"));
                            gameplayPanel.energyBar.SetActive(true);
                        }
                        else
                        {
                            joystickTutorial.gameObject.SetActive(true);
                            StartConsumingEnergy();
                            state = State.WaitingForEnergyCollection;
                        }
                    },
                    new TextKey("tutorial.coins.collected"),
                    new TextKey("tutorial.energy.firstmessage")
                    );
                // WaitingForDialogs does nothing; only the dialog callback moves the state on.
                state = State.WaitingForDialogs;
                return false;

            case State.WaitingForDialogs:
                return false;

            case State.WaitingForEnergyCollection:
                // Example: if the level's player start x is 100, the step ends when x exceeds
                // 804.5.
                if (player.transform.position.x > EnergyFieldEndDistance +
                    SingletonManager.LevelManager.currentLevel.levelParameters.playerPosition.x)
                {
                    joystickTutorial.Pause();
                    // Turns off JoystickTutorial's once-per-second check, so it cannot run Clean
                    // and CompleteTutorial while the closing dialog is open.
                    joystickTutorial.CheckTutorialIsCompleted = false;
                    SingletonManager.StateManager.MenuManager.gameplayPanel.GetComponent<LowEnergyIndicators>().StopWarningsImmediately();
                    SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(
                        SpeechCharacter.Franky,
                        UIScreenPosition.Left,
                        (eventType) =>
                        {
                            StartFinishSequence();
                        },
                        new TextKey("tutorial.energy.lastmessage")
                        );
                    return true;
                }
                break;
        }

        return false;
    }

    private static void StartConsumingEnergy()
    {
        SingletonManager.StateManager.gameSession.consumeEnergyDisabledForTutorial = false;
        // Drain restarts from a fixed level of 0.4.
        SingletonManager.StateManager.gameSession.energy = 0.4f;
    }

    private void StartFinishSequence()
    {
        // Restores normal time, then signals the finish. After 1.5 s it completes the joystick
        // tutorial, which then deactivates itself on its next Update.
        joystickTutorial.Resume();
        SingletonManager.StateManager.TriggerEvent(global::State.GameEventType.TutorialFinish);
        SingletonManager.Player.OnFinishLineReached();
        SingletonManager.Player.controlsArrow.SetVisible(false);
        SingletonManager.StateManager.TutorialFinishSequence = true;
        SingletonManager.TimeManager.NotifyAfter(1.5f, joystickTutorial.CompleteTutorial);
    }

    private void OnEnergyUpdated(EnergyUpdateType energyUpdateType)
    {
        // OutOfEnergy shows the glide hint once and Collected hides it. HeartAttack stops
        // teaching, restores time, and hides the message and the touch box at once.
        switch (energyUpdateType)
        {
            case EnergyUpdateType.OutOfEnergy:
                if (!showingEnergyMessage)
                {
                    showingEnergyMessage = true;
                    joystickTutorial.ShowMessage(Language.Empty, SubMessageKey);
                }
                break;

            case EnergyUpdateType.Collected:
                if (showingEnergyMessage)
                {
                    joystickTutorial.HideMessage();
                    showingEnergyMessage = false;
                }
                break;

            case EnergyUpdateType.HeartAttack:
                joystickTutorial.StopTeaching();
                joystickTutorial.Resume();
                joystickTutorial.HideMessage();
                joystickTutorial.HideTouchBox(true);
                showingEnergyMessage = false;
                break;
        }
    }

    private void OnTutorialRewind(bool completed)
    {
        // Only completed rewinds matter here: the pickup is restored, energy is set to 0.6 and the
        // cached player is re-read.
        if (!completed)
        {
            return;
        }

        GenerateEnergyIfNeeded();
        SingletonManager.StateManager.gameSession.energy = 0.6f;
        player = SingletonManager.Player;
    }
}
