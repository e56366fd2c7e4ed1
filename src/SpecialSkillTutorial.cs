/*
 * Special skill tutorial step for the active bird, run by TutorialManager through Prepare,
 * IsRelevant, Start, Update and Clean. Prepare fixes the bird's skill, the tutorial type it maps
 * to, and whether the first special skill tutorial was already done. The first Update hides the
 * button and schedules StartTeaching after two seconds. StartTeaching shows one or two speech
 * messages and slows time. The dialog callback calls EndTutorial, which restores time and sets
 * Finished so the next Update reports completion. Clean restores the button's collider, alpha and
 * layer, and the restore depends on whether the skill is Revival.
 */
using PlayerPhysics;
using State;
using UnityEngine;

/// <summary>
/// Special skill tutorial:
/// 
/// * The special skill button is disabled and hidden at the start of the game.
/// * The tutorial message is shown after a delay of two seconds.
/// * Time is slowed down and the special skill button is revealed.
/// * When the dialog is closed, the special skill button is enabled.
/// * The tutorial is considered finished when the dialog is closed.
/// </summary>
public class SpecialSkillTutorial : Tutorial
{
    private enum State
    {
        Started,
        WaitingForDialog,
        Finished
    }

    private State state;
    private GameplayPanel gameplayPanel;
    private EffectType currentSkill;
    private bool firstSpecialSkillTutorialCompleted;
    private GameObject tutorialIndicator;

    /// <summary>
    /// Set in Prepare from GetSpecialSkillTutorialType, so the manager sees a different tutorial
    /// type for each bird skill.
    /// </summary>
    public TutorialType type { get; private set; }

    public void Prepare()
    {
        currentSkill = SingletonManager.BirdManager.activeBird.speciality;
        type = GetSpecialSkillTutorialType(currentSkill);
        // Cached once per Prepare. It selects the dialog path in StartTeaching and decides whether
        // Finished also records FirstSpecialSkill.
        firstSpecialSkillTutorialCompleted = SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.FirstSpecialSkill);
    }

    public bool IsRelevant()
    {
        // Any bird with a speciality qualifies. EffectType.None makes the step irrelevant.
        return currentSkill != EffectType.None;
    }

    public void Start()
    {
        state = State.Started;
        gameplayPanel = SingletonManager.StateManager.MenuManager.gameplayPanel;
        tutorialIndicator = gameplayPanel.specialPowerButton.transform.Find("TutorialIndicator").gameObject;
    }

    public void Clean()
    {
        // The button is only touched after Update has left Started, because only then has it been
        // hidden or faded.
        if (state != State.Started)
        {
            tutorialIndicator.SetActive(false);

            var wasRevival = currentSkill == EffectType.Revival;
            // A Revival button stays unclickable and fades to 0.33 alpha. Every other skill fades
            // back to full alpha with its collider on.
            gameplayPanel.specialPowerButton.collider.enabled = !wasRevival;
            var button = gameplayPanel.specialPowerButton;
            var tween = TweenAlpha.Begin(button.gameObject, 1, wasRevival ? 0.33f : 1);
            var fill =  button.transform.Find("Fill");
            fill.GetComponent<UISprite>().alpha = 0.5f;

            // Clearing first keeps repeated Clean calls from stacking layer-restore callbacks on
            // the same tween.
            tween.onFinished.Clear();
            // Restore correct layer
            tween.onFinished.Add(new EventDelegate(() =>
            {
                MiscUtils.SetLayerRecursively(gameplayPanel.specialPowerButton.gameObject, LayerMask.NameToLayer("Everyplay UI"));
            }));
        }
    }

    public bool Update()
    {
        switch (state)
        {
            case State.Started:
                // Leaving Started at once makes the hide-and-schedule setup run a single time.
                state = State.WaitingForDialog;
                gameplayPanel.specialPowerButton.gameObject.SetActive(false);

                // Throw special skill message after 2 seconds
                SingletonManager.TimeManager.NotifyAfter(2.0f, StartTeaching);
                return false;

            case State.WaitingForDialog:
                // Nothing to do here: EndTutorial, called from the dialog callback, moves the
                // state on.
                return false;

            case State.Finished:
                if (!firstSpecialSkillTutorialCompleted)
                {
                    // Recording FirstSpecialSkill is what later makes OutOfEnergyTutorial
                    // relevant.
                    SingletonManager.TutorialManager.CompleteTutorial(TutorialType.FirstSpecialSkill);
                }
                return true;

            default:
                return false;
        }
    }

    /// Returns the position of the dialog that it should work with
    private UIScreenPosition UpdateSpecialSkillPositionAndGetDialogPosition()
    {
        UIScreenPosition dominantHandPosition = SingletonManager.Settings.GetDominantTouchPosition();
        // The skill button goes on the side opposite the dominant hand and the dialog on the
        // dominant side. A Left dominant hand puts the button Right and the dialog Left. The
        // choice is saved in settings and applied to the panel when one exists.
        var specialSkillPosition = (dominantHandPosition == UIScreenPosition.Left) ? UIScreenPosition.Right : UIScreenPosition.Left;
        var dialogPosition = dominantHandPosition;
        SingletonManager.Settings.SetSpecialSkillPosition(specialSkillPosition);
        if (gameplayPanel != null)
        {
            gameplayPanel.SetSpecialSkillPosition(specialSkillPosition);
        }
        return dialogPosition;
    }

    private void StartTeaching()
    {
        // Skip the tutorial once we've died.
        if (!SingletonManager.StateManager.Alive)
        {
			// Returning here leaves the state at WaitingForDialog with no dialog open, so the step
			// stays active until the manager cleans it.
			return;
		}

		if (SingletonManager.StateManager.paused)
		{
			// While the game is paused, the check is retried every second until play resumes.
			SingletonManager.TimeManager.NotifyAfter(1.0f, StartTeaching);
			return;
		}

        // The button moves to UI Layer while it is taught. Clean's tween callback moves it back to
        // Everyplay UI.
        MiscUtils.SetLayerRecursively(gameplayPanel.specialPowerButton.gameObject, LayerMask.NameToLayer("UI Layer"));

        // The button stays unclickable and half transparent until EndTutorial turns its collider
        // on again.
        gameplayPanel.specialPowerButton.collider.enabled = false;
        gameplayPanel.specialPowerButton.GetComponent<UIPanel>().alpha = 0.5f;
        Reveal(gameplayPanel.specialPowerButton.gameObject);

        var characterType = GetCurrentCharacter();

        if (firstSpecialSkillTutorialCompleted)
        {
            var dialogPosition1 = (SingletonManager.Settings.SpecialSkillPosition == UIScreenPosition.Left) ? UIScreenPosition.Right : UIScreenPosition.Left;
            // Returning players get one bird message keyed by the lowercase character name, for
            // example Frida gives tutorial.bird.frida, and the message is placed opposite the
            // skill button.
            SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(characterType, dialogPosition1, delegate {
                EndTutorial();
            }, new TextKey("tutorial.bird." + characterType.ToString().ToLower()));
        }
        else
        {
            var dialogPosition2 = UpdateSpecialSkillPositionAndGetDialogPosition();
			SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(characterType, dialogPosition2, delegate(DialogManager.DialogEvent eventType) {
                // Between the two messages the indicator fades in. Any other event, such as
                // closing, hides it and ends the step.
                if (eventType == DialogManager.DialogEvent.ShowNextMessage)
                {
                    Reveal(this.tutorialIndicator);
                }
                else
                {
                    tutorialIndicator.SetActive(false);
                    EndTutorial();
                }
            }, new TextKey("tutorial.bird." + characterType.ToString().ToLower()), new TextKey("tutorial.specialskill"));
        }

        // Time is slowed only after the dialog has been requested. EndTutorial undoes it.
        Pause();
    }

    private void EndTutorial()
    {
        gameplayPanel.specialPowerButton.collider.enabled = true;
        state = State.Finished;
        Resume();
    }

    /// <summary>
    /// Every child sprite is set to alpha 0 and tweened to 1 over 0.5, so the whole button fades in
    /// together.
    /// </summary>
    private static void Reveal(GameObject button)
    {
        button.SetActive(true);
        var components = button.GetComponentsInChildren<UISprite>();
        foreach (var component in components)
        {
            component.alpha = 0;
            TweenAlpha.Begin(component.gameObject, 0.5f, 1);
        }
    }

    private static void Pause()
    {
        SingletonManager.TimeManager.ShiftTime(0.001f, 0.5f);
    }

    private static void Resume()
    {
        // Unlike OutOfEnergyTutorial, this restores time through ResetTime rather than by shifting
        // back to 1.
        SingletonManager.TimeManager.ResetTime();
    }

    /// Returns the tutorial type for the given special skill
    public TutorialType GetSpecialSkillTutorialType(EffectType skill)
    {
        // None and any unmapped skill both yield TutorialType.Energy. Only the unmapped case logs,
        // and only in debug builds.
        switch (skill)
        {
            case EffectType.ExtraEnergy:
                return TutorialType.SpecialSkillEnergy;

            case EffectType.SuperMagnet:
                return TutorialType.SpecialSkillSuperMagnet;

            case EffectType.Teleport:
                return TutorialType.SpecialSkillTeleport;

            case EffectType.Boost:
                return TutorialType.SpecialSkillBoost;

            case EffectType.Shield:
                return TutorialType.SpecialSkillShield;

            case EffectType.SlowMotion:
                return TutorialType.SpecialSkillSlowMotion;

            case EffectType.Revival:
                return TutorialType.SpecialSkillRevival;

            case EffectType.None:
                return TutorialType.Energy;

            default:
                if (SingletonManager.debug)
                {
                    Debug.LogError("Unknown special skill " + skill);
                }
                return TutorialType.Energy;
        }
    }

    public SpeechCharacter GetCurrentCharacter()
    {
        var currentBird = SingletonManager.BirdManager.activeBird.type;
        // Each known bird has a speech character of the same name. Any other bird falls back to
        // EvilDoctor.
        switch (currentBird)
        {
            case BirdType.Franky:
                return SpeechCharacter.Franky;

            case BirdType.Frida:
                return SpeechCharacter.Frida;

            case BirdType.Brainy:
                return SpeechCharacter.Brainy;

            case BirdType.Ramses:
                return SpeechCharacter.Ramses;

            case BirdType.PinkBat:
                return SpeechCharacter.PinkBat;

            case BirdType.Rocky:
                return SpeechCharacter.Rocky;

            case BirdType.Dragon:
                return SpeechCharacter.Dragon;

            case BirdType.Phoenix:
                return SpeechCharacter.Phoenix;

            default:
                if (SingletonManager.debug)
                {
                    Debug.LogError("Unknown bird " + currentBird);
                }
                return SpeechCharacter.EvilDoctor;

        }
    }
}
