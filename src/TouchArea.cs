/*
 * Reads raw touches each frame and follows a single active finger, ignoring fingers that are
 * inhibited. From it the code derives press state, position, per-frame delta and a distance from
 * the player used by the touch tutorial. When swipe detection is on, quick or near-player strokes
 * are counted in a sliding ten-second window. The static inhibit and re-enable sets are shared by
 * all instances. The re-enable list is emptied at the end of each Update, after that frame's
 * filtering.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using State;
using PlayerPhysics;

public class TouchArea : MonoBehaviour
{
    private const float MaxSwipeDuration = 0.5f;
    private const float SwipeCountWindow = 10;
    private const float SwipeStartSafetyMargin = 0.1f;

    public static bool swipeDetectionEnabled;
    public static bool touchEnabled = true;

    public bool Pressed
    {
        // Pressed is gated by the static touchEnabled flag, so one switch silences every
        // TouchArea.
        get { return pressed && touchEnabled; }
    }

    public bool JustPressed
    {
        // True only on the first frame of a press, because previouslyPressed holds last frame's
        // Pressed.
        get { return Pressed && !previouslyPressed; }
    }

    public Vector2 PressPosition { get; private set; }
    public Vector2 PressDelta { get; private set; }

    private bool pressed;
    private bool previouslyPressed;

    private DialogManager dialogManager;

    public PressedArea tutorialPressArea;

    #region Unity Cycle
    [UsedImplicitly]
    void OnEnable()
    {
        pressed = false;
        previouslyPressed = false;
        // initializationCompleted clears every inhibited id, so stale inhibitions do not survive a
        // new game.
        Messenger.initializationCompleted += OnInitializationCompleted;
    }

    private void OnInitializationCompleted()
    {
        InhibitedTouchIds.Clear();
    }

    [UsedImplicitly]
    void OnDisable()
    {
        pressed = false;
        previouslyPressed = false;
        Messenger.initializationCompleted -= OnInitializationCompleted;
    }

    private int activeTouchId;
    private bool pressedPrev;
    private float touchStartTime;
    private float touchStartDistance;
    private Vector2 touchStartPosition;
    private readonly List<Touch> touches = new List<Touch>();
    private readonly Queue<float> swipeTimes = new Queue<float>();
    private static readonly HashSet<int> InhibitedTouchIds = new HashSet<int>();
    private static readonly List<int> TouchIdsToEnable = new List<int>();

    [UsedImplicitly]
    void Update()
    {
        // The old value is saved before pressed is reset, so JustPressed compares against the
        // previous frame.
        previouslyPressed = Pressed;
        pressed = false;

        touches.Clear();
        var count = Input.touchCount;
        for (var i = 0; i < count; i ++)
        {
            var touch = Input.GetTouch(i);
            if (InhibitedTouchIds.Contains(touch.fingerId))
            {
                continue;
            }

            touches.Add(touch);
        }

        var prevTouchId = activeTouchId;
        // The active finger is only reassigned when exactly one touch remains. With finger 3 held
        // and finger 5 added, 3 stays active. When 3 lifts, 5 takes over. With no touches the id
        // resets to 0.
        switch (touches.Count)
        {
            case 0:
                activeTouchId = 0;
                break;
            case 1:
                activeTouchId = touches[0].fingerId;
                break;
        }
        var activeTouchChanged = activeTouchId != prevTouchId;

        for (var i = 0; i < touches.Count; i ++)
        {
            var touch = touches[i];
            if (touch.fingerId == activeTouchId)
            {
                pressed = true;
                // The delta is zero on a new touch or a finger change, so switching fingers does
                // not produce a jump.
                PressDelta = touch.phase == TouchPhase.Began || activeTouchChanged ? Vector2.zero : touch.position - PressPosition;
                PressPosition = touch.position;
            }
        }
        CalculateNormalisedTouchDistanceFromPlayer();

        CountSwipes();

        for (int i = 0; i < TouchIdsToEnable.Count; i ++)
        {
            var idToEnable = TouchIdsToEnable[i];
            // Ids allowed during this frame are re-enabled only after the filtering above, so they
            // take effect from the next Update.
            InhibitedTouchIds.Remove(idToEnable);
        }
        TouchIdsToEnable.Clear();

        if (!pressed)
        {
            // With no press the delta is cleared but PressPosition keeps the last touch position.
            PressDelta = Vector2.zero;
        }
    }

    public int SwipeCount
    {
        get
        {
            return swipeTimes.Count;
        }
    }

    private static float MinSwipeLength
    {
        get
        {
            // A swipe must be 1.25 times the virtual drag radius, in pixels.
            return AbstractPhysicsController.VirtualDragRadiusInPixels * 1.25f;
        }
    }

    public float NormalisedTouchDistanceFromPlayer {get; private set;}

    private void CountSwipes()
    {
        if (!swipeDetectionEnabled)
        {
            return;
        }

        float time = RealTime.time;

        if (!pressedPrev && Pressed)
        {
            touchStartPosition = PressPosition;
            touchStartTime = RealTime.time;
            touchStartDistance = this.NormalisedTouchDistanceFromPlayer;
        }

        if (pressedPrev && !Pressed)
        {
            float distance = Vector2.Distance(PressPosition, touchStartPosition);
            float duration = time - touchStartTime;
            // A stroke counts if it lasted under 0.5 s, or if it began within 0.1 normalised
            // distance of the bird, whatever its length in time.
            if (duration < MaxSwipeDuration || touchStartDistance < SwipeStartSafetyMargin)
            {
                if (distance > MinSwipeLength && SingletonManager.StateManager.StateId == StateId.Gameplay)
                {
                    if (dialogManager == null)
                    {
                        dialogManager = SingletonManager.StateManager.MenuManager.dialogs;
                    }

                    // Swipes are only counted while no dialog is open and the joystick tutorial is
                    // not active.
                    if (dialogManager.currentDialogType == DialogManager.DialogType.None
                        && !SingletonManager.StateManager.SessionParameters.joystickTutorialActive) {
                        swipeTimes.Enqueue(time);
                    }
                }
            }
        }

        // Old swipes are dropped. With swipes at t = 1, 5 and 12, the one at 1 is removed at t =
        // 12 because 11 > 10, leaving a count of 2.
        while (swipeTimes.Count > 0 && time - swipeTimes.Peek() > SwipeCountWindow)
        {
            swipeTimes.Dequeue();
        }

        // pressedPrev is separate from previouslyPressed and changes only while swipe detection is
        // enabled.
        pressedPrev = Pressed;
    }
    #endregion

    /// If this method is called as a result of a touch event, that source touch event will not respond to Pressed.
    public static void InhibitCurrentTouchId()
    {
        // UICamera.currentTouchID is the NGUI touch being handled, so this must be called from
        // inside an NGUI touch event.
        InhibitedTouchIds.Add(UICamera.currentTouchID);
    }

    /// Enables the current touch id again after the end of this frame's update.
    public static void AllowCurrentTouchId()
    {
        TouchIdsToEnable.Add(UICamera.currentTouchID);
    }

    public void ResetSwipeTimes()
    {
        swipeTimes.Clear();
    }

    private void CalculateNormalisedTouchDistanceFromPlayer()
    {
        var bird = SingletonManager.Player; 
        if (SingletonManager.StateManager.gameSession == null || bird == null)
        {
            // 1 is far above the 0.1 start margin, so without a session or player no stroke
            // qualifies as starting near the bird.
            NormalisedTouchDistanceFromPlayer = 1f;
            return;
        }

        if (this.tutorialPressArea.gameObject.activeInHierarchy)
        {
            // Both axes are divided by the screen width, so x runs 0..1 and y runs
            // 0..height/width.
            var normalisedPressPosition = PressPosition / Screen.width;

            // Transform the bird's position in world space to screenspace.
            var cam = SingletonManager.MainCamera;
            var projMatrix = (cam.projectionMatrix * cam.worldToCameraMatrix);
            // MultiplyPoint applies the perspective divide, giving the bird in -1..1 clip
            // coordinates.
            var birdNormalisedPosition = (Vector2)projMatrix.MultiplyPoint(bird.transform.position);
            if (this.tutorialPressArea.gameObject.activeInHierarchy)
            {
                this.tutorialPressArea.UpdateShader();
            }

            // Brings the bird into the same width-normalised space as the press. At the screen
            // centre on 1920x1080 the bird lands at (0.5, 0.28125).
            var birdNormalisedPositionToViewportAspectRatio = Vector2.Scale(birdNormalisedPosition + new Vector2(1,1), new Vector2(0.5f, 0.5f * Screen.height / Screen.width));

            NormalisedTouchDistanceFromPlayer = Vector2.Distance(normalisedPressPosition, birdNormalisedPositionToViewportAspectRatio);
        }
        else
        {
            // While the tutorial area is hidden the distance is reported as 1, which is beyond the
            // swipe start margin.
            NormalisedTouchDistanceFromPlayer = 1f;
        }
    }
}
