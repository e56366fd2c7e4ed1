/*
 * Drives the map camera from touch input. Fingers pan it over the map, a two-finger pinch moves it
 * along the view ray to change height, and with no finger down it coasts on the last pan velocity
 * while springing back toward the last permitted position and height range. Each Update runs a
 * scripted move from MoveTo or LookAt first, then the gesture blocks, then panning and zooming or
 * coasting. UpdatePermittedPosition keeps lastPositionInPermittedArea inside the visible area, and
 * the pan damping and spring-back both pull toward it. TouchPosition keeps a short timed history
 * of samples for deltas and velocity.
 */
using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using UnityEngine;

[RequireComponent(typeof (Camera))]
public class MapCamera : MonoBehaviour
{
	/// <summary>
	/// Caps the spring-back velocity magnitude. Spring-back velocity is set from the offset to the
	/// permitted position.
	/// </summary>
	private const float MaximumPanSpeed = 2f;
	/// <summary>
	/// Screen width in inches at which the pinch multiplier is 1. For example, 1080 px at 310 dpi
	/// gives 1080 / (310 * 3.485) ≈ 1.0.
	/// </summary>
	private const float ReferenceWidthInches = 3.485f;

	/// <summary>
	/// x is the lowest camera height, where CurrentZoom is 0. y is the highest, where CurrentZoom
	/// is 1.
	/// </summary>
	public Vector2 minMaxHeight = new Vector2(30, 60);
	public float panSpeed = 40;
	/// <summary>
	/// Coasting velocity is lerped to zero with t = timeSinceLastPanning / panDragTime, so it
	/// reaches zero this many seconds after the last pan.
	/// </summary>
	public float panDragTime = 1;
	/// <summary>
	/// Passed with the camera's overshoot past the permitted position to MathUtils.MapClampedTo01,
	/// which scales down pan movement that heads further out.
	/// </summary>
	public float springDistance = 5;
	/// <summary>
	/// Turns the offset to the permitted position into a return velocity. For example, a 3 unit
	/// offset gives 1.5 at 0.5.
	/// </summary>
	public float springSpeed = .5f;
	public float zoomSpeed = 100;
	/// <summary>
	/// A pinch step may go this far past either end of minMaxHeight before Zoom rejects it. For
	/// example, 30..60 with 5 allows heights 25..65.
	/// </summary>
	public float zoomSpring = 5;
	/// <summary>
	/// The zoom spring lerps back with t = timeSinceLastZooming / zoomSpringTime.
	/// </summary>
	public float zoomSpringTime = 1;
	/// <summary>
	/// World units per second for a non-instant LookAt.
	/// </summary>
	public float automaticMovementSpeed = 6;
	public MapPanel mapPanel;

	/// <summary>
	/// Looks up the camera component on first use and caches it.
	/// </summary>
	public Camera CachedCamera
	{
		get
		{
			if (cachedCamera == null)
				cachedCamera = camera;
			return cachedCamera;
		}
	}

	public float CurrentZoom { get; private set; }
	public bool ValidGesture { get; private set; }
	public bool GesturesDisabled { get; private set; }
	/// <summary>
	/// While set, Update releases the panning touch and skips all pan, zoom and spring movement.
	/// The mouse-press checks still run.
	/// </summary>
	public bool PositionLocked { get; set; }
	public Vector3 InitialCameraPosition { get; private set; }

	private Camera cachedCamera;
	/// <summary>
	/// Built in Awake from the pitch and multiplied into the projection matrix.
	/// </summary>
	private Matrix4x4 skewMatrix = Matrix4x4.identity;
	private float timeSinceLastZooming;
	private float timeSinceLastPanning;
	private float timeSinceLastCameraMovement;
	private bool panningStarted;
	private Vector3 startPanPosition;
	private float lastPanDistance;
	private Vector2 currentPanVelocity = Vector2.zero;
	private int uiLayerMask;
	private int everyplayUILayerMask;
	private int mapIconLayerMask;
	private bool automaticMovementInProgress;
	private Vector3 targetPosition;
	private Action onTargetReached;
	private float automaticMovementTime;
	private float automaticMovementDuration;
	/// <summary>
	/// When true, ValidGesture stays false after a scripted move, so the touch still held cannot
	/// pan until a new press.
	/// </summary>
	private bool forceReleaseTouch;
	private float zoomSpeedMultiplier;
	/// <summary>
	/// Pending re-enable timer from DisableGestures. It is cancelled when gestures are enabled or
	/// disabled again.
	/// </summary>
	private ICancellable gestureEnableWatchdog;

	private readonly TouchPosition panningTouch = new TouchPosition();
	private readonly TouchPosition zoomTouch0 = new TouchPosition();
	private readonly TouchPosition zoomTouch1 = new TouchPosition();

	/// <summary>
	/// Target that spring-back and pan damping pull toward. It is set from pans, scripted moves and
	/// clamping to visibleArea.
	/// </summary>
	private Vector3 lastPositionInPermittedArea;
	/// <summary>
	/// Map bounds in the x/z plane: x is world x and y is world z.
	/// </summary>
	private Rect visibleArea;

	/// <summary>
	/// Besides the layer masks, Awake replaces the camera projection once and seeds the permitted
	/// position and zoom from the starting transform.
	/// </summary>
	[UsedImplicitly]
	private void Awake()
	{
		uiLayerMask = 1 << LayerMask.NameToLayer("UI Layer");
		mapIconLayerMask = 1 << LayerMask.NameToLayer("MapIconsLayer");
		everyplayUILayerMask = 1 << LayerMask.NameToLayer("Everyplay UI");
		InitialCameraPosition = transform.localPosition;

		// skewMatrix is applied before the perspective, so view-space y is divided by cos(pitch)
		// and z gets -sin(pitch)*y added. At a 30° pitch, y scales by about 1.155 and z shifts by
		// -0.5*y.
		var alpha = transform.localEulerAngles.x * Mathf.Deg2Rad;
		skewMatrix.m11 = 1 / Mathf.Cos(alpha);
		skewMatrix.m21 = -Mathf.Sin(alpha);
		CachedCamera.projectionMatrix = Matrix4x4.Perspective(CachedCamera.fieldOfView, CachedCamera.aspect, CachedCamera.nearClipPlane, CachedCamera.farClipPlane) * skewMatrix;

		mapPanel.HideLevelPanel(false, true);

		// A non-positive dpi falls back to a multiplier of 1.
		zoomSpeedMultiplier = Screen.dpi > 0 ? Screen.width / (Screen.dpi * ReferenceWidthInches) : 1;

		// Starting with the permitted position equal to the camera position means no spring-back
		// happens on the first frames.
		lastPositionInPermittedArea = transform.localPosition;
		UpdateZoom(lastPositionInPermittedArea.y);
	}

	/// <summary>
	/// The order is fixed: a scripted move or disabled gestures end the frame, press checks decide
	/// ValidGesture, PositionLocked stops movement, then either pan/zoom or coast and spring.
	/// </summary>
	[UsedImplicitly]
	private void Update()
	{
		var position = transform.localPosition;
		// AutomaticMovementInProgress also advances the scripted move, so it must run every frame
		// before any input.
		if (AutomaticMovementInProgress(position) || GesturesDisabled)
			return;

		if (Input.GetMouseButtonDown(0))
		{
			// ValidGesture is decided only on press and holds for the rest of the drag. A press
			// that starts on UI never pans.
			ValidGesture = !IsTouchingUI(Input.mousePosition);

			if (ValidGesture && !IsTouchingMapIcons(Input.mousePosition))
			{
				mapPanel.HideLevelPanel(false, false);
				SingletonManager.StateManager.MenuManager.map3D.BounceTropicIfNeeded();
			}
		}
		else if (Input.GetMouseButtonUp(0) && !mapPanel.mapDialog.IsHidden && IsTouchingMapIcons(Input.mousePosition))
		{
			// Releasing on an icon while the dialog shows pins the permitted position here, which
			// stops spring-back from moving the map under the dialog.
			lastPositionInPermittedArea = position;
		}

		if (PositionLocked)
		{
			panningTouch.Release();
			return;
		}

		// These timers grow every frame and are reset to 0 only by the actions they track.
		timeSinceLastPanning += RealTime.deltaTime;
		timeSinceLastZooming += RealTime.deltaTime;
		timeSinceLastCameraMovement += RealTime.deltaTime;

		if (ValidGesture && IsPanning())
		{
			timeSinceLastPanning = 0;
			Pan(ref position);

			// Records where this pan began, for LastPanDistance.
			if (!panningStarted)
			{
				panningStarted = true;
				startPanPosition = position;
			}

			// Two or more fingers pan with their averaged position and also pinch-zoom in the same
			// frame.
			if (IsZooming())
			{
				timeSinceLastZooming = 0;
				timeSinceLastCameraMovement = 0;
				Zoom(ref position);
			}
			else
			{
				zoomTouch0.Release();
				zoomTouch1.Release();
				// With one finger, a height left out of range by an earlier pinch is eased back.
				AdjustZoomSpring(ref position);
			}

			UpdatePermittedPosition(position, false);
			transform.localPosition = position;
		}
		else
		{
			panningTouch.Release();
			zoomTouch0.Release();
			zoomTouch1.Release();

			var springing = false;

			// Spring-back velocity is proportional to the offset. For example, a 6 unit x offset
			// at springSpeed 0.5 gives 3, which is clamped to magnitude 2 below.
			if (Mathf.Abs(lastPositionInPermittedArea.x - position.x) > 0.01f)
			{
				currentPanVelocity.x = (lastPositionInPermittedArea.x - position.x) * springSpeed;
				springing = true;
			}

			if (Mathf.Abs(lastPositionInPermittedArea.z - position.z) > 0.01f)
			{
				currentPanVelocity.y = (lastPositionInPermittedArea.z - position.z) * springSpeed;
				springing = true;
			}

			if (springing)
				currentPanVelocity = Vector2.ClampMagnitude(currentPanVelocity, MaximumPanSpeed);

			var updatePosition = (currentPanVelocity.sqrMagnitude > 0);
			if (updatePosition)
			{
				position += ViewportPanToWorldVelocity(position, currentPanVelocity * RealTime.deltaTime);
				// Because t grows with time since the last pan, the decay speeds up and reaches
				// zero after panDragTime.
				currentPanVelocity = Vector2.Lerp(currentPanVelocity, Vector3.zero, timeSinceLastPanning / panDragTime);
			}

			// AdjustZoomSpring is the left operand so it runs every frame. Putting updatePosition
			// first would short-circuit it away.
			updatePosition = AdjustZoomSpring(ref position) || updatePosition;

			if (updatePosition)
			{
				UpdatePermittedPosition(position, false);
				transform.localPosition = position;
			}
		}
	}

	/// <summary>
	/// Rays from the UI camera against two UI layers up to 100 units. A hit on either counts.
	/// </summary>
	private bool IsTouchingUI(Vector3 screenPosition)
	{
		var uiHit = Physics.Raycast(UICamera.mainCamera.ScreenPointToRay(screenPosition), 100f, uiLayerMask);
		var everyplayUIHit = Physics.Raycast(UICamera.mainCamera.ScreenPointToRay(screenPosition), 100f, everyplayUILayerMask);
		return (uiHit || everyplayUIHit);
	}

	private bool IsTouchingMapIcons(Vector3 screenPosition)
	{
		return Physics.Raycast(CachedCamera.ScreenPointToRay(screenPosition), 1000f, mapIconLayerMask);
	}

	/// <summary>
	/// Only touches pan, and the pan ends on the frame touch 0 reaches Ended.
	/// </summary>
	private bool IsPanning()
	{
		return (Input.touchCount > 0 && Input.GetTouch(0).phase != TouchPhase.Ended);
	}

	private bool IsZooming()
	{
		return (Input.touchCount >= 2);
	}

	/// <summary>
	/// Averages every touch in viewport space. The touch count is used as the sample id, so adding
	/// or lifting a finger clears the history instead of producing a jump. It needs at least one
	/// touch.
	/// </summary>
	private void UpdatePanningTouch()
	{
		var position = Vector2.zero;
		var touchesCount = Input.touchCount;
		for (var i = 0; i < touchesCount; i++)
		{
			var touch = Input.GetTouch(i);
			position += touch.position;
		}
		panningTouch.AddSample(touchesCount, CachedCamera.ScreenToViewportPoint(position / touchesCount));
	}

	/// <summary>
	/// Needs at least two touches. Each finger's history is tied to its fingerId.
	/// </summary>
	private void UpdateZoomingTouches()
	{
		var touch0 = Input.GetTouch(0);
		var touch1 = Input.GetTouch(1);
		zoomTouch0.AddSample(touch0.fingerId, CachedCamera.ScreenToViewportPoint(touch0.position));
		zoomTouch1.AddSample(touch1.fingerId, CachedCamera.ScreenToViewportPoint(touch1.position));
	}

	/// <summary>
	/// Deltas are negated so the map follows the finger. The negated sample velocity is kept for
	/// coasting after release.
	/// </summary>
	private void Pan(ref Vector3 position)
	{
		UpdatePanningTouch();
		currentPanVelocity = -panningTouch.Velocity;
		position += ViewportPanToWorldVelocity(position, -panningTouch.DeltaPosition);

		if (currentPanVelocity.sqrMagnitude > 0)
		{
			timeSinceLastCameraMovement = 0;
			mapPanel.HideLevelPanel(false, false);
		}
	}

	/// <summary>
	/// Viewport x maps to world x and viewport y to world z. Speed scales with zoom: at panSpeed
	/// 40, zoom 0 gives 16 and zoom 1 gives 40. Each axis is then damped by how far the camera
	/// already lies past the permitted position in that direction.
	/// </summary>
	private Vector3 ViewportPanToWorldVelocity(Vector3 currentPosition, Vector2 viewportCoordinates)
	{
		var screenMovement = new Vector3(viewportCoordinates.x, 0, viewportCoordinates.y);
		screenMovement *= panSpeed * (CurrentZoom * 0.6f + 0.4f);

		screenMovement.x *= MathUtils.MapClampedTo01(
			(currentPosition.x - lastPositionInPermittedArea.x) * Mathf.Sign(screenMovement.x),
			springDistance, 1);
		screenMovement.z *= MathUtils.MapClampedTo01(
			(currentPosition.z - lastPositionInPermittedArea.z) * Mathf.Sign(screenMovement.z),
			springDistance, 1);

		return screenMovement;
	}

	/// <summary>
	/// Always records newPosition first. Clamping runs only when forced or during a valid, enabled
	/// gesture. It returns whether any axis was clamped.
	/// </summary>
	private bool UpdatePermittedPosition(Vector3 newPosition, bool force = false)
	{
		lastPositionInPermittedArea = newPosition;
		if (!force && (GesturesDisabled || !ValidGesture))
			return false;

		// Dropping the translation column makes the inverse unproject viewport corners into ray
		// directions from the camera origin.
		var relativeMatrix = CachedCamera.worldToCameraMatrix;
		relativeMatrix.SetColumn(3, new Vector4(0, 0, 0, 1));
		var matrix = (CachedCamera.projectionMatrix * relativeMatrix).inverse;

		var minWorldBottom = matrix.MultiplyPoint(new Vector3(-1, -1, 0));
		var minWorldTop = matrix.MultiplyPoint(new Vector3(-1, -1, 1));
		var minWorldDirection = (minWorldTop - minWorldBottom).normalized;
		// Moving back along the bottom-left corner ray by newPosition.y / direction.y gives the
		// camera position at this height whose corner ray hits (xMin, 0, yMin). The top-right
		// corner below works the same way with the max edges.
		var minFactor = newPosition.y / minWorldDirection.y;
		var minPosition = new Vector3(visibleArea.xMin, 0, visibleArea.yMin) + minWorldDirection * minFactor;

		var maxWorldBottom = matrix.MultiplyPoint(new Vector3(1, 1, 0));
		var maxWorldTop = matrix.MultiplyPoint(new Vector3(1, 1, 1));
		var maxWorldDirection = (maxWorldTop - maxWorldBottom).normalized;
		var maxFactor = newPosition.y / maxWorldDirection.y;
		var maxPosition = new Vector3(visibleArea.xMax, 0, visibleArea.yMax) + maxWorldDirection * maxFactor;

		var changed = false;

		if (newPosition.x < minPosition.x)
		{
			lastPositionInPermittedArea.x = minPosition.x;
			// Velocity that would push further out is zeroed, while velocity back inside is kept.
			currentPanVelocity.x = Mathf.Max(currentPanVelocity.x, 0);
			changed = true;
		}
		else if (newPosition.x > maxPosition.x)
		{
			lastPositionInPermittedArea.x = maxPosition.x;
			currentPanVelocity.x = Mathf.Min(currentPanVelocity.x, 0);
			changed = true;
		}

		if (newPosition.z < minPosition.z)
		{
			lastPositionInPermittedArea.z = minPosition.z;
			currentPanVelocity.y = Mathf.Max(currentPanVelocity.y, 0);
			changed = true;
		}
		else if (newPosition.z > maxPosition.z)
		{
			lastPositionInPermittedArea.z = maxPosition.z;
			currentPanVelocity.y = Mathf.Min(currentPanVelocity.y, 0);
			changed = true;
		}

		return changed;
	}

	/// <summary>
	/// Maps a 0..1 viewport point to clip space, so (0.5, 0.5) becomes (0, 0), and unprojects it to
	/// a normalized world direction from the camera.
	/// </summary>
	public Vector3 ViewportToCameraDirection(Vector2 viewportPosition)
	{
		var relativeMatrix = CachedCamera.worldToCameraMatrix;
		relativeMatrix.SetColumn(3, new Vector4(0, 0, 0, 1));
		var matrix = (CachedCamera.projectionMatrix * relativeMatrix).inverse;

		viewportPosition = 2 * viewportPosition - Vector2.one;
		var minWorldBottom = matrix.MultiplyPoint(new Vector3(viewportPosition.x, viewportPosition.y, 0));
		var minWorldTop = matrix.MultiplyPoint(new Vector3(viewportPosition.x, viewportPosition.y, 1));
		return (minWorldTop - minWorldBottom).normalized;
	}

	/// <summary>
	/// Moves along the ray through the pinch centre by the change in finger distance, scaled by
	/// zoomSpeed and the screen multiplier. Steps landing outside the sprung height range are
	/// dropped entirely.
	/// </summary>
	private void Zoom(ref Vector3 position)
	{
		UpdateZoomingTouches();
		var delta = GetDistanceDelta();
		var zoomTouchCenter = (zoomTouch0.Position + zoomTouch1.Position) * 0.5f;
		var direction = CachedCamera.ViewportPointToRay(zoomTouchCenter).direction;
		var newPosition = position + direction * delta * zoomSpeed * zoomSpeedMultiplier;

		if (newPosition.y < minMaxHeight.x - zoomSpring || newPosition.y > minMaxHeight.y + zoomSpring)
			return;

		UpdateZoom(newPosition.y);
		position = newPosition;
	}

	private float GetDistanceDelta()
	{
		var distance = (zoomTouch0.Position - zoomTouch1.Position).magnitude;
		var previousDistance = (zoomTouch0.PreviousPosition - zoomTouch1.PreviousPosition).magnitude;
		return distance - previousDistance;
	}

	/// <summary>
	/// Maps height with minMaxHeight.x to 0 and minMaxHeight.y to 1.
	/// </summary>
	private void UpdateZoom(float yPosition)
	{
		CurrentZoom = MathUtils.Map(yPosition, minMaxHeight.x, minMaxHeight.y, 0, 1);
	}

	/// <summary>
	/// Returns false once the height is within 0.001 of the range. Otherwise it eases toward the
	/// range along the view axis and returns true.
	/// </summary>
	private bool AdjustZoomSpring(ref Vector3 position)
	{
		var newPosition = position;
		var permittedY = Mathf.Clamp(newPosition.y, minMaxHeight.x, minMaxHeight.y);

		if (Math.Abs(newPosition.y - permittedY) < .001f)
			return false;

		var distance = permittedY - newPosition.y;

		//Correct for different angle
		var distanceInWorldSpaceCorrected = distance / -transform.forward.y;
		newPosition = Vector3.Lerp(newPosition, newPosition - transform.forward * distanceInWorldSpaceCorrected, timeSinceLastZooming / zoomSpringTime);
		UpdateZoom(newPosition.y);
		position = newPosition;

		return true;
	}

	/// <summary>
	/// heightFactor 0 targets the lowest height and 1 the highest. The eye position is found by
	/// stepping back from the point along the view axis until that height is reached.
	/// </summary>
	public void LookAt(Vector3 point, float heightFactor, bool instantly, bool forceReleaseTouchToEnableGesturesAfterFinished, Action onFinished = null)
	{
		var height = Mathf.Lerp(minMaxHeight.x, minMaxHeight.y, heightFactor);
		var direction = -transform.forward;
		var distance = (height - point.y) / direction.y;

		// The object should be viewed at an angle
		var eyePosition = point + direction * distance;

		// With force false, this may only record the eye position without clamping it.
		UpdatePermittedPosition(eyePosition, false);

		if (instantly)
		{
			transform.localPosition = eyePosition;
			lastPositionInPermittedArea = eyePosition;
			CurrentZoom = heightFactor;
			onFinished.SafeInvoke();
		}
		else
		{
			// Duration is at least 1 second. For example, 30 units at speed 6 takes 5 seconds.
			var automaticMovementDuration = Mathf.Max(1, (eyePosition - transform.localPosition).magnitude / automaticMovementSpeed);
			MoveTo(eyePosition, automaticMovementDuration, forceReleaseTouchToEnableGesturesAfterFinished, onFinished);
		}
	}

	/// <summary>
	/// Starts a scripted move that Update drives. Gestures are invalid until it finishes.
	/// </summary>
	public void MoveTo(Vector3 position, float duration, bool forceReleaseTouchToEnableGesturesAfterFinished, Action onFinished = null)
	{
		forceReleaseTouch = forceReleaseTouchToEnableGesturesAfterFinished;
		targetPosition = position;
		automaticMovementTime = 0;
		automaticMovementDuration = duration;
		onTargetReached = onFinished;
		automaticMovementInProgress = true;
		ValidGesture = false;
	}

	private bool AutomaticMovementInProgress(Vector3 position)
	{
		if (!automaticMovementInProgress)
			return false;

		automaticMovementTime += RealTime.deltaTime;
		if ((targetPosition - position).sqrMagnitude > .0001f)
		{
			// Lerps from the current position each frame rather than from a fixed start, so the
			// camera eases in and lands exactly once elapsed time reaches duration.
			var lerpValue = automaticMovementTime / automaticMovementDuration;
			transform.localPosition = Vector3.Lerp(position, targetPosition, lerpValue);
			UpdateZoom(transform.localPosition.y);
			return true;
		}

		// The callback is cleared before it is invoked, so it may start another MoveTo.
		var onFinished = onTargetReached;
		onTargetReached = null;
		automaticMovementInProgress = false;
		ValidGesture = !forceReleaseTouch;
		lastPositionInPermittedArea = transform.localPosition;
		onFinished.SafeInvoke();
		return false;
	}

	public void StopMoving()
	{
		lastPositionInPermittedArea = transform.localPosition;
		currentPanVelocity = Vector2.zero;
	}

	/// <summary>
	/// Reset only by panning that moves and by pinching, not by spring-back or scripted moves.
	/// </summary>
	public float TimeSinceLastMapMovement()
	{
		return timeSinceLastCameraMovement;
	}

	/// <summary>
	/// Reading it ends the current measurement and restarts it from the current position. The value
	/// is kept until the next pan starts.
	/// </summary>
	public float LastPanDistance()
	{
		var position = transform.localPosition;
		if (panningStarted)
		{
			panningStarted = false;
			lastPanDistance = Vector3.Distance(startPanPosition, position);
			startPanPosition = position;
		}

		return lastPanDistance;
	}

	/// <summary>
	/// Each call restarts the timer. Gestures turn back on when NotifyAfter(3, …) fires unless
	/// EnableGestures runs first.
	/// </summary>
	public void DisableGestures()
	{
		if (gestureEnableWatchdog != null)
			gestureEnableWatchdog.Cancel();

		GesturesDisabled = true;
		gestureEnableWatchdog = SingletonManager.TimeManager.NotifyAfter(3, () =>
		{
			gestureEnableWatchdog = null;
			GesturesDisabled = false;
		});
	}

	public void EnableGestures()
	{
		if (gestureEnableWatchdog != null)
		{
			gestureEnableWatchdog.Cancel();
			gestureEnableWatchdog = null;
		}

		GesturesDisabled = false;
	}

	/// <summary>
	/// Clamps regardless of gesture state. If the camera was outside the new area, the level panel
	/// is hidden.
	/// </summary>
	public void UpdateVisibleArea(Rect area)
	{
		visibleArea = area;
		if (UpdatePermittedPosition(transform.localPosition, true))
		{
			mapPanel.HideLevelPanel(true, false);
		}
	}

	public bool IsInsideVisibleArea(Vector3 position)
	{
		return visibleArea.Contains(new Vector2(position.x, position.z));
	}

	public bool ValidClick()
	{
		// A click counts when it was a valid press and the camera has been still for 0.3 or its
		// last pan moved at most 0.5. Because of short-circuiting, LastPanDistance, which resets
		// its value, runs only when the first test fails.
		return ValidGesture && !GesturesDisabled && (this.TimeSinceLastMapMovement() >= 0.3f || this.LastPanDistance() <= 0.5f);
	}

	/// <summary>
	/// Keeps up to SampleCount (time, viewport position) samples for one touch id.
	/// </summary>
	private class TouchPosition
	{
		private const int SampleCount = 7;
		private const int NoTouchId = -1000;

		private int touchId;
		private readonly CyclicList<KeyValuePair<float, Vector2>> positions = new CyclicList<KeyValuePair<float, Vector2>>(SampleCount, false);

		public TouchPosition()
		{
			touchId = NoTouchId;
		}

		public Vector2 Position
		{
			get { return positions.Last().Value; }
		}

		public Vector2 PreviousPosition
		{
			get { return positions.Count > 1 ? positions[positions.Count - 2].Value : Position; }
		}

		public Vector2 DeltaPosition
		{
			get { return Position - PreviousPosition; }
		}

		/// <summary>
		/// Average velocity from the oldest to the newest sample. With a single sample, or equal
		/// timestamps, it is zero.
		/// </summary>
		public Vector2 Velocity
		{
			get
			{
				var oldestPosition = positions.First();
				var newestPosition = positions.Last();
				if (Mathf.Approximately(oldestPosition.Key, newestPosition.Key))
					return Vector2.zero;

				return (newestPosition.Value - oldestPosition.Value) / (newestPosition.Key - oldestPosition.Key);
			}
		}

		public void Copy(TouchPosition touch)
		{
			touchId = touch.touchId;
			positions.Clear();
			foreach (var position in touch.positions)
			{
				positions.AddLast(position);
			}
		}

		/// <summary>
		/// A new id clears the history. Otherwise the oldest sample is dropped once the list is
		/// full.
		/// </summary>
		public void AddSample(int newTouchId, Vector2 newPosition)
		{
			if (touchId != newTouchId)
				positions.Clear();
			else if (positions.Count >= SampleCount)
				positions.RemoveFirst();

			touchId = newTouchId;
			positions.AddLast(new KeyValuePair<float, Vector2>(RealTime.time, newPosition));
		}

		/// <summary>
		/// Only forgets the id, so the next sample of any id starts a fresh history.
		/// </summary>
		public void Release()
		{
			touchId = NoTouchId;
		}
	}
}
