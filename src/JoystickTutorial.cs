/*
 * Teaches steering by slowing time almost to a stop and showing a touch box until the player
 * presses inside it, then restoring speed while the press lasts; letting go pauses again. Update
 * runs each frame while active: first a once-per-second completion check, then a wrong-way warning
 * based on the bird's facing, then the state machine. Initialize must run first; EnableTeaching
 * starts the cycle, while DisableTeaching and Clean end it. Rewind events hold the state machine
 * until the player moves past the respawn point, and then a try-again dialog may be shown.
 * ReactivateTemporarily runs the same cycle with a five-second touch budget.
 */
using System;
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;

public class JoystickTutorial : MonoBehaviour
{
    /// <summary>
    /// Target time scale for Pause, reached over SecondsToSlowDownTime through ShiftTime.
    /// </summary>
    private const float PauseTimeScale = 0.001f;
    private const float SecondsToSlowDownTime = 0.3f;
    private const float SecondsToSpeedUpTime = 0.3f;
    /// <summary>
    /// Distance in x past the respawn point the player must travel before teaching resumes after a
    /// rewind.
    /// </summary>
    private const float EnablingDistanceAfterRespawn = 20f;
    /// <summary>
    /// Seconds of unscaled touching allowed in a temporary reactivation before normal mode resumes.
    /// </summary>
    private const float TemporaryReactivationDuration = 5f;

    private enum State
    {
        Enabled,            // Tutorial is enabled, not active yet
        Collided,           // Just collided right now
        Rewinding,          // We're rewinding time, tutorial needs to wait
        Touching,           // Player is clicking the screen
        Pausing,            // Player just stopped touching and shows TouchBox
        Disable,            // Tutorial must be disabled
        Stopped,            // Teaching has been stopped (usually due to a heart attack that needs all the attention)
    }

    public TweenPosition messageContainer;
    public TextHandler mainMessage;
    public TextHandler subMessage;
    public UITexture touchBox;
    public PromptText promptText;

    private bool birdSounds;
    private bool warnedAboutWrongDirection;
    /// <summary>
    /// Starting in Stopped makes Update's switch do nothing until EnableTeaching is called.
    /// </summary>
    private State state = State.Stopped;
    private TouchArea touchArea;
    private PressedArea touchBoxPress;
    private float respawnXPosition;
    /// <summary>
    /// Together these space out the try-again dialog over completed rewinds: it appears on the 1st,
    /// 3rd, 6th and 10th, since each showing raises the number of rewinds skipped before the next
    /// one by one.
    /// </summary>
    private int tryAgainShownTimes;
    private int deathsToShowTryAgain;
    private float lastTimeTutorialCompletedCheck;
    private bool tutorialLevelComplete;
    /// <summary>
    /// NaN means normal mode; a number means a temporary reactivation with that much touch time
    /// left.
    /// </summary>
    private float touchTimeUntilReactivation;

    public bool CheckTutorialIsCompleted { get; set; }

    private bool IsThisTemporaryReactivation
    {
        get { return !float.IsNaN(touchTimeUntilReactivation); }
    }

    public void Initialize()
    {
        SingletonManager.StateManager.SessionParameters.joystickTutorialActive = true;
        touchBox.gameObject.SetActive(false);
        touchArea = SingletonManager.StateManager.MenuManager.GetComponent<TouchArea>();
        touchBoxPress = touchBox.GetComponent<PressedArea>();
        state = State.Stopped;
        birdSounds = SingletonManager.Settings.SoundsEnabled;
        warnedAboutWrongDirection = false;
        global::State.Messenger.tutorialRewind += OnTutorialRewind;
        tryAgainShownTimes = 0;
        deathsToShowTryAgain = 0;
        lastTimeTutorialCompletedCheck = 0f;
        // Reset to NaN here; ReactivateTemporarily sets a number only after calling Initialize.
        touchTimeUntilReactivation = float.NaN;
        CheckTutorialIsCompleted = true;
        tutorialLevelComplete = false;
        PrewarmPromptLabel();
    }

    private void PrewarmPromptLabel()
    {
        if (IsThisTemporaryReactivation)
        {
            return;
        }

        var promptLabel = promptText.GetComponent<UILabel>();

        var textHandler = promptText.GetComponent<TextHandler>();
        var dynamicFont = FontManager.GetDynamicFont(FontSubstitutionSettings.GetReplacement(textHandler.fontType, Language.Current));
        var fontStyle = promptLabel.fontStyle;
        // Requests the upper-cased wrong-way glyphs at the same size, 42, that Update uses for
        // that warning. This loads them into the current language's substituted font texture
        // before the warning is shown.
        dynamicFont.RequestCharactersInTexture(Language.ToUpper(Language.GetText("tutorial.wrongway")), promptLabel.GetRenderedFontSize(42), fontStyle);
    }

    public void EnableTeaching()
    {
        state = State.Enabled;
        gameObject.SetActive(true);
    }

    public void Clean()
    {
        DisableTeaching();
        global::State.Messenger.tutorialRewind -= OnTutorialRewind;
        // Clears the rewinding flag on player physics and turns touch input back on.
        SingletonManager.Player.GetComponent<PlayerPhysics.AbstractPhysicsController>().Rewinding(false);
        TouchArea.touchEnabled = true;
    }

    public void DisableTeaching()
    {
        SingletonManager.StateManager.SessionParameters.joystickTutorialActive = false;
        state = State.Disable;
    }

    /// <summary>
    /// Stops teaching without removing emphasis
    /// </summary>
    public void StopTeaching()
    {
        state = State.Stopped;
    }

    private void Update()
    {
        // Runs before the player null check, so the one-second timer keeps counting even without a
        // player.
        CheckTutorialCompleted();
        
        if (SingletonManager.Player == null)
        {
            return;
        }

        if (tutorialLevelComplete)
        {
            // Once the level is complete the object deactivates itself, which stops further
            // Updates.
            gameObject.SetActive(false);
            return;
        }

        var playerTransform = SingletonManager.Player.transform;

        if (!IsThisTemporaryReactivation)
        {
            const float wrongDirectionAngleTolerance = 0.5f;
            const float warningAngleClearance = 0.1f;
            // Forwardness is 1 when the bird faces straight left and 0 when it faces vertically.
            // The warning appears above 0.5 (within 60° of left) and clears only below 0.1, so it
            // does not toggle back and forth near a single threshold.
            var forwardness = Vector3.Dot(Vector3.left, playerTransform.right);

            if (forwardness > wrongDirectionAngleTolerance && !warnedAboutWrongDirection)
            {
                promptText.EnqueueMessage(new TextKey("tutorial.wrongway"),
                    Color.red, 42, 120f, 0.3f, 0.5f);
                promptText.GetComponent<TextHandler>().forceUpperCase = true;
                warnedAboutWrongDirection = true;
            }
            else if (warnedAboutWrongDirection && forwardness < warningAngleClearance)
            {
                promptText.StopCurrentPromt();
                promptText.GetComponent<TextHandler>().forceUpperCase = false;
                warnedAboutWrongDirection = false;
            }
        }


        switch (state)
        {
            case State.Enabled:
                ShowTouchBox();
                state = State.Pausing;
                break;

            case State.Collided:
                break;

            case State.Rewinding:
                // Example: with a respawn x of 300, the state waits until x exceeds 320.
                if (playerTransform.position.x > respawnXPosition + EnablingDistanceAfterRespawn)
                {
                    if (deathsToShowTryAgain <= 0)
                    {
                        tryAgainShownTimes ++;
                        deathsToShowTryAgain = tryAgainShownTimes;
                        // Pausing and switching to Stopped freezes the state machine while the
                        // dialog is open; the callback resumes time, re-enables teaching and
                        // clears the rewinding flag.
                        Pause();
                        state = State.Stopped;
                        SingletonManager.StateManager.MenuManager.dialogs.ShowSimpleSpeechDialog(
                            SpeechCharacter.Franky,
                            UIScreenPosition.Left,
                            (eventType) =>
                            {
                                Resume();
                                EnableTeaching();
                                if (SingletonManager.Player != null)
                                {
                                    SingletonManager.Player.GetComponent<PlayerPhysics.AbstractPhysicsController>().Rewinding(false);
                                }
                            },
                            new TextKey("tutorial.controls.tryagain")
                            );
                    }
                    else
                    {
                        deathsToShowTryAgain --;
                        EnableTeaching();
                        SingletonManager.Player.GetComponent<PlayerPhysics.AbstractPhysicsController>().Rewinding(false);
                    }
                }
                break;

            case State.Touching:
                // In normal mode, NaN minus anything stays NaN, so this line leaves the mode
                // unchanged.
                touchTimeUntilReactivation -= Time.unscaledDeltaTime;
                if (IsThisTemporaryReactivation && touchTimeUntilReactivation < 0f)
                {
                    SingletonManager.TimeManager.NotifyAfter(0.2f, ResumeNormalMode);
                }
                else if (!touchArea.Pressed)
                {
                    // Releasing the press pauses time again and shows the box.
                    ShowTouchBox();
                    state = State.Pausing;
                    SingletonManager.Player.controlsArrow.overrideArrowColor = false;
                }
                break;

            case State.Pausing:
                // Requires both a press that started this frame and the press being inside the
                // touch box.
                if (touchArea.JustPressed && touchBoxPress.pressed)
                {
                    HideTouchBox();
                    Resume();
                    state = State.Touching;
                    SingletonManager.Player.controlsArrow.overrideArrowColor = true;
                }
                break;

            case State.Disable:
                // One-time teardown, after which the state settles in Stopped.
                SingletonManager.Player.controlsArrow.overrideArrowColor = false;
                gameObject.SetActive(false);
                state = State.Stopped;
                break;

            case State.Stopped:
                // Do nothing, entirely disregard the tutorial
                break;
        }
    }

    /// <summary>
    /// Asks you to tap the screen...
    /// </summary>
    public void ShowMessage(TextKey mainMessageKey, TextKey subMessageKey)
    {
        messageContainer.gameObject.SetActive(true);
        // Snaps the container to its start pose before the keys are set and the tween plays
        // forward from 0.
        messageContainer.Sample(0f, false);

        mainMessage.Key = mainMessageKey;
        subMessage.Key = subMessageKey;
        messageContainer.tweenFactor = 0f;
        messageContainer.PlayForward();
    }

    /// <summary>
    /// Hides main text and top "tap here" button
    /// </summary>
    public void HideMessage()
    {
        // Plays back from fully shown; the container itself is left active.
        messageContainer.tweenFactor = 1f;
        messageContainer.PlayReverse();
    }

    /// <summary>
    /// Asks you to touch the screen to interact
    /// </summary>
    public void ShowTouchBox()
    {
        Pause();
        touchBox.gameObject.SetActive(true);
        var tweener = touchBox.GetComponent<TweenAlpha>();
        tweener.tweenFactor = 0f;
        tweener.PlayForward();
    }

    /// <summary>
    /// Hides touch to interact button
    /// </summary>
    /// <param name="instant">
    /// When set to True, the box is hidden right away
    /// </param>
    public void HideTouchBox(bool instant = false)
    {
        // Instant hiding resets the alpha to 0 and deactivates the box; otherwise it only fades
        // out and stays active.
        if (instant)
        {
            ResetTouchBox();
        }
        else
        {
            var tweener = touchBox.GetComponent<TweenAlpha>();
            tweener.tweenFactor = 1f;
            tweener.PlayReverse();
        }
    }

    public void ResetTouchBox()
    {
        touchBox.GetComponent<TweenAlpha>().tweenFactor = 0f;
        touchBox.gameObject.SetActive(false);
    }

    public void Pause()
    {
        SingletonManager.TimeManager.ShiftTime(PauseTimeScale, SecondsToSlowDownTime);

        // birdSounds holds the sound setting read in Initialize.
        if (birdSounds && SingletonManager.Player != null)
        {
            var sounds = SingletonManager.Player.GetComponent<BirdSounds>();
            var wingsSound = sounds.wingsSound;
            sounds.EnableWingSounds(false);
            MasterAudio.SetGroupVolume(wingsSound, 0f);
        }
    }

    public void Resume()
    {
        SingletonManager.TimeManager.ShiftTime(1f, SecondsToSpeedUpTime);
        if (birdSounds && SingletonManager.Player != null)
        {
            SingletonManager.Player.GetComponent<BirdSounds>().EnableWingSounds(true);
        }
    }

    private void OnTutorialRewind(bool completed)
    {
        // Every rewind event marks physics as rewinding. An incomplete one restores time, hides
        // the box and parks the machine in Collided, where Update does nothing. A completed one
        // reactivates the object, records the respawn x and enters Rewinding.
        SingletonManager.Player.GetComponent<PlayerPhysics.AbstractPhysicsController>().Rewinding(true);
        if (!completed)
        {
            Resume();
            HideTouchBox(true);
            state = State.Collided;
            return;
        }

        gameObject.SetActive(true);
        SingletonManager.StateManager.gameSession.ReinitializeWhenRewind();
        promptText.Restart();
        respawnXPosition = SingletonManager.Player.transform.position.x;
        state = State.Rewinding;
    }

    public void WarmupMainMessages(IEnumerable<TextKey> textKeys)
    {
        // Feeds each text through the label once so its glyphs are prepared before the message is
        // shown.
        var theLabel = mainMessage.GetComponent<UILabel>();
        foreach (var textKey in textKeys)
        {
            MiscUtils.WarmupLabel(theLabel, Language.GetText(textKey));
        }
    }

    public void WarmupSubMessages(IEnumerable<TextKey> textKeys)
    {
        var theLabel = subMessage.GetComponent<UILabel>();
        foreach (var textKey in textKeys)
        {
            MiscUtils.WarmupLabel(theLabel, Language.GetText(textKey));
        }
    }

    /// <summary>
    /// Just to check in case it was missed by not using the proper messages... It is run every second, so less chance of error.
    /// </summary>
    private void CheckTutorialCompleted()
    {
        // Only in tutorial levels, and only while CheckTutorialIsCompleted is set: real time is
        // accumulated, and roughly once a second the code checks whether the energy tutorial is
        // marked complete.
        if (SingletonManager.StateManager.CurrentLevel.levelType != LevelType.Tutorial)
        {
            return;
        }

        lastTimeTutorialCompletedCheck += RealTime.deltaTime;
        if (CheckTutorialIsCompleted && lastTimeTutorialCompletedCheck > 1f)
        {
            lastTimeTutorialCompletedCheck = 0f;
            if (SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.Energy))
            {
                Clean();
                CompleteTutorial();
            }
        }
    }

    public void CompleteTutorial()
    {
        // Besides raising the event, this sets the flag that makes the next Update deactivate the
        // object and stops further completion checks.
        SingletonManager.StateManager.TriggerEvent(global::State.GameEventType.TutorialLevelCompleted);
        CheckTutorialIsCompleted = false;
        tutorialLevelComplete = true;
    }

    public void ReactivateTemporarily()
    {
        Initialize();

        // Set after Initialize, so the countdown in Touching runs and the wrong-way warning is
        // skipped.
        touchTimeUntilReactivation = TemporaryReactivationDuration;

        messageContainer.tweenFactor = 0f;
        messageContainer.Sample(0f, false);

        gameObject.SetActive(true);
        // Pausing and then enabling teaching means the next Update shows the touch box.
        Pause();
        EnableTeaching();
    }

    public void ResumeNormalMode()
    {
        // Ends teaching and turns touch input back on.
        DisableTeaching();

        TouchArea.touchEnabled = true;
    }
}
