/*
 * Turns touch-drag or external-controller input into steering for a bird rigidbody, and hands the
 * result to a subclass on every physics step. Update tracks the press state and seeds the virtual
 * joystick when a press begins. FixedUpdate refreshes the horizontal input, picks a force
 * multiplier and calls the abstract UpdatePhysics. For touch, drag deltas build up in
 * unitMoveVector, which is scaled down to at most unit length; from it the code derives
 * BirdSpaceTarget and a steering value in [-1, 1]. Start must run before the first Update or
 * FixedUpdate, because it sets gameSession, touchArea and externalJoystick. Public methods toggle
 * finish, rewind, boost, confusion and poison, and these change how input is read.
 */
using System;
using State;
using UnityEngine;

namespace PlayerPhysics
{
    public abstract class AbstractPhysicsController : MonoBehaviour, IArrowDataProvider
    {
        /// <summary>
        /// Bounds, as fractions of screen height, for the drag radius; MaxSensitivity is also
        /// reused as Rocky's turning modifier while poisoned.
        /// </summary>
        private const float MinSensitivity = 0.05f;
        private const float MaxSensitivity = 0.3f;
        /// <summary>
        /// Length of BirdSpaceTarget at full input, and how far ahead the finish autopilot samples
        /// the ground.
        /// </summary>
        private const float ArrowMaximumTargetDistance = 10.0f;
        private const float DefaultMaximumAltitude = 120.0f;
        /// <summary>
        /// Weights ground distances in SmartTurn and sets the upper force bound in
        /// SmartBrakingAdjustment.
        /// </summary>
        private const float SmartTurnUpwardsPreference = 0.6f;
        private const float DragDefaultSpeedForward = 1.0f;

        public PhysicsAttributes attributes;

        public ParticleSystem boostParticleEffect;

        public float maximumAngularVelocity = 2.0f;
        public float upwardsSpeedRatio = 0.415f;
        public float boostDuration = 3.0f;

        public bool boostActive { get; protected set; }

        /// <summary>
        /// FixedUpdate eases this toward maximumAngularVelocity with t = deltaTime each step, so a
        /// value set here fades back: at 0.02 s steps about 36% of the gap is left after one
        /// second.
        /// </summary>
        private float currentAngularVelocity;

        public void SetMaximumAngularVelocity(float value)
        {
            currentAngularVelocity = value;
        }

        private Vector3 jumpGroundPoint;
        private float jumpWaitTime;
        private float distanceCounterClockwise;
        private float distanceClockwise;

        /// <summary>
        /// Offset from the bird to the arrow tip, in world units; its direction drives steering in
        /// VirtualJoystickInput.
        /// </summary>
        public Vector3 BirdSpaceTarget { get; private set; }
        /// <summary>
        /// Last target held while pressed; after release the target is blended from here toward
        /// straight ahead.
        /// </summary>
        private Vector3 lastActiveBirdSpaceTarget;
        public float dragRadiusInPixels;
        /// <summary>
        /// Virtual joystick position in drag-radius units; touch handling keeps its length at most
        /// 1, and that length is the throttle.
        /// </summary>
        private Vector2 unitMoveVector;
        /// <summary>
        /// Reset on release; its ratio to timeToStopSteering fades steering out after release.
        /// </summary>
        private float timeSinceRelease;
        private float confusionStrength;
        private bool poisonEnabled;

        /// <summary>
        /// The arrow shows only while pressed and neither finished nor rewinding.
        /// </summary>
        public bool ShowArrow
        {
            get
            {
                if (finished || rewinding)
                {
                    return false;
                }

                if (Pressed)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// A 0..1 accumulator that rises while the raw joystick vector is pushed past length 1 and
        /// decays over time.
        /// </summary>
        public float SpeedLimitFactor { get; private set; }

        public float TargetFollowSpeed
        {
            get { return 12f; }
        }

        public float TurnRate
        {
            get { return attributes.turning / attributes.topSpeed; }
        }

        public float MaximumTargetDistance
        {
            get { return ArrowMaximumTargetDistance; }
        }

        public float CurrentForceMultiplier { get; private set; }
        public bool Pressed { get; private set; }
        protected TouchArea touchArea;
        private bool shouldTrackDominantTouchPosition;
        /// <summary>
        /// Real-time accumulator that limits touch-side sampling to about once per second.
        /// </summary>
        private float timeSinceLastTouchSample;
        /// <summary>
        /// Running average of how closely drags line up with the bird's forward axis; RecoverSpeed
        /// reads it.
        /// </summary>
        private float xAxisDragTracker;
        /// <summary>
        /// Throttle kept across releases; a new press seeds the joystick with it, and RecoverSpeed
        /// pulls the joystick back toward it.
        /// </summary>
        private float savedThrottle;
        private bool finished;
        private bool rewinding;
        public float totalMass { get; private set; }
        private BirdType birdType;

        private bool SoftCollision
        {
            get { return gameSession.groundCollisionState == GameSession.GroundCollisionState.SoftDeath; }
        }

        private bool RecoveringFromCrash
        {
            get
            {
                var state = gameSession.groundCollisionState;
                return state == GameSession.GroundCollisionState.GainingAltitude;
            }
        }

        /// <summary>
        /// Null means no smart-turn direction is chosen yet; once chosen it stays fixed until the
        /// turn condition ends and resets it.
        /// </summary>
        private bool? clockwiseSmartTurn = null;
        /// <summary>
        /// Reset by a strong turn drag, so SmartTurn stays off for one second after the player
        /// steers.
        /// </summary>
        private float secondsSinceTurnGesture;
        public Wind currentHeadWind;
        protected GameSession gameSession;
        private ExternalJoystick externalJoystick;
        private UISprite visualJoystick;
        public Vector3 previousBirdSpaceTarget;
        private float previousAngularVelocity;
        /// <summary>
        /// Lets FixedUpdate react once, on the first step after a release.
        /// </summary>
        private bool wasPressedBefore;
        private bool brakingDisabled;
        private bool brakingTutorial;

        /// <summary>
        /// Resolves the shared singletons, gives the bird a launch velocity of at least 20 along
        /// its right axis, and sums the mass of every child rigidbody, inactive ones included.
        /// </summary>
        public virtual void Start()
        {
            gameSession = SingletonManager.StateManager.gameSession;

            float maximumAltitude = SingletonManager.LevelManager.currentLevel.levelParameters.maximumAltitude;
            // A level value of zero or less keeps DefaultMaximumAltitude.
            if (maximumAltitude > 0)
                this.maximumAltitude = maximumAltitude;

            var menuManager = SingletonManager.StateManager.MenuManager;
            visualJoystick = menuManager.gameplayPanel.visualJoystick;

            touchArea = menuManager.GetComponent<TouchArea>();
            rigidbody.velocity = transform.right * Mathf.Max(attributes.topSpeed, 20f);
            currentAngularVelocity = maximumAngularVelocity;
            SetBoostActive(false);
            boostParticleEffect.Play();
            Rigidbody[] allChildrenRigidBodies = gameObject.GetComponentsInChildren<Rigidbody>(true);
            foreach (Rigidbody childRigidbody in allChildrenRigidBodies)
            {
                totalMass += childRigidbody.mass;
            }
            UpdateSensitivity();
            shouldTrackDominantTouchPosition = !SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.FirstSpecialSkill);
            birdType = GetComponent<Bird>().type;

            // In this one level, the Realistic bird gets a larger dead zone and tutorial braking
            // scaling.
            if (SingletonManager.LevelManager.currentLevel.levelParameters.levelName == "Tropic_BrakingTutorial2" && birdType == BirdType.Realistic)
            {
                deadZone = 0.5f;
                brakingTutorial = true;
            }
            InitializeExternalJoystick();
        }

        public void InitializeExternalJoystick()
        {
            externalJoystick = new ExternalJoystick();
            StartCoroutine(externalJoystick.CheckForControllers());
        }

        public void UpdateSensitivity()
        {
            dragRadiusInPixels = VirtualDragRadiusInPixels;
        }

        /// <summary>
        /// Maps the 0–4 sensitivity setting onto 0.05–0.3 of screen height; at the top setting a
        /// 1080-pixel screen gives a 324-pixel radius.
        /// </summary>
        public static float VirtualDragRadiusInPixels
        {
            get { return Screen.height * MathUtils.MapClamped(SingletonManager.Settings.Sensitivity, 0, 4.0f, MinSensitivity, MaxSensitivity); }
        }

        private void Update()
        {
            if (finished || rewinding)
            {
                return;
            }

            // A connected controller counts as always pressed and skips touch handling entirely.
            if (externalJoystick.Connected)
            {
                Pressed = true;
                externalJoystick.Update(SingletonManager.StateManager);
                return;
            }

            // On a new press, the joystick is seeded along the bird's screen-space heading at the
            // saved throttle, or 1 if none is saved, so dragging continues from the current course
            // rather than from zero.
            if (!Pressed && touchArea.Pressed)
            {
                var birdTransform = SingletonManager.BirdManager.activeBird.transform;
                var birdPosition = birdTransform.position;
                var mainCamera = SingletonManager.MainCamera;
                Vector2 screenBirdPosition = mainCamera.WorldToScreenPoint(birdPosition);
                Vector2 screenRightdPosition = mainCamera.WorldToScreenPoint(birdPosition + birdTransform.right * 5);
                float throttle = 1;
                if (!Mathf.Approximately(savedThrottle, 0))
                {
                    throttle = savedThrottle;
                }
                unitMoveVector = (screenRightdPosition - screenBirdPosition).normalized * throttle;
                BirdSpaceTarget = unitMoveVector * MaximumTargetDistance;
                lastActiveBirdSpaceTarget = BirdSpaceTarget;
            }

            if (Pressed && !touchArea.Pressed)
            {
                timeSinceRelease = 0;
            }
            Pressed = touchArea.Pressed;

            timeSinceLastTouchSample += RealTime.deltaTime;
            // Records at most once a second which half of the screen is pressed, and only until
            // the first-special-skill tutorial is complete.
            if (shouldTrackDominantTouchPosition && Pressed && timeSinceLastTouchSample > 1.0f)
            {
                timeSinceLastTouchSample = 0.0f;
                SingletonManager.Settings.AddTouchPositionSample(touchArea.PressPosition.x > Screen.width * 0.5f ? UIScreenPosition.Right : UIScreenPosition.Left);
            }
        }

        private void FixedUpdate()
        {
            bool alive = SingletonManager.StateManager.Alive && !SingletonManager.Player.fatallyCollided;
            currentAngularVelocity = Mathf.Lerp(currentAngularVelocity, maximumAngularVelocity, Time.deltaTime);

            Vector3 position = transform.position;
            Vector3 right = transform.right;
            Vector3 up = transform.up;
            Vector3 velocity = rigidbody.velocity;
            Vector3 normalizedVelocity = velocity.normalized;

            timeSinceRelease += Time.deltaTime;

            RefreshInputHorizontal();

            // Disabled braking forces full throttle. While pressed the throttle follows the
            // joystick length. On the first step after release, a throttle above 0.66 snaps to 1;
            // for example, 0.8 becomes 1 while 0.5 stays 0.5.
            if (brakingDisabled)
            {
                CurrentForceMultiplier = DragDefaultSpeedForward;
            }
            else if (Pressed)
            {
                CurrentForceMultiplier = unitMoveVector.magnitude;
                wasPressedBefore = true;
            }
            else if (wasPressedBefore)
            {
                if (CurrentForceMultiplier > 0.66f || savedThrottle > 0.66f)
                {
                    savedThrottle = DragDefaultSpeedForward;
                    CurrentForceMultiplier = DragDefaultSpeedForward;
                }
                wasPressedBefore = false;
            }

            // Runs even when not alive; the subclass decides what to skip.
            UpdatePhysics(alive, position, right, up, velocity, normalizedVelocity, currentAngularVelocity, CurrentInputHorizontal, CurrentForceMultiplier, Pressed, savedThrottle);

            if (!alive)
            {
                return;
            }

            // Beak weight pitches the nose only when the player isn't steering and no crash
            // recovery is under way.
            if (!Pressed && !RecoveringFromCrash && !SoftCollision)
            {
                UpdateBeakWeight(right, velocity);
            }
        }

        public void Finished()
        {
            Pressed = false;
            finished = true;
            // Height above the ground at the finish, which the autopilot holds when its path is
            // blocked.
            finishHeight = transform.position.y - SingletonManager.LevelManager.currentLevel.GroundPoint(transform.position).y;
        }

        public void AlignBird()
        {
            // Rotates only about z, so the bird faces BirdSpaceTarget in the 2D plane.
            var angles = Quaternion.FromToRotation(Vector3.right, BirdSpaceTarget).eulerAngles;
            transform.rotation = Quaternion.Euler(0, 0, angles.z);
        }

        public void Rewinding(bool state)
        {
            rewinding = state;
        }

        /// <summary>
        /// Below 10 units of forward speed a torque of up to beakWeight is added, full at zero
        /// speed and none at 10. Its sign depends on which way the right axis points in x, so the
        /// nose pitches down in both facings.
        /// </summary>
        private void UpdateBeakWeight(Vector3 direction, Vector3 velocity)
        {
            float velocityDot = Vector3.Dot(velocity, direction);
            if (velocityDot < minimumSpeedBeforeBeakWeight)
            {
                float remainder = MathUtils.MapClamped(velocityDot, 0, minimumSpeedBeforeBeakWeight, 1, 0);
                float torque = remainder * (direction.x > 0 ? -beakWeight : beakWeight);
                rigidbody.AddTorque(0, 0, torque, ForceMode.Acceleration);
            }
        }

        public void Collided()
        {
            StartCoroutine(DramaticDeath());
        }

        /// <summary>
        /// For half a second, adds x-axis torque with a random magnitude from deathRotationX,
        /// signed like the current x spin, under a raised angular velocity cap.
        /// </summary>
        public System.Collections.IEnumerator DramaticDeath()
        {
            rigidbody.maxAngularVelocity = deathMaxVelocity;
            float forceX = (rigidbody.angularVelocity.x > 0 ? 1 : -1) * UnityEngine.Random.Range(deathRotationX.minimum, deathRotationX.maximum);

            float time = 0.5f;
            while (time > 0)
            {
                time -= Time.deltaTime;
                rigidbody.AddTorque(forceX, 0, 0, ForceMode.Acceleration);
                yield return null;
            }
        }

        public void BoostStarted()
        {
            SetBoostActive(true);
        }

        public void BoostEnded()
        {
            SetBoostActive(false);
        }

        /// <summary>
        /// Particle emission follows the boost flag when an effect is assigned; the subclass is
        /// notified through BoostUpdated.
        /// </summary>
        private void SetBoostActive(bool active)
        {
            if (boostParticleEffect != null)
            {
                boostParticleEffect.enableEmission = active;
            }

            boostActive = active;
            BoostUpdated(active);
        }

        public float CurrentInputHorizontal { get; private set; }

        private void RefreshInputHorizontal()
        {
            CurrentInputHorizontal = externalJoystick.Connected ? ExternalJoystickInput() : VirtualJoystickInput();
        }

        /// <summary>
        /// Aims straight ahead at a distance scaled by the force multiplier; the X button zeroes
        /// the joystick throttle, and L1 or R1 override the analog axis with a full -1 or 1.
        /// </summary>
        protected float ExternalJoystickInput()
        {
            float maximumForwardedTargetDistance = MaximumTargetDistance * CurrentForceMultiplier;
            var birdTransform = SingletonManager.BirdManager.activeBird.transform;
            var birdRight = birdTransform.right;

            unitMoveVector = birdRight * (externalJoystick.PressingX ? 0 : 1);
            BirdSpaceTarget = birdRight * maximumForwardedTargetDistance;

            return externalJoystick.PressingL1 ? -1f : externalJoystick.PressingR1 ? 1f : externalJoystick.HorizontalAxis;
        }

        protected float VirtualJoystickInput()
        {
            var birdTransform = SingletonManager.BirdManager.activeBird.transform;
            Vector3 position = birdTransform.position;
            Vector3 right = birdTransform.right;
            Vector3 up = birdTransform.up;

            // Ramps from 0 to 1 over timeToStopSteering after release; for example, 0.5 s with the
            // default 1 s gives 0.5, which halves the output and moves the target halfway toward
            // straight ahead.
            float savedJoystickWeight = Mathf.Clamp01(timeSinceRelease / timeToStopSteering);
            // Poison rotates the joystick first and then cancels the fade, so poisoned steering
            // never relaxes.
            UpdatePoison();
            if (poisonEnabled)
            {
                savedJoystickWeight = 0;
            }

            secondsSinceTurnGesture += Time.deltaTime;

            if (!finished)
            {
                if (Pressed || RecoveringFromCrash)
                {
                    // Raw pixel delta divided by the drag radius, so a drag of one radius moves
                    // the joystick by 1.
                    var dragAmount = touchArea.PressDelta / dragRadiusInPixels;
                    SmartBrakingAdjustment(ref dragAmount);
                    if (confusionStrength > 0)
                    {
                        float strength = 0.001f * confusionStrength;
                        // Confusion adds a circular wobble of radius 0.001 × strength; a hazard
                        // strength of 1 gives 0.1 radius per frame.
                        dragAmount += new Vector2(Mathf.Sin(RealTime.time) * strength, Mathf.Cos(RealTime.time) * strength);
                    }
                    unitMoveVector += dragAmount;
                    float unitMoveVectorLength = unitMoveVector.magnitude;
                    // The warmup term is added per frame and the cooldown per second; a length of
                    // 1.2 adds 1.3 × 0.2 = 0.26 per frame before the cooldown of 0.7 × deltaTime
                    // is subtracted.
                    SpeedLimitFactor = Mathf.Clamp01(SpeedLimitFactor + speedLimitWarmup * (unitMoveVectorLength - 1f) - speedLimitCooldown * Time.deltaTime);

                    // If we exceed the maximum warm controller input, we scale down to 1f.
                    unitMoveVector = unitMoveVector / Math.Max(1.0f, unitMoveVectorLength);

                    // Runs after the clamp to unit length, so the saved throttle never exceeds 1.
                    RecoverSpeed(dragAmount, right);
                    KeepJoystickWithinTouchArea();
                    BirdSpaceTarget = unitMoveVector * MaximumTargetDistance;
                    lastActiveBirdSpaceTarget = BirdSpaceTarget;
                    savedJoystickWeight = 0;

                    // A mostly vertical drag with a joystick length over 0.5 counts as a
                    // deliberate turn.
                    if (FocusingOnTurning(right, up) && unitMoveVector.magnitude > 0.5)
                    {
                        secondsSinceTurnGesture = 0;
                    }
                }
                else
                {
                    float maximumForwardedTargetDistance = MaximumTargetDistance * CurrentForceMultiplier;
                    if (!poisonEnabled)
                    {
                        // Poison leaves the rotated target from UpdatePoison in place.
                        BirdSpaceTarget = Vector3.Lerp(lastActiveBirdSpaceTarget, right * maximumForwardedTargetDistance, savedJoystickWeight);
                    }
                }
            }
            else
            {
                // Finish autopilot: fly 20 units straight ahead if a sphere cast finds the path
                // clear; otherwise aim at the ground point 10 units ahead, raised by finishHeight.
                bool transitionEnded = false;

                if (finished && !transitionEnded)
                {
                    Pressed = true;
                    CurrentForceMultiplier = DragDefaultSpeedForward;
                    Vector3 flyInDirection = SingletonManager.LevelManager.currentLevel.GroundPoint(transform.position + Vector3.right * ArrowMaximumTargetDistance);

                    bool pathFree = FreePathInFront(20f);
                    BirdSpaceTarget = pathFree ? (Vector3.right * 20f) : flyInDirection + Vector3.up * finishHeight - transform.position;
                    unitMoveVector = BirdSpaceTarget.normalized;
                    savedJoystickWeight = 0;
                }
            }

            // Short joystick vectors give no steering; the dead zone is 0.3, or 0.5 in the braking
            // tutorial.
            if (unitMoveVector.magnitude < deadZone)
            {
                return 0;
            }

            DebugUtils.DrawLine(birdTransform.position, birdTransform.position + BirdSpaceTarget, Color.black);
            var targetDirection = BirdSpaceTarget.normalized;
            var dot = Vector3.Dot(targetDirection, right);
            // When the target is nearly behind (dot < -0.7), the side test uses the right axis
            // rotated 45° in the direction of the current spin, so the sign follows the turn
            // already under way instead of flipping.
            Quaternion currentRotation = Quaternion.Euler(0, 0, (Mathf.Sign(rigidbody.angularVelocity.z) * (45f)));
            Vector3 rotatedRight = currentRotation * right;
            float cross = Mathf.Sign(Vector3.Cross(targetDirection, dot < -0.7 ? rotatedRight : right).z);
            // Acos of the clamped dot gives the unsigned angle in radians, 0 to π; for a target
            // straight behind this is π.
            var output = Mathf.Acos(Mathf.Clamp(dot, -1f, 1f)) * cross;
            if (dot < -0.8f && secondsSinceTurnGesture > 1f)
            {
                output = SmartTurn(position, right, up, output);
            }
            else
            {
                clockwiseSmartTurn = null;
            }

            // Doubling the angle and clamping means any angle above 0.5 rad is full steer; for
            // example, 0.25 rad with no fade gives 0.5. NaN becomes 0.
            return float.IsNaN(output) ? 0f : Mathf.Clamp(output * 2f * (1f - savedJoystickWeight), -1f, 1f);
        }

        /// <summary>
        /// Scales down drags that oppose the current joystick direction. Rocky is exempt. The
        /// tutorial scales any opposing drag from 0.15 at force 0.4 to 1 at force 0.9. Elsewhere
        /// only drags more than about 134° from the current direction are scaled, from 0.2 at force
        /// 0.2 to 1 at force 0.6.
        /// </summary>
        private void SmartBrakingAdjustment(ref Vector2 dragAmount)
        {
            if (birdType == BirdType.Rocky)
            {
                return;
            }

            if (Vector2.Dot(dragAmount, unitMoveVector) < 0)
            {
                if (brakingTutorial)
                {
                    dragAmount = dragAmount * MathUtils.MapClamped(CurrentForceMultiplier, 0.4f, 0.9f, 0.15f, 1.0f);
                    return;

                }

                if (Vector2.Dot(dragAmount.normalized, unitMoveVector.normalized) < -0.7)
                {
                    dragAmount = dragAmount * MathUtils.MapClamped(CurrentForceMultiplier, 0.2f, SmartTurnUpwardsPreference, 0.2f, 1.0f);
                }
            }
        }

        private bool FocusingOnTurning(Vector3 birdRight, Vector3 birdUp)
        {
            // The Vector3 axes convert to Vector2; the result is true when the joystick points
            // more along the bird's up axis than along its right axis.
            return Math.Abs(Vector2.Dot(birdUp, unitMoveVector)) > Mathf.Abs(Vector2.Dot(birdRight, unitMoveVector));
        }

        public void DisableBraking(bool disable)
        {
            brakingDisabled = disable;
        }

        private float beakWeight = 4f;
        private float minimumSpeedBeforeBeakWeight = 10f;

        protected float maximumAltitude = DefaultMaximumAltitude;

        public float timeToStopSteering = 1f;

        private float finishHeight = 10f;

        public float deathMaxVelocity = 10f;
        public Range deathRotationX = new Range(25f, 45f);
        private float fudgeFactor = 0.3f;
        /// <summary>
        /// While poisoned, rotates the joystick by an angle in degrees equal to the change in z
        /// angular velocity per second × 0.3 × 14 / turning, so the arrow drifts with the bird's
        /// own spin. For example, with turning 14, a change of 10 per second gives 3°. When off,
        /// the stored velocity resets to 0.
        /// </summary>
        private void UpdatePoison()
        {
            if (poisonEnabled)
            {
                var velocityZ = rigidbody.angularVelocity.z;
                var velocityDifference = velocityZ - previousAngularVelocity;
                var targetVelocityDifference = velocityDifference / Time.deltaTime;
                float turningModifier = 14f / attributes.turning;
                if (birdType == BirdType.Rocky)
                {
                    turningModifier = MaxSensitivity;
                }
                unitMoveVector = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, 0f, (targetVelocityDifference * fudgeFactor * turningModifier)), Vector3.one) * (Vector4)unitMoveVector;
                BirdSpaceTarget = unitMoveVector * ArrowMaximumTargetDistance;
                previousAngularVelocity = velocityZ;
            }
            else
            {
                previousAngularVelocity = 0;
            }
        }

        public float speedLimitWarmup = 1.3f;
        public float speedLimitCooldown = 0.7f;

        private float deadZone = 0.3f;

        private bool FreePathInFront(float distance)
        {
            RaycastHit hit;
            Vector3 position = transform.position;
            // The cast uses world +x, not the bird's heading, with a radius of 4.
            if (Physics.SphereCast(position, 4f, Vector3.right, out hit, distance))
            {
                DebugUtils.DrawLine(position, hit.point, Color.red);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Raycasts toward ground up-forward and down-forward once, weights the two distances
        /// 0.4/0.6 or 0.6/0.4 by the sign of right.x, and picks clockwise when the weighted
        /// clockwise distance is larger. For example, with right.x &gt; 0, clockwise 50 and
        /// counter-clockwise 40, the weighted values are 20 and 24, so counter-clockwise wins. The
        /// angle's sign is then forced to match.
        /// </summary>
        private float SmartTurn(Vector3 birdPos, Vector3 birdRight, Vector3 birdUp, float angle)
        {
            if (clockwiseSmartTurn == null)
            {
                distanceCounterClockwise = RaycastGroundDistance(birdPos, birdRight * 0.5f + birdUp);
                distanceClockwise = RaycastGroundDistance(birdPos, birdRight * 0.5f - birdUp);

                bool goingLeft = birdRight.x > 0.0f;
                float preference = goingLeft ? 1.0f - SmartTurnUpwardsPreference : SmartTurnUpwardsPreference;
                float opposingPreference = 1.0f - preference;
                clockwiseSmartTurn = distanceClockwise * preference > distanceCounterClockwise * opposingPreference;
            }

            if (clockwiseSmartTurn.Value)
            {
                angle = Mathf.Abs(angle);
            }
            else
            {
                angle = -Mathf.Abs(angle);
            }

            return angle;
        }

        private void RecoverSpeed(Vector2 dragAmount, Vector3 birdRight)
        {
            float normalizedDragX = Mathf.Abs(Vector2.Dot(dragAmount.normalized, birdRight));
            // Each call halves the old value and adds half the new one, so a few strongly forward
            // or backward drags push it above 0.8.
            xAxisDragTracker = (xAxisDragTracker + normalizedDragX) * 0.5f;
            if (xAxisDragTracker > 0.8f)
            {
                // Mostly forward or backward drags are throttle changes, so the new length becomes
                // the saved throttle.
                savedThrottle = unitMoveVector.magnitude;
            }
            else if (unitMoveVector.magnitude < savedThrottle)
            {
                // Other drags pull a shrunken joystick back toward the saved length at a rate of
                // deltaTime per step.
                unitMoveVector = Vector2.Lerp(unitMoveVector, unitMoveVector.normalized * savedThrottle, Time.deltaTime * 1f);
            }
        }

        private void KeepJoystickWithinTouchArea()
        {
            Vector2 screenCenter = new Vector2(Screen.width, Screen.height) * 0.5f;
            // Screen position of the virtual joystick centre, which is the press point minus the
            // joystick in pixels, relative to the screen centre.
            Vector2 touchDelta = touchArea.PressPosition - unitMoveVector * this.dragRadiusInPixels - screenCenter;
            Vector2 maxTouchDelta = screenCenter - Vector2.one * this.dragRadiusInPixels;
            if (touchDelta.x < maxTouchDelta.x && Mathf.Abs(touchDelta.y) < maxTouchDelta.y)
            {
                return;
            }
            if (Mathf.Abs(touchDelta.y) > maxTouchDelta.y)
            {
                return;
            }
            // Scales the offset back to the limit; with a 1920×1080 screen and radius 200 the
            // limit is (760, 340), so (950, 100) scales by 0.8 to (760, 80), and the joystick is
            // recomputed from that centre.
            float division = Mathf.Min(maxTouchDelta.x / Mathf.Abs(touchDelta.x), maxTouchDelta.y / Mathf.Abs(touchDelta.y));
            Vector2 recoveredTouchDelta = touchDelta * division;
            unitMoveVector = (touchArea.PressPosition - recoveredTouchDelta - screenCenter) / this.dragRadiusInPixels;

            // If we exceed the maximum warm controller input, we scale down to 1f.
            unitMoveVector = unitMoveVector / Math.Max(1.0f, unitMoveVector.magnitude);
        }

        protected float RaycastGroundDistance(Vector3 position, Vector3 direction)
        {
            RaycastHit hit;

            // A ground-layer miss within 100 units returns float.MaxValue, which counts as the
            // farthest distance in SmartTurn.
            float furthestIntersect = 100f;

            LayerMask groundLayerMask = LayerMask.GetMask("Ground");
            bool hitSomething = Physics.Raycast(position, direction, out hit, furthestIntersect, groundLayerMask);
            return hitSomething ? hit.distance : float.MaxValue;
        }

        public void AttributesUpdated(PhysicsAttributes physicsAttributes)
        {
            // The subclass is re-initialised with the new attributes through
            // AttributesInitialized.
            attributes = physicsAttributes;
            AttributesInitialized();
        }

        public void HazardCollision(float hazardStrength)
        {
            // A hazard strength of 1 gives a confusion strength of 100.
            confusionStrength = 100f * hazardStrength;
        }

        public void StopConfusion()
        {
            confusionStrength = 0;
        }

        public void EnablePoison(bool enabled)
        {
            poisonEnabled = enabled;
        }

        /// <summary>
        /// Calls to this method are compiled only when DEV_TOOLS is defined. During a jump wait it
        /// pins the bird 5 units above the jump ground point along the ground normal, and restores
        /// the mesh layer when the wait expires.
        /// </summary>
        [System.Diagnostics.Conditional("DEV_TOOLS")]
        private void HandleDebugOperations()
        {
            if (Input.touchCount == 1 || Input.touchCount == 2)
            {
                float tapDistance = 100;
                Touch touch = Input.GetTouch(0);
                if (Input.touchCount == 2)
                {
                    tapDistance = 1000;
                    Touch touch2 = Input.GetTouch(1);
                    if (touch2.position.y > touch.position.y)
                    {
                        if (touch2.position.x < touch.position.x)
                        {
                            touch = touch2;
                        }
                    }
                }
                float heightWeight = touch.position.y / Screen.height;
                float leftWeight = touch.position.x / Screen.width;
                if (heightWeight > 0.9f && leftWeight < 0.1)
                {
                }
            }
            if (jumpWaitTime > 0)
            {
                Vector3 normal = SingletonManager.LevelManager.currentLevel.ClosestGroundNormal(jumpGroundPoint, false);
                transform.rotation = Quaternion.FromToRotation(new Vector3(0, 1, 0), normal);
                transform.position = jumpGroundPoint + (normal * 5);
                jumpWaitTime = jumpWaitTime - Time.deltaTime;
                if (jumpWaitTime <= 0)
                {
                    MiscUtils.SetLayerRecursively(transform.Find("Mesh").gameObject, LayerMask.NameToLayer("PlayerMesh"));
                }
            }
            DebugManager.JumpMode = jumpWaitTime > 0;
        }

        [System.Diagnostics.Conditional("DEV_TOOLS")]
        private void DebugJump(float speed)
        {
            gameSession.energy = 0f;
            float xDist = jumpWaitTime >= 0f ? jumpGroundPoint.x : transform.position.x;
            jumpGroundPoint = SingletonManager.LevelManager.GroundPoint(new Vector2(xDist + Time.deltaTime * speed, transform.position.y));
            jumpWaitTime = 2f;
            SingletonManager.StateManager.TriggerEvent(new ValueEvent<float>(GameEventType.CollectEnergy, 1f));
            MiscUtils.SetLayerRecursively(transform.Find("Mesh").gameObject, LayerMask.NameToLayer("TransparentFX"));
        }

        /// <summary>
        /// Ignored while pressed; it also stores the throttle, which the next press uses as its
        /// starting joystick length.
        /// </summary>
        public void SuggestArrowDirection(Vector2 direction, float throttle = 1)
        {
            if (this.Pressed)
            {
                return;
            }

            this.unitMoveVector = direction;
            this.BirdSpaceTarget = unitMoveVector * this.MaximumTargetDistance;
            this.lastActiveBirdSpaceTarget = this.BirdSpaceTarget;
            this.CurrentForceMultiplier = throttle;
            this.savedThrottle = throttle;
        }

        public abstract float effort { get; }

        public abstract void EnergyUpdated(EnergyUpdateType energyUpdateType);

        /// <summary>
        /// Called every FixedUpdate with the bird's current frame vectors and this step's input.
        /// </summary>
        protected abstract void UpdatePhysics(bool alive, Vector3 position, Vector3 right, Vector3 up, Vector3 velocity, Vector3 normalizedVelocity, float maximumAngularVelocity, float input, float forceMultiplier, bool pressed, float savedThrottle);

        protected abstract void BoostUpdated(bool active);

        public abstract float CollectEnergyConsumption();

        public abstract void EnableSlowMotion(bool enable);

        protected abstract void AttributesInitialized();
    }
}
