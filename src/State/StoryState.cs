/*
 * On entering the story state, plays the intro video full screen. At the end of the frame it marks
 * the story tutorial complete, starts the tutorial level and restarts authentication.
 */
using System.Collections;
using UnityEngine;

namespace State {
	class StoryState : AbstractState {
		private const string IntroVideoName = "Story.mp4";

		public StoryState(ReferenceHelper referenceHelper)
			: base(StateId.Story, referenceHelper) {
		}

		public override void Enter() {
			SingletonManager.StateManager.StartCoroutine(PlayVideo());
		}

		public IEnumerator PlayVideo() {
			Handheld.PlayFullScreenMovie(IntroVideoName, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);
			yield return new WaitForEndOfFrame();
			SingletonManager.TutorialManager.CompleteTutorial(TutorialType.Story);
			SingletonManager.StateManager.StartTutorialLevel();
			SingletonManager.AccountManager.RestartAuthentication(false);
		}
	}
}
