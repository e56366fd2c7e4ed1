/*
 * Sets how far behind the player the camera sits by easing offsetZ toward the negative of a
 * projection size; FollowPlayer reads offsetZ and LookaheadMultiplier. The target is the largest
 * of a minimum and three optional terms driven by height above ground, speed and rotation. It is
 * then reduced during finish sequences and by the multiplier that slow motion, teleport or ZoomIn
 * set.
 */
using UnityEngine;

public class SmartZoom : MonoBehaviour {
    private const float DefaulProjectionSizeMultiplier = 0.75f;

    public float minimumProjection = 5f;
    public float maximumMultiplier = 4f;
    public float collisionMultiplier = 0.25f;

    public bool ground = true;
    public float maximumGroundDistance = 200f;
    public float minimumGroundDistance = 40f;

    public bool speed = true;
    public float minimumSpeed = 10f;
    public float maximumSpeed = 25;

    public bool rotation = true;
    public float rotationGroundDistance = 20;
    public float rotationIncreaseRate = 0.7f;
    public float rotationDecreaseRate = 1f;

    public float reactionSpeed = 0.05f;
    public float ZoomLookaheadFactor = 0.12f;
    public float smallDisplayFactor = 0.75f;

    public float collidedDistance = 7f;

    private float maximumProjection;

    private LevelManager levelManager;
    private float rotationMultiplier;
    private float previousAngle;
    private bool adjustedProjectonSize;

    protected internal float offsetZ = -2;
    private float projectionSizeMultiplier = DefaulProjectionSizeMultiplier;

    public float LookaheadMultiplier {
        // A camera 20 units back gives 20 × 0.12 = 2.4.
        get { return -offsetZ * ZoomLookaheadFactor; }
    }

    internal virtual void Start() {
        levelManager = SingletonManager.LevelManager;
        maximumProjection = minimumProjection * maximumMultiplier;
        adjustedProjectonSize = false;

        State.Messenger.slowMotionStarted += ModifiedProjectionSize;
        State.Messenger.slowMotionEnded += NormalProjectionSize;
        State.Messenger.teleportStarted += ModifiedProjectionSize;
        State.Messenger.teleportEnded += NormalProjectionSize;
    }

    private void OnDestroy() {
        State.Messenger.slowMotionStarted -= ModifiedProjectionSize;
        State.Messenger.slowMotionEnded -= NormalProjectionSize;
        State.Messenger.teleportStarted -= ModifiedProjectionSize;
        State.Messenger.teleportEnded -= NormalProjectionSize;
    }

    private void Update() {
        if (SingletonManager.Player == null) {
            return;
        }

        if (SingletonManager.StateManager.Collided) {
            // Both eases move a fixed fraction per frame, not scaled by delta time; a collision
            // pulls toward collidedDistance.
            offsetZ = Mathf.Lerp(offsetZ, -collidedDistance, 0.1f);
        }
        else {
            offsetZ = Mathf.Lerp(offsetZ, CalculateTargetOffset(), reactionSpeed);
        }
    }

    private float CalculateTargetOffset() {
        // The small-display factor scales the three computed terms but not the minimum projection.
        float sizeMultiplier = PlatformInfo.IsSmallDisplay ? smallDisplayFactor : 1;

        float projection = minimumProjection;
        float distanceToGround = levelManager.DistanceToGround(SingletonManager.Player.transform.position, false);

        if (ground)
            projection = Mathf.Max(projection, Projection(distanceToGround,
                minimumGroundDistance, maximumGroundDistance) * sizeMultiplier);
        if (speed)
            projection = Mathf.Max(projection, Projection(
                SingletonManager.Player.rigidbody.velocity.magnitude,
                minimumSpeed, maximumSpeed) * sizeMultiplier);
        if (rotation && SingletonManager.StateManager.Alive)
            projection = Mathf.Max(projection, RotationProjection(distanceToGround) * sizeMultiplier);
        if (SingletonManager.StateManager.StuntFinishSequence || SingletonManager.StateManager.TutorialFinishSequence) {
            projection *= collisionMultiplier;
        }

        if (adjustedProjectonSize || DebugManager.zoom) {
            projection *= projectionSizeMultiplier;
        }

        return -projection;
    }

    /// <summary>
    /// The multiplier eases toward 1 while the player's z angle keeps changing above
    /// rotationGroundDistance, and back toward 0 otherwise. previousAngle only updates on a change,
    /// and the result runs from minimumProjection to maximumProjection.
    /// </summary>
    private float RotationProjection(float distanceToGround) {
        float angle = SingletonManager.Player.transform.rotation.eulerAngles.z;
        if (Mathf.Approximately(angle, previousAngle) || distanceToGround < rotationGroundDistance) {
            rotationMultiplier = Mathf.Lerp(rotationMultiplier, 0, rotationDecreaseRate * Time.deltaTime);
        }
        else {
            rotationMultiplier = Mathf.Lerp(rotationMultiplier, 1, rotationIncreaseRate * Time.deltaTime);
            previousAngle = angle;
        }

        return Mathf.Lerp(minimumProjection, maximumProjection, rotationMultiplier);
    }

    /// <summary>
    /// Linear map from [min, max] to [minimumProjection, maximumProjection], capped above but not
    /// below; values under min give less than the minimum, which the caller's Max discards. With
    /// defaults, ground distance 120 gives 80/160 = 0.5, so 5 + 15 × 0.5 = 12.5.
    /// </summary>
    private float Projection(float parameter, float min, float max) {
        float difference = max - min;
        float referringProjectionParameter = Mathf.Min(parameter - min, difference);
        float ratio = referringProjectionParameter / difference;
        return minimumProjection + (maximumProjection - minimumProjection) * ratio;
    }

    /// <summary>
    /// The parameterless form, used by messenger events, always restores the 0.75 default.
    /// </summary>
    public void ModifiedProjectionSize() {
        projectionSizeMultiplier = DefaulProjectionSizeMultiplier;
        adjustedProjectonSize = true;
    }

    public void NormalProjectionSize() {
        adjustedProjectonSize = false;
    }

    /// <summary>
    /// With immediate set, offsetZ jumps to the new target instead of easing.
    /// </summary>
    public void ModifiedProjectionSize(float projectionSize, bool immediate) {
        projectionSizeMultiplier = projectionSize;
        adjustedProjectonSize = true;
        if (immediate) {
            offsetZ = CalculateTargetOffset();
        }
    }
}
