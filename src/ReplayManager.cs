using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Handles the recording and playback of Replays.
/// </summary>
public class ReplayManager
{
	/// <summary>
	/// The version number of a Replay.
	/// </summary>
	public const short ReplayVersion = 9;

	/// <summary>
	/// The last version of a replay that would contain legacy events.
	/// </summary>
	public const short ReplayVersionWithLegacyEvents = 7;

	/// <summary>
	/// Maximum number of ghost replays shown on race levels.
	/// </summary>
	private const int MaxReplaysShownOnRaceLevels = 20;

	/// <summary>
	/// Maximum number of ghost replays shown.
	/// </summary>
	private const int MaxReplaysShown = 10;

	/// <summary>
	/// Orientation measured in degrees.
	/// </summary>
	public const float OrientationThresholdLongTerm = 45f;

	/// <summary>
	/// Threshold set at 300 - that means the last saved position x position y position can be no less than 17 i.e. squareRoot(300) distance and so on.
	/// </summary>
	public const float PositionThresholdLongTerm = 300f;

	/// <summary>
	/// e.g. 10 forward 0 up would record the player position.
	/// </summary>
	public const float VelocityThresholdLongTerm = 50f;

	/// <summary>
	/// Threshold set at 100 - that means the last saved position x position y position can be no less than 10 i.e. squareRoot(100) distance and so on.
	/// </summary>
	public const float PositionThresholdImmediate = 100f;

	/// <summary>
	/// e.g. 10 forward 0 up would record the player position.
	/// </summary>
	public const float VelocityThresholdImmediate = 50f;

	/// <summary>
	/// The current replay being recorded, can be null if the level ended and the replay was saved.
	/// </summary>
	private Replay currentReplay;

	/// <summary>
	/// A cache of active replays that can be converted to an array.
	/// </summary>
	private Replay[] cachedActiveReplays;

	/// <summary>
	/// The last replay snapshot taken during the current replay.
	/// </summary>
	private ReplaySnapshot lastSnapshot;

	/// <summary>
	/// Replays that were recorded.
	/// </summary>
	private readonly Queue<Replay> replays = new Queue<Replay>();

	/// <summary>
	/// Current replays that are being played back.
	/// </summary>
	private readonly HashSet<Replay> activeReplays = new HashSet<Replay>();

	/// <summary>
	/// The number of replays to keep.
	/// </summary>
	public static int MaxReplayCount
	{
		get
		{
			// The value is stored in PlayerPrefs, so the limit lasts across sessions. With no
			// stored value this reads 0, and RecordGameEnd then keeps no replays at all.
			return PlayerPrefs.GetInt("max_replay_count", 0);
		}
		set
		{
			PlayerPrefs.SetInt("max_replay_count", value);
		}
	}

	/// <summary>
	/// The latest saved replay string.
	/// </summary>
	public string SavedReplay
	{
		get;
		private set;
	}

	/// <summary>
	/// All replays that have been recorded.
	/// </summary>
	public IEnumerable<Replay> AllReplays
	{
		get
		{
			// This is the live queue, in recording order with the oldest first.
			return this.replays;
		}
	}

	/// <summary>
	/// Replays that are currently being played back.
	/// </summary>
	public Replay[] ActiveReplays
	{
		get
		{
			// Only the count is compared. RecordGameStart sets the cache to an empty array, so the
			// next read after it always rebuilds.
			if (this.activeReplays.Count != this.cachedActiveReplays.Length)
			{
				this.cachedActiveReplays = new Replay[this.activeReplays.Count];
				this.activeReplays.CopyTo(this.cachedActiveReplays);
			}
			return this.cachedActiveReplays;
		}
	}

	/// <summary>
	/// Detects the bird type of the owner of a serialized Replay.
	/// </summary>
	/// <param name="replayData">Data.</param>
	public static BirdType DetectReplayBirdType(byte[] replayData)
	{
		return Replay.ExtractBirdType(replayData);
	}

	/// <summary>
	/// Records that a level has started.
	/// </summary>
	/// <param name="birdType">Bird type.</param>
	/// <param name="levelIdentifier">Level identifier.</param>
	public void RecordGameStart(BirdType birdType, LevelIdentifier levelIdentifier)
	{
		// Clear active replays
		this.activeReplays.Clear();

		// Add the replays recorded earlier for the current level.
		foreach (Replay replay in this.replays)
		{
			// Replays from this session are added without a cap, but they still count toward the
			// limit applied to highscore replays below.
			if (replay.levelIdentifier == levelIdentifier)
			{
				this.activeReplays.Add(replay);
			}
		}

		// Are we in a race?
		int maximumNumberOfReplays = (levelIdentifier.levelType == LevelType.Racing) ? ReplayManager.MaxReplaysShownOnRaceLevels : ReplayManager.MaxReplaysShown;

		// Add highscore replays up to the maximum number of replays shown.
		foreach (RecordedFlight recordedFlight in SingletonManager.ProgressManager.GetSortedHighscoresForLevel(levelIdentifier, !(levelIdentifier.levelType == LevelType.Racing)))
		{
			// A level version of 0 means unknown and accepts flights of any version. Otherwise a
			// flight recorded on another level version is skipped.
			if ((levelIdentifier.version != 0 /* unknown */) && (recordedFlight.levelVersion != levelIdentifier.version))
			{
				if (SingletonManager.debug)
				{
					Debug.Log("Skipping replay for " + recordedFlight.playerRef.name + " due to version mismatch: " + recordedFlight.levelVersion + " vs. " + levelIdentifier.version);
				}
				continue;
			}

			Replay player = new Replay(recordedFlight.replay, recordedFlight.playerRef.name);
			// The byte-array constructor leaves playerName null when the data is too short, of an
			// unsupported version or truncated. An empty name therefore marks a failed load.
			if (string.IsNullOrEmpty(player.playerName))
			{
				// Replay wasn't loaded properly, don't show it.
				if (SingletonManager.debug)
				{
					Debug.Log("Skipping replay for " + recordedFlight.playerRef.name + " due to version corrupt replay string");
				}
			}
			else
			{
				this.activeReplays.Add(player);
				if (SingletonManager.debug)
				{
					Debug.Log("Added replay for " + recordedFlight.playerRef.name);
				}

				// The limit is checked only after an add, so one highscore is always added even if
				// session replays already fill the limit. For example, 12 session replays on a
				// non-race level plus one highscore gives 13.
				if (this.activeReplays.Count >= maximumNumberOfReplays)
				{
					// Even though we have some more replays we are not showing them since we reached
					// the size limit we have set.
					if (SingletonManager.debug)
					{
						Debug.Log("Skipping other replays due to replay size limit");
					}
					break;
				}
			}
		}

		// Invalidate the active replays cache
		this.cachedActiveReplays = new Replay[0];

		// Record the bird type and level identifier, new replay recording.
		this.currentReplay = new Replay(birdType, levelIdentifier);
		// A held snapshot from the previous run must not be flushed into the new recording.
		this.lastSnapshot = null;
	}

	/// <summary>
	/// Records that a level has ended.
	/// </summary>
	public void RecordGameEnd()
	{
		// Save the replay as base 64 string
		this.SavedReplay = Convert.ToBase64String(this.currentReplay.Serialize());

		// The replay is queued before trimming, so the oldest replays are dropped first. For
		// example, MaxReplayCount 3 with 4 queued removes the first one recorded.
		this.replays.Enqueue(this.currentReplay);

		int totalReplayCount = ReplayManager.MaxReplayCount;
		while (this.replays.Count > totalReplayCount)
		{
			this.replays.Dequeue();
		}

		// From here on, RecordPosition and RecordEffectState ignore calls until the next
		// RecordGameStart.
		this.currentReplay = null;
		this.lastSnapshot = null;
	}

	/// <summary>
	/// Records the position and velocity for replays.
	/// </summary>
	/// <param name="force">Force record the position.</param>
	/// <param name="timestamp">Timestamp position.</param>
	/// <param name="position">Position of the bird.</param>
	/// <param name="velocity">Velocity of the bird.</param>
	/// <param name="orientation">Orientation of the bird.</param>
	public void RecordPosition(bool force, float timestamp, Vector2 position, Vector2 velocity, float orientation)
	{
		if (this.currentReplay == null)
		{
			// Don't spam. There's a chance that a player died on the same frame that the time ran out,
			// so it's expected that this can get called in this case.
			if (SingletonManager.debug)
			{
				Debug.LogWarning("Tried to record replay position but the current replay was null.");
			}
			return;
		}

		// set the player position on the replay shader
		Shader.SetGlobalVector("_ActivePlayerPosition", position);

		ReplaySnapshot snapshot = new ReplaySnapshot(timestamp, position, velocity, orientation);

		// The previous sample is held back in lastSnapshot. When the new sample differs sharply
		// from it, the held one is written too, so the spline gets a point just before the abrupt
		// change.
		bool immediate = SimilarImmediate(snapshot, this.lastSnapshot);
		if (!immediate && this.lastSnapshot != null)
		{
			this.currentReplay.AddSnapshot(this.lastSnapshot);
		}

		this.lastSnapshot = snapshot;

		// A sample is skipped only if it is not forced, is close to the held sample, and is still
		// within the long-term thresholds of the last written snapshot. Turning 45 degrees or
		// drifting about 17.3 units (the square root of 300) forces a write.
		if (!force && immediate && SimilarLongTerm(snapshot, this.currentReplay.LastSnapshot))
		{
			return;
		}

		this.currentReplay.AddSnapshot(snapshot);
	}

	/// <summary>
	/// Record to the replay player that an effect is started/stopped.
	/// </summary>
	/// <param name="effectType">Effect being applied to the player.</param>
	/// <param name="timestamp">Timestamp to apply effect</param>
	/// <param name="isActive">Is the effect active?</param>
	public void RecordEffectState(ReplayEffectType effectType, float timestamp, bool isActive)
	{
		if (this.currentReplay != null)
		{
			this.currentReplay.AddStateEvent(effectType, timestamp, isActive);
		}
	}

	/// <summary>
	/// Clears all the recorded replays.
	/// </summary>
	public void ClearReplays()
	{
		this.replays.Clear();
	}

	/// <summary>
	/// Determines whether two replay snapshots are recent in terms of time.
	/// </summary>
	/// <returns><c>true</c> if the snapshots are recent in time, <c>false</c> otherwise.</returns>
	/// <param name="snapshot1">Replay snapshot 1.</param>
	/// <param name="snapshot2">Replay snapshot 2.</param>
	public static bool SimilarImmediate(ReplaySnapshot snapshot1, ReplaySnapshot snapshot2)
	{
		// Positions and velocities are compared as squared distances, so 100 means under 10 units
		// and 50 means under about 7.07. A null snapshot is never similar.
		return snapshot1 != null && snapshot2 != null
			&& Vector2.SqrMagnitude(snapshot1.position - snapshot2.position) < ReplayManager.PositionThresholdImmediate
			&& Vector2.SqrMagnitude(snapshot1.velocity - snapshot2.velocity) < ReplayManager.VelocityThresholdImmediate;
	}

	/// <summary>
	/// Determines whether two replay snapshots are similar in terms of distance.
	/// </summary>
	/// <returns><c>true</c> if the snapshots are similar in distance, <c>false</c> otherwise.</returns>
	/// <param name="snapshot1">Replay snapshot 1.</param>
	/// <param name="snapshot2">Replay snapshot 2.</param>
	public static bool SimilarLongTerm(ReplaySnapshot snapshot1, ReplaySnapshot snapshot2)
	{
		// Orientation is a plain difference in degrees, so 350 against 10 counts as 340 apart.
		return snapshot1 != null && snapshot2 != null
			&& Mathf.Abs(snapshot1.orientation - snapshot2.orientation) < ReplayManager.OrientationThresholdLongTerm
			&& Vector2.SqrMagnitude(snapshot1.position - snapshot2.position) < ReplayManager.PositionThresholdLongTerm
			&& Vector2.SqrMagnitude(snapshot1.velocity - snapshot2.velocity) < ReplayManager.VelocityThresholdLongTerm;
	}

	/// <summary>
	/// A replay of a flight.
	/// </summary>
	public class Replay
	{
		/// <summary>
		/// The type of the bird used in the replay.
		/// </summary>
		public readonly BirdType birdType = BirdType.Undefined;

		/// <summary>
		/// The level identifier.
		/// </summary>
		public readonly LevelIdentifier levelIdentifier;

		/// <summary>
		/// The player name.
		/// </summary>
		public readonly string playerName;

		/// <summary>
		/// Flight positions recorded for replaying.
		/// </summary>
		private readonly List<ReplaySnapshot> snapshots = new List<ReplaySnapshot>();

		/// <summary>
		/// List of events that this replay invokes during playback.
		/// </summary>
		private readonly List<ReplayEvent> events = new List<ReplayEvent>();

		/// <summary>
		/// Set of effects that are active.
		/// </summary>
		private readonly HashSet<ReplayEffectType> activeEffects = new HashSet<ReplayEffectType>();

		/// <summary>
		/// The replay renderer.
		/// </summary>
		private IReplayRenderer renderer;

		/// <summary>
		/// The current replay snapshot enumerator.
		/// </summary>
		private IEnumerator<ReplaySnapshot> snapshotEnumerator;

		/// <summary>
		/// The previous snapshot we had from the enumerator.
		/// </summary>
		private ReplaySnapshot previousSnapshot;

		// Cubic Hermit spline parameters.
		private Vector2 a, b, c, d;

		// Interpolation values for orientation.
		private float o1, o2;

		/// <summary>
		/// The current replay event enumerator.
		/// </summary>
		private IEnumerator<ReplayEvent> eventEnumerator;

		/// <summary>
		/// The upcoming event.
		/// </summary>
		private ReplayEvent upcomingEvent;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReplayManager.Replay"/> class.
		/// </summary>
		public Replay(BirdType birdType, LevelIdentifier levelIdentifier)
		{
			this.birdType = birdType;
			this.levelIdentifier = levelIdentifier;

			// A locally recorded replay takes its name from the localized "social.you" text, and
			// that name is what makes IsValid true.
			this.playerName = Language.GetText("social.you");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ReplayManager.Replay"/> class.
		/// </summary>
		public Replay(byte[] data, string playerName)
		{
			// Any return before the end leaves playerName null, which IsValid and RecordGameStart
			// treat as a failed load.
			if (data == null || data.Length < 6)
				return;

			BinaryReader reader = new BinaryReader(new MemoryStream(data));

			try
			{
				// Read replay version number.
				short version = reader.ReadInt16();
				// Only versions 7 through 9 load. Events from version 7 are read for their size
				// but carry no effect.
				if (version > /* current */ ReplayVersion || version < /* legacy */ ReplayVersionWithLegacyEvents)
					return; // Invalid replay.

				// Detect legacy support mode
				bool skipLegacyEvents = (version == ReplayVersionWithLegacyEvents);

				// Read bird type.
				this.birdType = (BirdType)reader.ReadInt16();

				// Read level identifier.
				this.levelIdentifier = LevelManager.GetLevelIdentifier(reader.ReadString());

				// Read replay events.
				int totalEvents = reader.ReadInt16();
				// The count was written as an int16, so a negative value reads no events.
				for (int i = 0; i < totalEvents; ++i)
				{
					this.events.Add(new ReplayEvent(reader, skipLegacyEvents));
				}

				// Read replay positions.
				while (reader.BaseStream.Position < reader.BaseStream.Length)
				{
					// The snapshot count is not stored, so records are read until the stream ends.
					// A partial record at the end throws EndOfStreamException.
					this.snapshots.Add(new ReplaySnapshot(reader));
				}
			}
			catch (EndOfStreamException)
			{
				// Fields read so far stay set, but playerName stays null, so the replay is
				// rejected.
				return; // Invalid replay.
			}

			// Set player name
			this.playerName = playerName;
		}

		/// <summary>
		/// Gets the last snapshot.
		/// </summary>
		public ReplaySnapshot LastSnapshot
		{
			get
			{
				return (this.snapshots.Count > 0) ? this.snapshots[this.snapshots.Count - 1] : null;
			}
		}

		/// <summary>
		/// Determines whether this instance is valid.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return !string.IsNullOrEmpty(this.playerName);
			}
		}

		/// <summary>
		/// Extracts the bird type from a serialized Replay.
		/// </summary>
		/// <param name="data">Data.</param>
		public static BirdType ExtractBirdType(byte[] data)
		{
			// This reads the int16 written right after the version without parsing the rest. Bytes
			// 2 and 3 are little-endian as BinaryWriter writes them, for example 0x03, 0x00 gives
			// 3. Data under 4 bytes gives -1.
			return (BirdType)((data != null && data.Length >= 4) ? (short)((int)data[2] | ((int)data[3] << 8)) : -1);
		}

		/// <summary>
		/// Serializes the data needed for the replay.
		/// </summary>
		public byte[] Serialize()
		{
			// SNAPSHOTS
			// float timestamp
			// float x
			// float y
			// int16 packed [velocity.x * 256]
			// int16 packed [velocity.y * 256]
			// byte packed [255 / 360 * orientation]

			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);

			// Write replay version.
			writer.Write((short)ReplayVersion);

			// Bird type
			writer.Write((short)this.birdType);

			// Level identifier
			writer.Write(this.levelIdentifier.levelName);

			// Write events
			writer.Write((short)this.events.Count);
			// The order must match the byte-array constructor: version, bird type, level name,
			// event count, events, then snapshots up to the end of the stream. Only the level name
			// is stored; the rest of the identifier comes from LevelManager on load. The count is
			// cast to short, so more than 32767 events would not round-trip.
			foreach (ReplayEvent replayEvent in this.events)
			{
				replayEvent.WriteOut(writer);
			}

			// Write snapshots
			foreach (ReplaySnapshot snapshot in this.snapshots)
			{
				snapshot.WriteOut(writer);
			}

			return stream.ToArray();
		}

		/// <summary>
		/// Appends a replay snapshot.
		/// </summary>
		/// <param name="snapshot">Snapshot.</param>
		public void AddSnapshot(ReplaySnapshot snapshot)
		{
			this.snapshots.Add(snapshot);
		}

		/// <summary>
		/// Adds an event that the replay will dispatch during playback under given timestamp.
		/// </summary>
		/// <param name="effectType">Effect type changed.</param>
		/// <param name="timestamp">Timestamp to dispatch.</param>
		/// <param name="isActive">Is the effect turning on?</param>
		public void AddStateEvent(ReplayEffectType effectType, float timestamp, bool isActive)
		{
			// An event is recorded only on a change of state, so repeated on or off calls record
			// nothing. No effect starts active, so a first "off" is dropped.
			if (isActive == this.activeEffects.Contains(effectType))
			{
				// Replay already has the effect in this state.
				return;
			}

			this.events.Add(new ReplayEvent(timestamp, effectType, isActive));

			if (isActive)
			{
				this.activeEffects.Add(effectType);
			}
			else
			{
				this.activeEffects.Remove(effectType);
			}
		}

		/// <summary>
		/// Starts the flight replay.
		/// </summary>
		public void StartReplay(IReplayRenderer renderer)
		{
			this.renderer = renderer;

			// The spline needs two snapshots. With fewer, the replay ends at once and removes
			// itself from the active set.
			if (this.snapshots.Count < 2)
			{
				EndReplay();
				return;
			}

			// Initialize snapshot enumerator.
			this.snapshotEnumerator = this.snapshots.GetEnumerator();
			// The first snapshot becomes the start of the segment and the second its end. From
			// here on, the enumerator's Current is always the end of the segment.
			this.snapshotEnumerator.MoveNext();
			this.previousSnapshot = this.snapshotEnumerator.Current;
			if (this.snapshotEnumerator.MoveNext())
			{
				UpdateSplineParameters(this.snapshotEnumerator.Current);
			}

			// Initialize event enumerator.
			this.eventEnumerator = this.events.GetEnumerator();
			// A null upcomingEvent stops the event loop in SampleReplay.
			this.upcomingEvent = this.eventEnumerator.MoveNext() ? this.eventEnumerator.Current : null;
		}

		/// <summary>
		/// Fills and normalizes spline interpolation values based on the given target snapshot.
		/// </summary>
		/// <param name="currentSnapshot">The target snapshot.</param>
		private void UpdateSplineParameters(ReplaySnapshot currentSnapshot)
		{
			// This is the cubic Hermite form p(t) = a·t³ + b·t² + c·t + d for t in 0 to 1. The end
			// tangents are velocities times the segment duration, which makes them per unit of t.
			float duration = currentSnapshot.timestamp - this.previousSnapshot.timestamp;
			this.a = 2f * (this.previousSnapshot.position - currentSnapshot.position) + (this.previousSnapshot.velocity + currentSnapshot.velocity) * duration;
			this.b = 3f * (currentSnapshot.position - this.previousSnapshot.position) - (2f * this.previousSnapshot.velocity + currentSnapshot.velocity) * duration;
			this.c = this.previousSnapshot.velocity * duration;
			this.d = this.previousSnapshot.position;

			// orientation
			this.o1 = this.previousSnapshot.orientation;
			this.o2 = currentSnapshot.orientation;
			// Interpolation takes the short way round. For example, 350 to 10 becomes 350 to 370,
			// a 20 degree turn instead of 340.
			if (Mathf.Abs(this.o1 - this.o2) > 180f)
			{
				this.o2 += this.o1 < this.o2 ? -360 : 360;
			}
		}

		/// <summary>
		/// Samples a position from the replay at a given time.
		/// </summary>
		/// <param name="timestamp">Timestamp.</param>
		public void SampleReplay(float timestamp)
		{
			// Avoid single memory allocation here!

			// Fire off any upcoming events.
			while (this.upcomingEvent != null && this.upcomingEvent.timestamp < timestamp)
			{
				// Each event fires once, in stored order, when its time is strictly before the
				// sample time.
				var effect = this.upcomingEvent.EffectChange;
				if (effect.HasValue)
				{
					switch (effect.Value.Key /* effect type */)
					{
						case ReplayEffectType.Boost: this.renderer.SetBoostActive(effect.Value.Value /* is active */); break;
						case ReplayEffectType.EnergyWarning: this.renderer.SetEnergyWarningActive(effect.Value.Value /* is active */); break;
						case ReplayEffectType.Teleport:
							// Find the end of the teleport
							if (effect.Value.Value)
							{
								// A teleport start looks ahead for the next Teleport event and
								// passes both times to the renderer. A start with no match sends
								// nothing, and the end event does nothing on its own.
								bool found = false;
								foreach (ReplayEvent otherEvent in this.events)
								{
									if (otherEvent == this.upcomingEvent)
									{
										found = true;
										continue;
									}

									// Events up to the current one are skipped. AddStateEvent
									// records only alternating states, so the next Teleport event
									// in a recorded replay is the off event.
									if (!found || !otherEvent.EffectChange.HasValue)
									{
										continue;
									}

									if (otherEvent.EffectChange.Value.Key == ReplayEffectType.Teleport)
									{
										// Send enter and exit teleport events.
										this.renderer.SetTeleportActive(this.upcomingEvent.timestamp, otherEvent.timestamp);
										break;
									}
								}
							}
							break;
					}
				}

				this.upcomingEvent = this.eventEnumerator.MoveNext() ? this.eventEnumerator.Current : null;
			}

			ReplaySnapshot currentSnapshot = this.snapshotEnumerator.Current;
			bool recalculateSpline = false;
			// This advances past every snapshot at or before the sample time, so one long frame
			// can skip several segments. Running out of snapshots ends the replay.
			while (currentSnapshot.timestamp <= timestamp)
			{
				this.previousSnapshot = currentSnapshot;
				if (!this.snapshotEnumerator.MoveNext())
				{
					EndReplay();
					return;
				}

				recalculateSpline = true;
				currentSnapshot = this.snapshotEnumerator.Current;
			}

			if (recalculateSpline)
			{
				UpdateSplineParameters(currentSnapshot);
			}

			// Interpolate snapshot position and velocity at given time.
			float t = MathUtils.MapClampedTo01(timestamp, this.previousSnapshot.timestamp, currentSnapshot.timestamp);
			// Spline derivatives are per unit of t, and dividing by the duration converts them to
			// per second. For example, a 0.5 s segment doubles them.
			float durationDivisor = 1f / (currentSnapshot.timestamp - this.previousSnapshot.timestamp);

			Vector2 position = this.d + (this.c + (this.b + this.a * t) * t) * t;
			Vector2 velocity = (this.c + (2f * this.b + 3f * this.a * t) * t) * durationDivisor;
			Vector2 acceleration = (2f * this.b + 6f * this.a * t) * durationDivisor * durationDivisor;

			Vector2 forward = velocity.normalized;
			// The length is at least 1, so a near-zero speed does not blow up the turn term.
			float length = Mathf.Max(1, velocity.magnitude);

			this.renderer.SetTime(timestamp);
			this.renderer.SetPosition(position, Mathf.Lerp(this.o1, this.o2, t));
			// forward.y from -1 to 1 maps to a flap factor from 0 to 1; level flight gives 0.5.
			this.renderer.SetWingFlapFactor(MathUtils.MapClampedTo01(forward.y, -1f, 1f));
			this.renderer.SetHeadTurnFactor(Mathf.Clamp(Vector3.Cross(forward, acceleration).z / length, -1f, 1f));
		}

		/// <summary>
		/// Ends the flight replay.
		/// </summary>
		public void EndReplay()
		{
			this.previousSnapshot = null;
			// Removal changes the set's count, so the next ActiveReplays read rebuilds the array.
			// An array already handed out is not modified.
			SingletonManager.ReplayManager.activeReplays.Remove(this);
			this.renderer.Kill();
		}
	}

	/// <summary>
	/// Recorded replay snapshot position.
	/// </summary>
	public class ReplaySnapshot
	{
		/// <summary>
		/// Velocity resolution.
		/// </summary>
		private const float VelocityResolution = 256f;

		/// <summary>
		/// Timestamp of replay snapshot.
		/// </summary>
		public readonly float timestamp;

		/// <summary>
		/// Position of the replayed flight.
		/// </summary>
		public readonly Vector2 position;

		/// <summary>
		/// Velocity of the replayed flight.
		/// </summary>
		public readonly Vector2 velocity;

		/// <summary>
		/// Orientation of the replayed flight.
		/// </summary>
		public readonly float orientation;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReplayManager.ReplaySnapshot"/> class.
		/// </summary>
		public ReplaySnapshot(float timestamp, Vector2 position, Vector2 velocity, float orientation)
		{
			this.timestamp = timestamp;
			this.position = position;
			this.velocity = velocity;
			this.orientation = orientation;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ReplayManager.ReplaySnapshot"/> class.
		/// </summary>
		public ReplaySnapshot(BinaryReader reader)
		{
			// timestamp | (pos.x, pos.y) | (vel.x, vel.y) | orientation
			this.timestamp = reader.ReadSingle();

			float x = reader.ReadSingle();
			float y = reader.ReadSingle();
			// Velocity is signed 16-bit fixed point with a resolution of 1/256, covering about
			// -128 to 128. For example, 3.5 is stored as 896.
			float vx = reader.ReadInt16() / VelocityResolution;
			float vy = reader.ReadInt16() / VelocityResolution;

			this.position = new Vector2(x, y);
			this.velocity = new Vector2(vx, vy);
			// The byte spans 0 to 360 degrees in steps of about 1.41 degrees; 255 reads as 360.
			this.orientation = reader.ReadByte() * 360f / 255f;
		}

		/// <summary>
		/// Writes this object into a binary stream.
		/// </summary>
		/// <param name="writer">Stream to write into.</param>
		public void WriteOut(BinaryWriter writer)
		{
			writer.Write((float)this.timestamp);

			writer.Write((float)this.position.x);
			writer.Write((float)this.position.y);

			// The value is clamped before the cast, so higher speeds saturate at about ±128
			// instead of wrapping.
			writer.Write((short)Mathf.RoundToInt(Mathf.Clamp(this.velocity.x * VelocityResolution, short.MinValue, short.MaxValue)));
			writer.Write((short)Mathf.RoundToInt(Mathf.Clamp(this.velocity.y * VelocityResolution, short.MinValue, short.MaxValue)));

			// This expects 0 to 360 degrees so the result fits a byte. For example, 90 writes 64
			// (63.75 rounded) and reads back as about 90.35.
			writer.Write((byte)Mathf.RoundToInt(this.orientation * 255f / 360f));
		}
	}

	/// <summary>
	/// Values are stored in event codes shifted left by one, so the existing numbers must not
	/// change.
	/// </summary>
	public enum ReplayEffectType : byte
	{
		EnergyWarning = 0,
		Boost = 1,
		Shield = 2,
		SuperMagnet = 3,
		SlowMotion = 4,
		Teleport = 5,
		Revival = 6
	}

	/// <summary>
	/// Recorded replay events that are dispatched during playback.
	/// </summary>
	public class ReplayEvent
	{
		/// <summary>
		/// The maximum valid behaviour code.
		/// </summary>
		private const byte MaximumValidCode = 13;

		/// <summary>
		/// Occurance of the event.
		/// </summary>
		public readonly float timestamp;

		/// <summary>
		/// The type of effect this replay event applies.
		/// </summary>
		private readonly ReplayEffectType? effectType;

		/// <summary>
		/// Is the effect active or not?
		/// </summary>
		private readonly bool isActive;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReplayManager.ReplayEvent"/> class.
		/// </summary>
		public ReplayEvent(float timestamp, ReplayEffectType effectType, bool isActive)
		{
			this.timestamp = timestamp;
			this.effectType = effectType;
			this.isActive = isActive;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ReplayManager.ReplayEvent"/> class.
		/// </summary>
		public ReplayEvent(BinaryReader reader, bool skipLegacyEvents)
		{
			// timestamp | type
			this.timestamp = reader.ReadSingle();

			byte type = reader.ReadByte();
			// A code is the type shifted left by one plus an active bit, for example Boost on is
			// 3. 13 is Revival on, the highest code. Version 7 events and higher codes load with
			// no effect and are skipped during playback.
			if (type <= MaximumValidCode && !skipLegacyEvents)
			{
				this.effectType = (ReplayEffectType)(type >> 1);
				this.isActive = ((type & (byte)1) != 0);
			}
			else
			{
				// Legacy or unknown event.
				this.effectType = null;
			}
		}

		/// <summary>
		/// Gets the changed state configuration.
		/// </summary>
		public KeyValuePair<ReplayEffectType, bool>? EffectChange
		{
			get
			{
				return this.effectType.HasValue ? new KeyValuePair<ReplayEffectType, bool>(this.effectType.Value, this.isActive) : (KeyValuePair<ReplayEffectType, bool>?)null;
			}
		}

		/// <summary>
		/// Writes this object into a binary stream.
		/// </summary>
		/// <param name="writer">Stream to write into.</param>
		public void WriteOut(BinaryWriter writer)
		{
			writer.Write((float)this.timestamp);
			if (this.effectType.HasValue)
			{
				// Teleport off writes 10. An event without an effect writes 255, which reads back
				// as no effect.
				writer.Write((byte)(((byte)this.effectType.Value << 1) + (this.isActive ? 1 : 0)));
			}
			else
			{
				writer.Write(byte.MaxValue);
			}
		}
	}

	/// <summary>
	/// Interface for a component that can render a replay.
	/// </summary>
	public interface IReplayRenderer
	{
		/// <summary>
		/// Sets the time in the material.
		/// </summary>
		/// <param name="time">Replay time.</param>
		void SetTime(float time);

		/// <summary>
		/// Sets the position and rotation of the bird.
		/// </summary>
		/// <param name="position">Position.</param>
		/// <param name="rotation">Rotation.</param>
		void SetPosition(Vector2 position, float rotation);

		/// <summary>
		/// Sets the flap wing animation factor.
		/// </summary>
		/// <param name="blendFactor">Blend factor.</param>
		void SetWingFlapFactor(float blendFactor);

		/// <summary>
		/// Sets the head turn animation factor.
		/// </summary>
		/// <param name="turnFactor">Turn factor.</param>
		void SetHeadTurnFactor(float turnFactor);

		/// <summary>
		/// Sets this object enabled.
		/// </summary>
		/// <param name="isActive">Is the effect active?</param>
		void SetBoostActive(bool isActive);

		/// <summary>
		/// Spawns the warning effect.
		/// </summary>
		/// <param name="isActive">Is the effect active?</param>
		void SetEnergyWarningActive(bool isActive);

		/// <summary>
		/// Spawns the teleport effect which lasts between given timestamps.
		/// </summary>
		/// <param name="startTime">Start time.</param>
		/// <param name="endTime">End time.</param>
		void SetTeleportActive(float startTime, float endTime);

		/// <summary>
		/// Kills this replay.
		/// </summary>
		void Kill();
	}
}
