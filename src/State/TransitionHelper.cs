using UnityEngine;
using State;

namespace State {
	/// <summary>
	/// Manages <see cref="Transition"/>s and the logic associated with it.
	/// </summary>
	/// <remarks>This is split off of <see cref="StateManager"/> due to how <see cref="StateManager"/> is constructed to be a singleton.</remarks>
	class TransitionHelper {
        /// <summary>
        /// Raised when the actual state change happens during a transition.
        /// </summary>
		internal event System.Action actualStateChange;

        /// <summary>
        /// Plane to fade out to (and out of).
        /// </summary>
        private GameObject fadePlane;
		/// <summary>
		/// The active Transition. Only populated during a transition.
		/// </summary>
		private Transition transition;
		/// <summary>
		/// Stores how long the transition has been going on for in seconds.
		/// </summary>
		private float transitionTime;
		/// <summary>
		/// Stores which state is transitioned from.
		/// </summary>
		private IState fromState;
		/// <summary>
		/// Stores which state is transitioned to.
		/// </summary>
		private IState toState;
		/// <summary>
		/// Caches the fade plane colour and alpha values.
		/// </summary>
		private Color fadeColor;

        /// <summary>
        /// Helps handle race condition when adding to <see cref="transitionTime"/> to assure two updates are called before checking state change
        /// </summary>
        private bool updatedAlready;
        /// <summary>
        /// Prevents the most recent transition from updating. Used when trying to show a screen during a transition.
        /// </summary>
		private int skipFrameCount;
        /// <summary>
        /// Start doing the actual state change now
        /// </summary>
        private bool performStateChange;

        /// <summary>
        /// Number of frames skipped after the actual state change.
        /// </summary>
        private int FramesSkippedDuringTransition;

		/// <summary>
		/// Creates a StateTransitionHelper with a given fade plane.
		/// </summary>
		/// <param name="fadePlane">The fade plane.</param>
		public TransitionHelper(GameObject fadePlane) {
			this.fadePlane = fadePlane;
			// The plane starts hidden. FadeOut turns it on when it is needed.
			fadePlane.SetActive(false);
        }

		/// <summary>
		/// Returns whether a transition is currently in progress.
		/// </summary>
		/// <returns>Whether a transition is currently in progress.</returns>
		public bool TransitionInProgress {
			get { return transition != null; }
		}

		/// <summary>
		/// Returns whether the current state has changed recently.
		/// </summary>
		/// <returns>Whether state has changed recently.</returns>
		public bool onNewState { get; private set; }

		/// <summary>
		/// Called when a new transition is to be started.
		/// </summary>
		/// <param name="newTransition">New transition.</param>
		/// <param name="currentState">Current state.</param>
		/// <param name="nextState">Next state/</param>
		public void Start(Transition newTransition, IState currentState, IState nextState) {
			// get transition progress
			if (TransitionInProgress) {
				// A transition that is still running is driven to progress 1 before the new one
				// replaces it.
				float alpha = transition.CalculateProgress(transitionTime);
				Progress(alpha, 1f);
			}

			onNewState = false;
			transition = newTransition;
			transitionTime = 0f;
			fromState = currentState;
			toState = nextState;
			// Color is a struct, so changing the alpha later does not alter the transition's own
			// colour.
			fadeColor = transition.fadeColor;
            updatedAlready = false;
			performStateChange = false;
			if (SingletonManager.debug) {
				Debug.Log("StateManager: Starting transition to " + transition.stateId);
			}

			if (fromState != null) {
				fromState.PrepareToExit();
			}

			toState.PrepareToEnter();
			// FadeIn and None switch state straight away. FadeOut switches at the end, and
			// FadeOutAndIn switches at the midpoint.
			if (transition.type == Transition.Type.FadeIn || transition.type == Transition.Type.None) {
				StateChange();
			}
		}

		/// <summary>
		/// Called each frame by StateManager during a transition, to update the transition.
		/// </summary>
		/// <param name="deltaTime">Time delta since the last frame.</param>
		public void Update(float deltaTime) {
			// Skip if not time for update
			if (skipFrameCount > 0) {
				skipFrameCount--;
				return;
			}

			// actual state change
			if (performStateChange) {
				// After the switch, the next two Updates return early. transitionTime does not
				// advance during them, so the fade-in resumes from the midpoint.
				StateChange();
				FramesSkippedDuringTransition = 2;
				skipFrameCount = FramesSkippedDuringTransition;
				performStateChange = false;
				return;
			}

			// get transition progress
			float alpha = transition.CalculateProgress(transitionTime);
			// The first Update leaves time at 0, so the first frame is drawn at progress 0.
			if (updatedAlready) {
				transitionTime += deltaTime;
            } else {
                updatedAlready = true;
            }
			float newAlpha = transition.CalculateProgress(transitionTime);
			
			Progress(alpha, newAlpha);
		}

		/// <summary>
		/// Progesses the transition to a certain normalised time (0-1).
		/// </summary>
		/// <param name="previousProgress">The previous normalised transition time (0-1).</param>
		/// <param name="newProgress">The new normalised transition time (0-1).</param>
		private void Progress(float previousProgress, float newProgress) {
			switch (transition.type) {
				case Transition.Type.FadeOut:
					FadeOut(newProgress);
					break;
				case Transition.Type.FadeIn:
					FadeIn(newProgress);
					break;
				case Transition.Type.FadeOutAndIn:
					// fade out is 0 - 0.5 and fade in is 0.5 - 1
					if (newProgress <= 0.5f) {
						// For example, progress 0.25 gives FadeOut(0.5), and progress 0.75 gives
						// FadeIn(0.5).
						FadeOut(newProgress * 2);
					} else {
						// On the first frame past the midpoint the screen is forced fully opaque
						// and the switch is deferred to the next Update. Returning here also skips
						// the completion check for this frame.
						if (previousProgress <= 0.5f) {
							FadeOut(1);
							performStateChange = true;
							return;
						} else {
							FadeIn((newProgress - 0.5f) * 2);
						}
					}
					break;
			}

			// has transition finished?
			if (newProgress >= 1f) {
				// set final state
				if (transition.type == Transition.Type.FadeOut) {
					// A plain FadeOut switches state only once it is fully opaque.
					StateChange();
				}
				
				// callback
				toState.FadeInCompleted();

				// finish
				if (SingletonManager.debug) {
					Debug.Log("StateManager: Completed transition to " + transition.stateId);
				}
				// Clearing this ends TransitionInProgress. Update reads transition without a null
				// check, so it may only run while one is in progress.
				transition = null;
			}
		}

		/// <summary>
		/// Fades in over the whole screen.
		/// </summary>
		/// <param name="newProgress">A value from 0 to 1 to determine how much to fade in.</param>
		private void FadeIn(float newProgress) {
			// reduce fade plane opacity
			this.fadeColor.a = Mathf.Clamp01(1f - newProgress);
			fadePlane.GetComponent<UISprite>().color = fadeColor;

			UpdateFadePlaneVisibility(newProgress);
		}

		/// <summary>
		/// Fades out over the whole screen.
		/// </summary>
		/// <param name="newProgress">A value from 0 to 1 to determine how much to fade out.</param>
		private void FadeOut(float newProgress) {
			if (!fadePlane.activeSelf) {
				fadePlane.SetActive(true);
			}
			this.fadeColor.a = Mathf.Clamp01(newProgress);
			fadePlane.GetComponent<UISprite>().color = fadeColor;
		}

		/// <summary>
		/// Updates visibility of fade plane in the last few percent of transition as it doesn't change anything by then, but still uses CPU.
		/// </summary>
		/// <param name="newProgress">A value from 0 to 1.</param>
		private void UpdateFadePlaneVisibility(float newProgress) {
			// At progress 0.99 the alpha is 0.01, and the plane is switched off instead of being
			// drawn.
			bool visible = newProgress < 0.99f;
			if (fadePlane.activeSelf != visible) {
				fadePlane.SetActive(visible);
			}
		}

		/// <summary>
		/// Changes the game's state.
		/// </summary>
		private void StateChange() {
			// This throws if nothing is subscribed.
			actualStateChange();

			// This stays true until the next Start resets it.
			onNewState = true;
		}
	}
}
