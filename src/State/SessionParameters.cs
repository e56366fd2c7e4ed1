/*
 * Holds plain session settings and counters; only the stunt restart count carries logic.
 */
using System;
using Object = UnityEngine.Object;

namespace State
{
    public class SessionParameters
    {
        public BirdType birdType;
        public LevelIdentifier levelIdentifier;

        public bool pendingLevelToRevealUpdated;
        public int levelUpCount;

        public bool StuntRestartsAvailable { get { return stuntRestartsRemainingCount > 0; } }

        public int stuntRestartsRemainingCount;

        public int swipeWarningsCount;

        public int swipeDetectionsUntilWarning = 1;

        public bool joystickTutorialActive = false;

        public void ResetStuntRestartsCount()
        {
            // The count starts one above the retry maximum: with a maximum of 2 it starts at 3,
            // and restarts stay available while it is above 0.
            stuntRestartsRemainingCount = LifeManager.MaximumStuntRetries + 1;
        }
    }
}
