/*
 * Out-of-energy tutorial step run by TutorialManager, which calls Prepare, then IsRelevant, then
 * Start, then Update each frame until it returns true, then Clean. An energyUpdated subscription
 * keeps the isOutOfEnergy flag current. Update walks a private state machine that polls that flag,
 * slows time, shows a speech dialog and waits for the special power button. The dialog's close
 * callback moves the state on, so the step needs both per-frame Update calls and that callback.
 */
using DarkTonic.MasterAudio;
using PlayerPhysics;
using State;
using UnityEngine;

/// <summary>
/// Out of energy tutorial:
/// 
/// * Every 0.2 seconds the tutorial checks whether the player ran out of energy while a special skill charge is available.
/// * The tutorial is skipped when the special skill button is pressed.
/// * It is not shown while the player is not gliding, an energy collectible is close by or the magnet holds energy.
/// * Time is slowed down and a speech dialog tells the player to use the special skill.
/// * The tutorial is considered finished when the user presses the special skill button.
/// </summary>
public class OutOfEnergyTutorial : Tutorial
{
    /// <summary>
    /// Started polls every 0.2 s. WaitForEnergy runs for one frame to pause and open the dialog.
    /// WaitingForDialog lasts until the dialog callback. WaitForButtonPress waits for the button.
    /// Finished makes Update report completion.
    /// </summary>
    private enum State
    {
        Started,
        WaitForEnergy,
        WaitingForDialog,
        WaitForButtonPress,
        Finished
    }

    private const float timeBetweenChecks = 0.2f;
    private const float MinimumDistanceToEnergyCollectible = 50.0f;

    private GameplayPanel gameplayPanel;
    private GameObject tutorialIndicator;
    private bool isOutOfEnergy;
    private float lastCheckTime;
    private LayerMask collectibleLayerMask;
    private EffectType currentSkill;

    private State state;

    public TutorialType type
    {
        get { return TutorialType.OutOfEnergy; }
    }

    public bool IsRelevant()
    {
        // currentSkill is set in Prepare, so this gives a stale answer if Prepare has not run for
        // the current bird.
        return SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.FirstSpecialSkill) && currentSkill == EffectType.ExtraEnergy;
    }

    private bool CheckEnergyLevel()
    {
        // Recording the time here is what throttles the Started state, because it is the only
        // place lastCheckTime changes.
        lastCheckTime = Time.time;
        // A positive specialPowerCount means at least one special skill charge can be spent.
        bool displayOffEnergy = SingletonManager.StateManager.gameSession.specialPowerCount > 0;
        return displayOffEnergy && isOutOfEnergy && !PreventEnergyTutorial();
    }

    private bool PreventEnergyTutorial()
    {
        bool isGliding = SingletonManager.Player.GetComponent<BirdPhysicsController>().forwardLogic.effortMode == EffortMode.Gliding;
        if (!isGliding)
        {
            return true;
        }

        // The sphere has a radius of 50 units and only tests the Collectibles layer mask built in
        // Start.
        Collider[] colliders = Physics.OverlapSphere(SingletonManager.Player.transform.position, MinimumDistanceToEnergyCollectible, collectibleLayerMask);
        foreach (Collider currentCollider in colliders)
        {
            if (currentCollider.gameObject.tag == "Energy")
            {
                var vectorBetweenPlayerAndCollider = currentCollider.transform.position - SingletonManager.Player.transform.position;
                var direction = vectorBetweenPlayerAndCollider.normalized;
                float distance = vectorBetweenPlayerAndCollider.magnitude;

                // The factor comes from MathUtils.Map over direction.y with the ranges 1..-1 and
                // 0.2..1.4. Factors from 0.2 to 1.4 give thresholds from 10 to 70 units, so the
                // threshold depends on whether the energy lies above or below the player.
                float distanceToAttract = MinimumDistanceToEnergyCollectible * MathUtils.Map(direction.y, 1f, -1f, 0.2f, 1.4f);

                if (distance < distanceToAttract)
                {
                    return true;
                }
            }
        }

        // Energy already caught by the magnet also keeps the tutorial from showing.
        return SingletonManager.Player.magnet.CapturedCollectiblesContains(AbstractCollectible.Type.Energy);
    }

    public void Prepare()
    {
        currentSkill = SingletonManager.BirdManager.activeBird.speciality;
    }

    public void Start()
    {
        global::State.Messenger.energyUpdated += OnEnergyUpdated;
        this.isOutOfEnergy = false;
        this.state = State.Started;
        this.gameplayPanel = SingletonManager.StateManager.MenuManager.gameplayPanel;
        // Assumes the button has a child named TutorialIndicator. Start must run before Update or
        // Clean use the indicator.
        this.tutorialIndicator = gameplayPanel.specialPowerButton.transform.Find("TutorialIndicator").gameObject;
        // A single-bit mask for the Collectibles layer. For example, layer 8 gives 256.
        collectibleLayerMask = 1 << LayerMask.NameToLayer("Collectibles");
    }

    /// <summary>
    /// Only OutOfEnergy and EnergyFull change the flag. Any other update type leaves it as it was.
    /// </summary>
    private void OnEnergyUpdated(EnergyUpdateType energyUpdateType)
    {
        if (energyUpdateType == EnergyUpdateType.OutOfEnergy)
        {
            isOutOfEnergy = true;
        }
        if (energyUpdateType == EnergyUpdateType.EnergyFull)
        {
            isOutOfEnergy = false;
        }
    }

    public bool Update()
    {
        switch (state)
        {
            case State.Started:
                // lastCheckTime starts at 0, so the first check runs once Time.time reaches 0.2 s
                // and later checks run at least 0.2 s apart.
                if (Time.time - lastCheckTime < timeBetweenChecks)
                {
                    return false;
                }

                if (SingletonManager.StateManager.MenuManager.specialPowerButton.pressed)
                {
                    state = State.Finished;
                }

                if (CheckEnergyLevel())
                {
                    tutorialIndicator.gameObject.SetActive(true);
                    state = State.WaitForEnergy;
                }

                return false;

            case State.WaitForEnergy:
                Pause();
                // The state is switched before the dialog opens, so a close callback that fires
                // later sets WaitForButtonPress and is not overwritten by this assignment.
                state = State.WaitingForDialog;
                
                // Let player know that the energy power is running out
                var dialogPosition = (SingletonManager.Settings.SpecialSkillPosition == UIScreenPosition.Left) ? UIScreenPosition.Right : UIScreenPosition.Left;
                // The dialog goes on the side opposite the special skill button. A Left button
                // gives a Right dialog.
                SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(SpeechCharacter.Frida, dialogPosition, delegate {
                    state = State.WaitForButtonPress;
                }, new TextKey("tutorial.outofenergy"));

                return false;


            case State.WaitingForDialog:
                // Stop the reminder sound while the message is shown
                MasterAudio.StopAllOfSound("LowEnergy");
                // This runs every frame in this state, so the sound stays stopped for as long as
                // the dialog is open.
                return false;

            case State.WaitForButtonPress:
                if (SingletonManager.StateManager.MenuManager.specialPowerButton.pressed)
                {
                    state = State.Finished;
                    tutorialIndicator.gameObject.SetActive(false);
                    // Resume shifts time back to 1 over the same 0.5 that Pause used.
                    Resume();
                }
                return false;

            case State.Finished:
                return true;

            default:
                return false;
        }
    }

    public void Clean()
    {
        global::State.Messenger.energyUpdated -= OnEnergyUpdated;
        isOutOfEnergy = false;
        // The indicator is only turned on after the Started state, so there is nothing to hide
        // before then.
        if (state != State.Started)
        {
            tutorialIndicator.SetActive(false);
        }
    }

    static void Pause()
    {
        SingletonManager.TimeManager.ShiftTime(0.001f, 0.5f);
    }

    static void Resume()
    {
        SingletonManager.TimeManager.ShiftTime(1, 0.5f);
    }
}
