using UnityEngine;
using cTween;

public class TeleportEffectLogic : AbstractEffectLogic {
	public const float DefaultTeleportDistance = 45;
	public const float SafetyMargin = 20;

	private const float MininumSpeedAfterJump = 20;

	private const float PrepareToTeleportTime = .1f;
	private const float AlarmTime = 0f;
	private const float TeleportTime = .3f;
	private const float TeleportTimeScale = .2f;
	private readonly float teleportDistance;
	private Vector3 targetPosition;
	private Vector3 originalScale;
	private Vector3 teleportScale;

	protected Teleport teleport;

	readonly int groundLayerMask = (1 << LayerMask.NameToLayer("Ground"));
	readonly int collectibleMask = (1 << LayerMask.NameToLayer("Collectibles"));
	bool emergencyStop;
	float forwardSpeedBeforeJump;

	/// <summary>
	/// Prepare, alarm and teleport times are divided by the preferred time scale. At scale 1: 0.1s
	/// activation, 0 alarm, 0.3s deactivation, 0.4s total.
	/// </summary>
	public TeleportEffectLogic(float distance) : base(1f / SingletonManager.Player.PreferredTimeScale * (PrepareToTeleportTime + TeleportTime + AlarmTime), 1f/SingletonManager.Player.PreferredTimeScale * PrepareToTeleportTime, AlarmTime, 1f / SingletonManager.Player.PreferredTimeScale * TeleportTime) { 
		this.useRealTime = true;
		this.teleportDistance = distance;
	}

	protected override void Initialized() {
		messenger.TeleportStarted();
		// Drops to 0.2 almost instantly for the jump.
		SingletonManager.TimeManager.ShiftTime(TeleportTimeScale, 1e-4f);
		teleport = bird.transform.Find("Teleport").GetComponent<Teleport>();
		teleport.Enable();
		// Captured only here, so a Restart during the squash does not take the squashed scale as
		// the original.
		originalScale = bird.transform.localScale;
	}

	protected override void Restarted() {
		teleport.Enable();
	}

	protected override void Activating(float alpha) {
		teleport.Activating(alpha);
	}

	protected override void Activated() {
		RaycastHit hit;
		Transform transform = bird.transform;

		bird.physicsController.AlignBird();

		// Calculate target position
		var actualTeleportDistance = 0f;
		var isEnabled = true;
		var offset = -3f; // Use a negative offset to make the sphere cast more similar to a capsule cast
		if (isEnabled && SphereCast(transform, offset, out hit)) {
			Vector3 hitVector = hit.point-transform.position;
			var shouldRetry = true;
			// The cast starts 3 units behind the bird, so it can hit ground behind it. Such a hit
			// over 1 unit away is recast from the bird itself; with no hit then, the full distance
			// is used.
			if (Vector3.Dot(transform.right, hitVector) < 0 && Vector3.Distance(transform.position, hit.point) > 1.0f) {
				offset = 0;
				shouldRetry = SphereCast(transform, offset, out hit);
			}
			if (shouldRetry) {
				// Running a sphere cast, which only hits the surface of the collider, 
				// the camera (which is offset), will often get further than the bird model,
				// which leads to an ugly jump.
				// Thus this distance is decreased depending on the angle for being more precise.
				float correctedSafetyMargin = MathUtils.Map(transform.right.y, -1f, 1f, SafetyMargin, SafetyMargin/3); 
				// Subtract the offset for negative values, because the sphere cast is offset.
				actualTeleportDistance = Mathf.Max(0, hit.distance + offset - correctedSafetyMargin);
				targetPosition = transform.position + transform.right * actualTeleportDistance;
				// A blocked jump: AlarmEnded stops the bird instead of keeping its speed.
				emergencyStop = true;
			} else {
				actualTeleportDistance = teleportDistance;
				targetPosition = transform.position + transform.right * teleportDistance;
				emergencyStop = false;
			}
		} else {
			actualTeleportDistance = teleportDistance;
			targetPosition = transform.position + transform.right * teleportDistance;
			emergencyStop = false;
		}

		// Make sure we don't send bird further behind the first level, otherwise a fallback hierarchy creation would be needed
		if (transform.right.x < 0) {
			float initialXLimit = SingletonManager.LevelManager.currentLevel.initialXLimit;
			// The limit applies only when heading towards negative x.
			targetPosition.x = Mathf.Max(initialXLimit, targetPosition.x);
		}

		// Make sure we don't change our Z
		targetPosition.z = bird.transform.position.z;

		teleportScale = originalScale;
		// Squashes height to 0.1x for the jump, restored over Deactivating.
		teleportScale.y *= PrepareToTeleportTime;
		transform.localScale = teleportScale;

		// Zoom out just before jump
		SingletonManager.MainCamera.GetComponent<SmartZoom>().ModifiedProjectionSize(2f, false);

		// Gather coins on the path of teleport
		float distanceToGather = actualTeleportDistance;
		if (distanceToGather > 0) {
			// Rays at 0.5 spacing from -4 to 4: 17 parallel lines across the jump path.
			for (float offsetFromY = -4f; offsetFromY <= 4f; offsetFromY += 0.5f) {
				GatherCollectibles(transform.position + transform.up * offsetFromY, transform.right, distanceToGather);
			}
			GatherCollectibles(transform.position + transform.up * 0.5f, transform.right, distanceToGather);
			GatherCollectibles(transform.position - transform.up * 0.5f, transform.right, distanceToGather);
		}
	}

	private bool SphereCast(Transform transform, float offset, out RaycastHit hit) {
		// Length 45 + 20 - offset. From 3 units behind the bird, that is 68 units of cast,
		// reaching 65 ahead of the bird either way.
		return Physics.SphereCast(transform.position + offset * transform.right, 1, transform.right, out hit, teleportDistance + SafetyMargin - offset, groundLayerMask);
	}

	private void GatherCollectibles(Vector3 position, Vector3 right, float distance) {
		var hits = Physics.RaycastAll(position, right, distance, collectibleMask);
		foreach (RaycastHit h in hits) {
			bird.magnet.Capture(h.collider);
		}
		
		// DEBUG
		if (SingletonManager.debug) {
			Debug.DrawRay(position, right * distance, Color.white, 2f);
		}
	}

	protected override void Alarm(float alpha) {
	}

	protected override void AlarmEnded() {
		// Runs once as deactivation begins, before the bird moves, so the speed sampled here is
		// the pre-jump one.
		if (emergencyStop) {
			forwardSpeedBeforeJump = 0;
			bird.GetComponent<AnimationController>().EmergencyStop();
		} else {
			var forwardSpeed = Vector3.Dot(bird.rigidbody.velocity, bird.transform.right);
			// The bird keeps at least 20 units/s forward after a normal jump.
			forwardSpeedBeforeJump = Mathf.Max(forwardSpeed, MininumSpeedAfterJump);
		}
	}

	protected override void Deactivating(float alpha) {
		// Lerps from the current position each frame, so the approach eases in; alpha 1 lands
		// exactly on the target.
		bird.transform.position = Vector3.Lerp(bird.transform.position, targetPosition, alpha);
		bird.transform.localScale = Vector3.Lerp(teleportScale, originalScale, alpha);
		// Time scale ramps from 0.2 back to the preferred scale along with the move.
		SingletonManager.TimeManager.ShiftTime(Mathf.Lerp(TeleportTimeScale, SingletonManager.Player.PreferredTimeScale, alpha), 1e-4f);
		teleport.Deactivating(alpha);
	}

	protected override void Expired() {
		SingletonManager.MainCamera.GetComponent<SmartZoom>().NormalProjectionSize();
		SingletonManager.TimeManager.ShiftTime(SingletonManager.Player.PreferredTimeScale, 1e-4f);
		bird.transform.localScale = originalScale;
		// Velocity is set along the bird's current facing, discarding any sideways motion.
		bird.rigidbody.velocity = bird.transform.right * forwardSpeedBeforeJump;
		messenger.TeleportEnded();
		teleport.Expired();
	}
}
