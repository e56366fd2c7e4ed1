/*
 * Central time control: TimeScale wraps Unity's time scale and checks it against a stored encoded
 * copy, ShiftTime blends the scale over real time through a Transition, and NotifyAfter runs
 * callbacks after real-time delays. Update processes cancellations and due callbacks first, then
 * advances the transition. Physics timing follows fixedTimeRatio, which
 * TemporarilyActivateAccuratePhysics lowers for two seconds. Server time is requested via
 * RefreshServerTime and kept as a server timestamp plus the local time it arrived, so it can be
 * advanced locally.
 */
using System;
using System.Collections.Generic;
using ArabicSupport;
using UnityEngine;

public class TimeManager : MonoBehaviour
{
	private class ServerTime
	{
		private readonly long lastKnownSecondsSinceEpoch;
		private readonly System.DateTime localUpdateTime;

		public ServerTime(long timeSinceEpoch)
		{
			lastKnownSecondsSinceEpoch = timeSinceEpoch;
			localUpdateTime = System.DateTime.UtcNow;
		}

		public long ApproximateTimeSinceEpoch
		{
			get
			{
				var diff = System.DateTime.UtcNow - localUpdateTime;
				// Adds whole elapsed seconds, truncated: a value of 1000 read 2.7 seconds after
				// arrival gives 1002.
				return lastKnownSecondsSinceEpoch + (long)diff.TotalSeconds;
			}
		}
	}

	public long? ApproximateTimeSinceEpoch
	{
		// Null until a server time has been received, and again after invalidation.
		get { return serverTime != null ? serverTime.ApproximateTimeSinceEpoch : (long?) null; }
	}

	private const uint ObfuscatedTimeScaleAdd = 0x3DA17FF4;
	private const uint ObfuscatedTimeScaleXor = 0x1948A5BC;

	/// <summary>
	/// Seconds of real time per physics step; fixedDeltaTime is this multiplied by the time scale
	/// where the code compensates.
	/// </summary>
	public float fixedTimeRatio;

	private static uint obfuscatedTimeScale = 0;
	private Transition currentTransition;
	private ICancellable physicsTimestepWatchdog;
	private ServerTime serverTime;
	private bool waitingForServerTime;

	public static float TimeScale
	{
		get
		{
			var timeScale = Time.timeScale;
			if (SingletonManager.ProgressManager != null && SingletonManager.Progress != null)
			{
				// Decodes the stored copy (xor, then subtract) and compares it bit for bit with
				// Unity's scale; a scale written to Time.timeScale without this setter shows as a
				// mismatch.
				var tamperingDetected = BitConverter.ToUInt32(BitConverter.GetBytes(timeScale), 0) != (obfuscatedTimeScale ^ ObfuscatedTimeScaleXor) - ObfuscatedTimeScaleAdd;

				SingletonManager.Progress.TrackChanges(tamperingDetected, (int) ProgressManager.Cheat.TimeScale);
			}
			return timeScale;
		}
		set
		{
			Time.timeScale = value;
			// + binds tighter than ^, so the value is (bits + add) xor xor-constant, the reverse
			// of the getter; uint arithmetic wraps on overflow.
			obfuscatedTimeScale = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0) + ObfuscatedTimeScaleAdd ^ ObfuscatedTimeScaleXor;
		}
	}

	public void Awake()
	{
		fixedTimeRatio = DefaultFixedTimeRatio;
	}

	public static float DefaultFixedTimeRatio
	{
		get { return PlatformInfo.IsSlowCPU ? (1.0f/30) : (1.0f/60); }
	}

	public void UpdateTimeScaleAndFixedDeltaTime(float timeScale)
	{
		TimeScale = timeScale;
		// Keeps physics steps per real second constant: ratio 1/60 at scale 0.5 gives 1/120 game
		// seconds, which is 1/60 real seconds.
		Time.fixedDeltaTime = timeScale * fixedTimeRatio;
	}

	public ICancellable ShiftTime(float targetTimeScale, float transitionSeconds, System.Action timeShiftEnded = null, bool messWithFixedTime = false)
	{
		// Replaces any running transition, starting from the current scale.
		currentTransition = new Transition(TimeScale, targetTimeScale, transitionSeconds, fixedTimeRatio, messWithFixedTime);

		if (timeShiftEnded != null)
		{
			// The returned token cancels only this notification, not the transition.
			return NotifyAfter(transitionSeconds, timeShiftEnded);
		}

		return null; // No need to watch this transition since the caller doesn't care.
	}

	public void ResetTime()
	{
		currentTransition = null;
		TimeScale = 1;
		Time.fixedDeltaTime = fixedTimeRatio; // Compensate TimeScale change on physics
	}
	
	/// <summary>
	/// Starts a countdown which notifies the specified listener when time has elapsed. In contrast to ShiftTime, this is invariant against changes to timescale.
	/// </summary>
	/// <param name="seconds">Duration of countdown.</param>
	/// <param name="timeElapsed"></param>
	/// <returns>A cancellation token that can be used to cancel the countdown at any point.</returns>
	public ICancellable NotifyAfter(float seconds, System.Action timeElapsed)
	{
		var listener = new WaitingListener(seconds, timeElapsed);
		listenersWaiting.AddLast(listener);
		// Cancellation only marks the listener; it is removed on the next Update, and cancelling
		// twice or after it fired has no further effect.
		return new CancellationToken(() =>
			{
				lock (listenersCancelled)
				{
					listenersCancelled.Add(listener);
				}
			});
	}
	
	private readonly LinkedList<WaitingListener> listenersWaiting = new LinkedList<WaitingListener>();
	private readonly HashSet<WaitingListener> listenersCancelled = new HashSet<WaitingListener>();

	private class CancellationToken : ICancellable
	{
		private readonly System.Action cancelAction;

		public CancellationToken(System.Action cancelAction)
		{
			this.cancelAction = cancelAction;
		}

		public void Cancel()
		{
			cancelAction.Invoke();
		}
	}

	private class WaitingListener
	{
		private float timeRemaining;
		private readonly System.Action listener;
		
		public WaitingListener(float seconds, System.Action timeElapsed)
		{
			timeRemaining = seconds;
			listener = timeElapsed;
		}

		public bool expired
		{
			// Because Update returns early once expired, a zero-second wait fires on the first
			// Update after it is added.
			get { return timeRemaining <= 0.0f; }
		}

		public void Update()
		{
			if (expired)
			{
				return;
			}

			// Counts down in real time, so time scale changes do not stretch the wait.
			timeRemaining -= RealTime.deltaTime;
		}

		public void Notify()
		{
			if (listener != null)
			{
				listener.Invoke();
			}
		}
	}

	private class Transition
	{
		private readonly float initialTimeScale;
		private readonly float targetTimeScale;
		private readonly float totalTime;
		private float time;
		private readonly float fixedTimeRatio;
		private readonly bool messWithFixedTime;

		public Transition(float initialTimeScale, float targetTimeScale, float totalTime, float fixedTimeRatio, bool messWithFixedTime)
		{
			this.initialTimeScale = initialTimeScale;
			this.targetTimeScale = targetTimeScale;
			this.totalTime = totalTime;
			this.fixedTimeRatio = fixedTimeRatio;
			this.messWithFixedTime = messWithFixedTime;
		}

		public bool expired
		{
			get
			{
				return time >= totalTime;
			}
		}

		public void Update(float realDeltaTime)
		{
			time = time + realDeltaTime;
			// Example: blending from 1 to 0.2 over 0.5 seconds gives 0.6 after 0.25 seconds; the
			// factor is clamped, so overshoot lands on the target.
			var factor = Mathf.Clamp01(time / totalTime);
			TimeManager.TimeScale = Mathf.Lerp(initialTimeScale, targetTimeScale, factor);
			if (messWithFixedTime)
			{
				// Uses the ratio captured when the transition was built.
				Time.fixedDeltaTime = TimeManager.TimeScale * fixedTimeRatio;
			}
		}
	}

	private void Update()
	{
		lock (listenersCancelled)
		{
			var node = listenersWaiting.First;
			var next = node;
			// next is read before any removal so the walk can continue after the current node is
			// unlinked.
			for (; node != null; node = next)
			{
				next = node.Next;
				var listener = node.Value;
				if (listenersCancelled.Contains(listener))
				{
					// Cancelled listeners are dropped without being notified.
					listenersWaiting.Remove(node);
				}
				else
				{
					listener.Update();
					if (listener.expired)
					{
						// Callbacks run inside the lock; the lock is re-entrant, so cancelling a
						// token from a callback on this thread does not block.
						listener.Notify();
						listenersWaiting.Remove(node);
					}
				}
			}
			listenersCancelled.Clear();
		}

		if (currentTransition != null)
		{
			// Driven by real delta time, so the blend lasts transitionSeconds however slow the
			// scale gets.
			currentTransition.Update(RealTime.deltaTime);

			if (currentTransition.expired)
			{
				if (SingletonManager.debug)
				{
					Debug.Log("TimeScale: " + TimeScale);
				}
				currentTransition = null;
			}
		}
	}

	public void InvalidateServerTimestamp()
	{
		serverTime = null;
	}

	private void UpdateServerTimestamp(string timeSinceEpoch)
	{
		// Cleared first, so an empty or unparsable value leaves no server time.
		InvalidateServerTimestamp();

		if (string.IsNullOrEmpty(timeSinceEpoch))
		{
			// Invalidating the current value is enough.
			return;
		}

		long decodedSeconds;
		if (long.TryParse(timeSinceEpoch, out decodedSeconds))
		{
			serverTime = new ServerTime(decodedSeconds);
		}
	}

	public void TemporarilyActivateAccuratePhysics()
	{
		if (physicsTimestepWatchdog != null)
		{
			// Cancelling the earlier restore makes repeated calls extend the window to two seconds
			// after the latest call.
			physicsTimestepWatchdog.Cancel();
			physicsTimestepWatchdog = null;
		}

		// For example, 1/60 divided by 2.5 gives steps of 1/150 seconds; fixedDeltaTime is set
		// without scaling by the time scale.
		fixedTimeRatio = DefaultFixedTimeRatio / 2.5f;
		Time.fixedDeltaTime = fixedTimeRatio;

		physicsTimestepWatchdog = NotifyAfter(2.0f, () =>
			{
				physicsTimestepWatchdog = null;
				fixedTimeRatio = DefaultFixedTimeRatio;
				Time.fixedDeltaTime = fixedTimeRatio;
			});
	}

	// Directly triggers a network request if a refresh is needed. The result comes in as notification.
	public void RefreshServerTime(bool force = false)
	{
		if (force)
		{
			InvalidateServerTimestamp();
		}

		if (serverTime != null || waitingForServerTime)
		{
			// Has not expired or is already requested.
			return;
		}

		// Set before the request so further calls skip until a reply or failure clears it.
		waitingForServerTime = true;

		SingletonManager.ServerConnector.GetServerTime(OnServerTimeReceived, OnServerTimeFailed);
	}

	private void OnServerTimeReceived(JSONObject response)
	{
		// Cleared before the null check, so a later refresh can retry even after the exception
		// below.
		waitingForServerTime = false;

		if (response == null)
		{
			throw new MessageParsingException();
		}

		// Updating the internal timestamp may fail as that happens to be optional.
		UpdateServerTimestamp(response.GetField("timeSince2kEpoch").str);

		// Directly trigger the daily reward if this isn't about an obsolete level.
		if (State.StateManager.UpAndRunning)
		{
			SingletonManager.StateManager.ShowDailyRewardIfNeeded();
		}
	}

	private void OnServerTimeFailed()
	{
		// Clears the pending flag so the next RefreshServerTime sends a new request.
		waitingForServerTime = false;
		if (SingletonManager.debug)
		{
			Debug.LogWarning("Failed to refresh server time");
		}
	}
}
