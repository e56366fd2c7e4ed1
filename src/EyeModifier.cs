/*
 * Drives a character's eyes by setting the "_Offset" vector on both eye materials and lowering or
 * raising lashes through AnimationController. Outside play mode it reapplies the inspector values
 * every frame. In play it blinks on a countdown, and after a messenger collision event it keeps
 * the eyes shut briefly, then rolls them in a circle.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EyeModifier : MonoBehaviour {

    /// <summary>
    /// Durations in seconds: a closed blink, an open phase, and how long eyes stay shut after a
    /// collision before rolling.
    /// </summary>
    private const float EyeClosedSeconds = 0.2f;
    private const float EyeOpendSeconds = 4;
    private const float CollisionEyesClosedSeconds = 0.5f;

    public Transform leftEye;
    public Transform rightEye;

    public Vector2 maxOffset;

    public Vector2 closedEyeOffset;

    public float eyeRollSpeed = 3f;

    [Range(-1, 1)]
    public float horizontal;

    [Range(-1, 1)]
    public float vertical;

    public bool eyesClosed = false;

    float initialVertical = 0;

    // Time until show/hide eyes
    float timer = 0;

    private bool collided = false;

    // Keep track of the direction that the character is facing
    private float previousDirection = 0;

    private AnimationController animationController;

    private bool useRealDeltaTime = true;

    public void Start() {
        State.Messenger.collided += OnCollision;
        State.Messenger.initializationCompleted += OnInitialized;
        initialVertical = vertical;
        animationController = GetComponent<AnimationController> ();
    }

    public void OnDestroy() {
        State.Messenger.collided -= OnCollision;
        State.Messenger.initializationCompleted -= OnInitialized;
    }

    private void OnInitialized() {
        eyesClosed = false;
        // Starts the open phase, so the first blink comes after the full open duration.
        timer = EyeOpendSeconds;
    }

    private void OnCollision() {
        collided = true;
        eyesClosed = true;
        // In collision mode the timer counts up from zero, unlike the blink countdown.
        timer = 0f;
        RefreshTextures();
    }

    public void Update() {

        if (!Application.isPlaying) {
            RefreshTextures();
            return;
        }

        if (collided) {
            timer += (useRealDeltaTime ? RealTime.deltaTime : Time.deltaTime);
            if (eyesClosed) {
                if (timer > CollisionEyesClosedSeconds) {
                    eyesClosed = false;
                } else {
                    return;
                }
            }
            // Sin and cos of one angle trace a circle; for example, timer 0.5 with speed 3 gives
            // horizontal 0.997 and vertical 0.071.
            horizontal = Mathf.Sin(timer * eyeRollSpeed);
            vertical = Mathf.Cos (timer * eyeRollSpeed);
            RefreshTextures();
            return;
        }

        timer -= Time.deltaTime;

        if (timer < 0) {
            // Alternates about 4 seconds open with 0.2 seconds closed.
            eyesClosed = !eyesClosed;
            timer = eyesClosed ? EyeClosedSeconds : EyeOpendSeconds;
            RefreshTextures();
        }
    }

    void RefreshTextures() {

        // The inputs are negated; for example, horizontal 1, vertical 0 and maxOffset.x 0.1 give
        // offset (-0.1, 0).
        Vector2 offset = -horizontal * maxOffset.x * Vector2.right
                         - vertical * maxOffset.y * Vector2.up;

        if (eyesClosed) {
            offset = closedEyeOffset;
            animationController.LashesDown ();
        } else {
            animationController.LashesUp ();
        }
        
        if (rightEye) {
            // In edit mode sharedMaterial is changed so no per-renderer copy is made, while in
            // play mode material gives this eye its own instance.
            Material mat = Application.isPlaying ? rightEye.renderer.material : rightEye.renderer.sharedMaterial;
            
            
            mat.SetVector ("_Offset", offset);
        }

        if (leftEye) {
            Material mat = Application.isPlaying ? leftEye.renderer.material : leftEye.renderer.sharedMaterial;
            mat.SetVector ("_Offset", offset);
        }

    }

    /// Update eye movement depending of the direction (left or right)
    public void UpdateLookDirection(float lookDirection) {
        // Refreshes only when the direction changes; a negative direction adds 0.8 to the starting
        // vertical and a positive one subtracts 0.8.
        if (!Mathf.Approximately (previousDirection, lookDirection)) {
            previousDirection = lookDirection;
            
            if (Mathf.Approximately (lookDirection, 0f)) {
                vertical = initialVertical;
            } else if (lookDirection < 0f) {
                vertical = initialVertical + .8f;
            } else {
                vertical = initialVertical - .8f;
            }

            RefreshTextures();
        }
    }

    public void UseRealDeltaTime(bool realDeltaTime) {
        useRealDeltaTime = realDeltaTime;
    }
    
}
