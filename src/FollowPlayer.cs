/*
 * Moves the follow camera each frame so it trails the player with a velocity-based lookahead,
 * using the sibling SmartZoom for camera distance and projection changes. Update eases the
 * lookahead toward a target chosen by game state and keeps the view from showing anything left of
 * minimumXPositionToLook. It blends in a perspective tilt and applies zoom from level band-aids or
 * artist mode. It then shakes the camera, freezes its x and y, or places it and aims it at the
 * lookahead point. Messenger events and ZoomIn/NormalZoom switch between reduced and normal
 * lookahead, and a short intro zoom runs after initialization.
 */
using System.Collections.Generic;
using Generation;
using UnityEngine;

public class FollowPlayer : MonoBehaviour {
    private const float SmoothTiltInitialDistance = 50;
    private const float DefaultLookaheadMagnitudeMultiplier = 0.5f;

    public const float MainCameraDefaultFieldOfView = 60;

    public Transform targetCamera;

    public float minimumLookahead = 3f;
    public float maximumLookahead = 10f;
    public float minimumSpeed = 10f;
    public float maximumSpeed = 20f;
    public float reactionSpeed = 0.05f;
    public float shakingRange = 5;

    [Range(0, 1)]
    public float maxPerspectiveTiltAmount = 0.2f;
    private float lookaheadMagnitudeMultiplier = DefaultLookaheadMagnitudeMultiplier;

    public float startZoomSeconds = 0.5f;
    public float startZoomFadeOutSeconds = 0.7f;
    public float startZoomLevel = 0.1f;
    public float startLookahead = 0.75f;

    /// <summary>
    /// Offset from the player shared by the camera position and its look target; eased each frame
    /// except on start, initialization and an immediate ZoomIn.
    /// </summary>
    private Vector3 lookahead;
    private float currentRange;
    private bool shaking;
    private float duration;
    private float frequency;
    private float shakeTimeStamp;
    private SmartZoom smartZoom;
    private float basePerspectiveWidth;
    private bool reducedLookahead;
    private float screenRatio;
    private float secondsFromStart;
    private bool forcingZoom;
    private bool artistModeZoom;

    public AnimationCurve startFieldOfView;
    private float currentPerspectiveTiltAmount;

    public float minimumXPositionToLook { get; set; }

    internal virtual void Start() {
        lookahead = Vector3.zero;
        smartZoom = GetComponent<SmartZoom>();
        screenRatio = (float)Screen.width / Screen.height;
        // Visible width per unit of distance at a 60° vertical field of view: 2·tan(30°)·aspect,
        // about 2.05 at 16:9.
        basePerspectiveWidth = 2 * Mathf.Tan(0.5f * Mathf.Deg2Rad * 60) * screenRatio;

        reducedLookahead = false;
        shaking = false;

        State.Messenger.slowMotionStarted += ReducedLookahead;
        State.Messenger.slowMotionEnded += NormalLookahead;
        State.Messenger.teleportStarted += ReducedLookahead;
        State.Messenger.teleportEnded += NormalLookahead;

        State.Messenger.initializationCompleted += OnInitialized;
    }

    /// <summary>
    /// The immediate zoom snaps projection to the intro values, then lookahead and tilt are cleared
    /// so the camera starts centred on the player. Resetting secondsFromStart restarts the intro.
    /// </summary>
    private void OnInitialized() {
        secondsFromStart = 0;
        ZoomIn(startLookahead, startZoomLevel, true);
        lookahead = Vector3.zero;
        currentPerspectiveTiltAmount = 0;
    }

    private void OnDestroy() {
        State.Messenger.slowMotionStarted -= ReducedLookahead;
        State.Messenger.slowMotionEnded -= NormalLookahead;
        State.Messenger.teleportStarted -= ReducedLookahead;
        State.Messenger.teleportEnded -= NormalLookahead;

        State.Messenger.initializationCompleted -= OnInitialized;
    }

    private void Update() {
        if (SingletonManager.Player == null) {
            return;
        }

        Vector3 targetLookahead = CalculateTargetLookahead();

        // Trick to steer the camera to a collide state
        var collideState = new Vector3(2, 0.8f, 0);

        float delta = RealTime.deltaTime;
        // Checks in priority order. A collision outside finish sequences eases fast to the fixed
        // collideState offset, and a fatal stunt finish eases there at half that rate. The
        // controls tutorial eases to 5 units ahead. Otherwise the velocity target is followed at
        // reactionSpeed; all rates scale with RealTime.deltaTime.
        if (SingletonManager.StateManager.Collided && !SingletonManager.StateManager.StuntFinishSequence && !SingletonManager.StateManager.TutorialFinishSequence) {
            lookahead = Vector3.Lerp(lookahead, collideState, reactionSpeed * 5f * delta);
        }
        else if (SingletonManager.StateManager.StuntFinishSequence && SingletonManager.Player.fatallyCollided) {
            lookahead = Vector3.Lerp(lookahead, collideState, reactionSpeed * 2.5f * delta);
        }
        else if (SingletonManager.TutorialManager.IsTutorialActive(TutorialType.Controls)) {
            lookahead = Vector3.Lerp(lookahead, new Vector3(5, 0f, 0f), reactionSpeed * 5f * delta);
        }
        else {
            lookahead = Vector3.Lerp(lookahead, targetLookahead, reactionSpeed * delta);
        }

        Vector3 birdPosition = SingletonManager.Player.transform.position;
        Debug.DrawLine(targetCamera.position, birdPosition, Color.green);

        Vector3 lookaheadTargetPosition = birdPosition + lookahead;

        var cameraTargetPosition = new Vector3(
            birdPosition.x, birdPosition.y, birdPosition.z + smartZoom.offsetZ) + lookahead;

        var cameraTargetPositionWithoutPerspectiveTilt = new Vector3(
            birdPosition.x, birdPosition.y + lookahead.y, birdPosition.z + smartZoom.offsetZ);

        // The z difference equals −offsetZ, the distance to the player's plane, so this is the
        // visible width there. The margin centre puts the view's left edge at
        // minimumXPositionToLook: width 2.05 per unit and offset −20 give 41, so centre = minimum
        // + 20.5.
        float basePerspectiveWidthAtTargetDistanceSqr = basePerspectiveWidth * (lookaheadTargetPosition.z - cameraTargetPosition.z);
        float cameraXPositionMarginCenter = minimumXPositionToLook + basePerspectiveWidthAtTargetDistanceSqr / 2;

        // The tilt target rises linearly from 0 at the margin centre to maxPerspectiveTiltAmount
        // 50 units to its right, so 25 units past with max 0.2 gives 0.1. It moves at most 0.1 per
        // second.
        var currentLookaheadScaleFactor = Mathf.MoveTowards(currentPerspectiveTiltAmount,
            maxPerspectiveTiltAmount * Mathf.Clamp01((birdPosition.x - cameraXPositionMarginCenter) / SmoothTiltInitialDistance),
            delta * 0.1f);

        currentPerspectiveTiltAmount = currentLookaheadScaleFactor;

        // Lerping toward the position without lookahead x and z pulls the camera back toward the
        // player while LookAt still aims at the full lookahead point, so the view turns. Tilt 0.2
        // keeps 80% of the x lookahead.
        Vector3 lerpWithPerspectiveScale = Vector3.Lerp(
           cameraTargetPosition, cameraTargetPositionWithoutPerspectiveTilt, currentLookaheadScaleFactor);

        // Both the look target and camera x are clamped so neither goes left of the margin centre.
        if (lookaheadTargetPosition.x < cameraXPositionMarginCenter) {
            lookaheadTargetPosition.x = cameraXPositionMarginCenter;
        }

        // Important: scale factor impacts smoothness, so calculate it AFTER target lookahead is calculated
        if (lerpWithPerspectiveScale.x < cameraXPositionMarginCenter) {
            lerpWithPerspectiveScale.x = cameraXPositionMarginCenter;
        }

        int zoomLevel = GetZoomLevel();
        // forcingZoom latches: the band-aid zoom is applied once when a nonzero level appears and
        // undone when the level returns to zero. A switch between two nonzero levels keeps the
        // first settings.
        if (zoomLevel != 0 && !forcingZoom) {
            float lookaheadMultiplier = MathUtils.MapClamped(zoomLevel, 9f, -9f, 0.5f, 1.5f);
            float projectionMultiplier = MathUtils.MapClamped(zoomLevel, 9f, -9f, 0.2f, 2f);
            ZoomIn(lookaheadMultiplier, projectionMultiplier, false);
            forcingZoom = true;
        }
        if (forcingZoom && zoomLevel == 0) {
            NormalZoom();
            forcingZoom = false;
        }

        // Artist mode re-applies its zoom every frame from DebugManager.artistZoom; the flag lets
        // the first frame after it ends restore normal zoom.
        if (DebugManager.artistMode) {
            float projectionMultiplier = MathUtils.MapClamped(DebugManager.artistZoom, 250, 30f, 0.2f, 2.5f);
            ZoomIn(1, projectionMultiplier, false);
            artistModeZoom = true;
        }
        if (artistModeZoom && ! DebugManager.artistMode) {
            NormalZoom();
            artistModeZoom = false;
        }
        // A shake step fires once duration/frequency seconds have passed since the previous one.
        // It adds a random x/y offset within currentRange, which then drops by
        // shakingRange/frequency, so range 5 at frequency 10 shrinks by 0.5 per step. The return
        // skips LookAt and the intro.
        if (shaking && (Time.time - shakeTimeStamp) > duration / frequency && currentRange > 0.01f) {
            Vector3 random = new Vector3();

            random.x = Random.insideUnitSphere.x * currentRange;
            random.y = Random.insideUnitSphere.y * currentRange;
            currentRange -= shakingRange / frequency;

            targetCamera.position = lerpWithPerspectiveScale + random;
            shakeTimeStamp = Time.time;
            return;
        }
        else {
            // Because && binds tighter than ||, this covers a non-fatal stunt finish or any
            // tutorial finish. Only z follows, while x, y and rotation stay and the intro is
            // skipped.
            if (SingletonManager.StateManager.StuntFinishSequence &&
                !SingletonManager.Player.fatallyCollided || SingletonManager.StateManager.TutorialFinishSequence) {
                Vector3 position = targetCamera.position;
                position.z = lerpWithPerspectiveScale.z;
                targetCamera.position = position;
                return;
            }
            else {
                targetCamera.position = lerpWithPerspectiveScale;
                targetCamera.LookAt(lookaheadTargetPosition);
            }
        }

        InitialFocusOnPlayer();
    }

    /// <summary>
    /// For startZoomSeconds the field of view holds at the curve's first value. Over the next
    /// startZoomFadeOutSeconds the lookahead and projection multipliers ease to 1; with defaults,
    /// at 0.85 s fadeOut is 0.5, giving 0.875 and 0.55. It advances only on frames that reach the
    /// end of Update.
    /// </summary>
    private void InitialFocusOnPlayer() {
        if (secondsFromStart >= startZoomSeconds + startZoomFadeOutSeconds) {
            return;
        }
        FieldOfViewZoom(startFieldOfView.Evaluate(0));
        secondsFromStart += Time.deltaTime;
        if (secondsFromStart <= startZoomSeconds) {
            return;
        }

        float fadeOut = (secondsFromStart - startZoomSeconds) / startZoomFadeOutSeconds;
        ZoomIn(Mathf.Lerp(startLookahead, 1, fadeOut), Mathf.Lerp(startZoomLevel, 1, fadeOut), false);
        FieldOfViewZoom(startFieldOfView.Evaluate(fadeOut));
        if (secondsFromStart >= startZoomSeconds + startZoomFadeOutSeconds) {
            NormalLookahead();
            NormalZoom();
        }
    }

    private void FieldOfViewZoom(float value) {
        // Sets the camera on this object through the component's camera property, not
        // targetCamera.
        camera.fieldOfView = MainCameraDefaultFieldOfView * value;
    }

    /// <summary>
    /// Speed maps between minimum and maximum lookahead. The length is scaled by |cos| of the angle
    /// to horizontal times the aspect ratio, so vertical motion gets none and 45° at 16:9 gives
    /// about 1.26. It is also scaled by SmartZoom.LookaheadMultiplier, so a farther camera looks
    /// further ahead, and zero velocity gives zero.
    /// </summary>
    private Vector3 CalculateTargetLookahead() {
        var velocity = SingletonManager.Player.rigidbody.velocity;
        float maxLookahead =
            MathUtils.MapClamped(velocity.magnitude, minimumSpeed, maximumSpeed, minimumLookahead, maximumLookahead);
        if (reducedLookahead || DebugManager.zoom) {
            maxLookahead *= lookaheadMagnitudeMultiplier;
        }
        Vector3 targetLookaheadDir = velocity.normalized;
        float aspectRatioCameraCorrection =
            Mathf.Abs(Vector3.Dot(Vector3.right, targetLookaheadDir)) * screenRatio;
        var targetLookahead = targetLookaheadDir * maxLookahead * smartZoom.LookaheadMultiplier * aspectRatioCameraCorrection;
        return targetLookahead;
    }

    /// <summary>
    /// Also resets the multiplier to its default, discarding any ZoomIn value.
    /// </summary>
    public void ReducedLookahead() {
        reducedLookahead = true;
        lookaheadMagnitudeMultiplier = DefaultLookaheadMagnitudeMultiplier;
    }

    public void NormalLookahead() {
        reducedLookahead = false;
    }

    /// <summary>
    /// Uses reduced lookahead with a custom multiplier and passes the projection multiplier to
    /// SmartZoom. With immediate set, lookahead and camera distance snap to their targets instead
    /// of easing.
    /// </summary>
    public void ZoomIn(float lookaheadMultiplier, float projectionMultiplier, bool immediate) {
        reducedLookahead = true;
        lookaheadMagnitudeMultiplier = lookaheadMultiplier;
        if (immediate) {
            lookahead = CalculateTargetLookahead();
        }
        smartZoom.ModifiedProjectionSize(projectionMultiplier, immediate);
    }

    public void NormalZoom() {
        reducedLookahead = false;
        smartZoom.NormalProjectionSize();
    }

    /// <summary>
    /// Casts a ray through the viewport column at vertical centre and intersects it with the z = 0
    /// plane, returning that world x; 0 is the left edge and 1 the right.
    /// </summary>
    public float GetCameraBorderX(float viewportX) {
        Camera camera = targetCamera.GetComponent<Camera>();
        Ray topPoint = camera.ViewportPointToRay(
            new Vector3(viewportX, 0.5f, camera.farClipPlane));
        Vector3 positionAtBirdPlane = MathUtils.ProjectToZPlane(topPoint, 0);
        return positionAtBirdPlane.x;
    }

    /// <summary>
    /// Levels are split into 32-unit segments, so x = 70 falls in segment 2. The first zoom
    /// band-aid of that segment whose area contains the player gives the level; otherwise the level
    /// is 0.
    /// </summary>
    private int GetZoomLevel() {
        LevelParameters levelParameters = SingletonManager.LevelManager.currentLevel.levelParameters;
        if (!levelParameters.ContainsBandAid(BandAidType.Zoom)) {
            return 0;
        }
        List<BandAid> bandAids;
        var bird = SingletonManager.Player;
        int segmentIndex = Mathf.FloorToInt(
            bird.transform.position.x / 32f);
        if (SingletonManager.LevelManager.currentLevel.segmentIndexToZoomBandAid.TryGetValue(segmentIndex,
            out bandAids)) {
            foreach (BandAid bandAid in bandAids) {
                if (SingletonManager.LevelManager.currentLevel.GetWithinAreaBandAid(bird.transform.position, bandAid)) {
                    return bandAid.data.intValue;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Ignored while a shake runs; the TimeManager callback ends it after time seconds, whatever
    /// range remains.
    /// </summary>
    public void ShakeCamera(float time, float frequency) {
        if (shaking) {
            return;
        }

        shaking = true;
        duration = time;
        this.frequency = frequency;
        currentRange = shakingRange;
        SingletonManager.TimeManager.NotifyAfter(duration, () => {
            shaking = false;
        });
    }
}
