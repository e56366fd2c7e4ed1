/*
 * Owns the trackers for the level's active mission, one per goal and in the same order as the
 * mission's goal list. InitializeTrackers must run first. Gameplay events are then passed to the
 * trackers whose tracked type matches, and RecordAchievedGoals reads the result by index.
 */
using System.Collections.Generic;
using Generation;
using UnityEngine;

namespace State
{
    internal class GoalManager
    {
        public int NumberOfGoals { get; private set; }
        public List<GoalDefinition> AchievedGoals { get; private set; }

        private LevelMissionDefinition mission;
        private readonly List<GoalTracker> trackers = new List<GoalTracker>();

        public IEnumerable<GoalTracker> Trackers { get { return trackers; } }

        public bool AreCoinsTracked { get; private set; }

        /// <summary>
        /// Relies on trackers[i] belonging to mission.goals[i]; it uses fulfillment rather than
        /// status, so finish-line goals always count.
        /// </summary>
        public void RecordAchievedGoals()
        {
            NumberOfGoals = trackers.Count;
            AchievedGoals = new List<GoalDefinition>();
            for (int i = 0; i < trackers.Count; i++)
            {
                if (trackers[i].IsGoalFulfilled())
                {
                    AchievedGoals.Add(mission.goals[i]);
                }
            }
        }

        public void InitializeTrackers(LevelInstance levelInstance)
        {
            trackers.Clear();

            // read settings and define trackers
            mission = levelInstance.GetActiveMission();
            NumberOfGoals = mission.goals.Length;
            AchievedGoals = new List<GoalDefinition>();
            foreach (var goalDefinition in mission.goals)
            {
                trackers.Add(GoalTracker.Create(goalDefinition));
            }

            // figure out if need to track collecting coins (for dashboard statistics)
            AreCoinsTracked = false;
            foreach (var tracker in trackers)
            {
                // Coins count as tracked when any tracker maps its item to the Coin collectible.
                AreCoinsTracked |= (tracker.CollectibleTracked == AbstractCollectible.Type.Coin);
            }
        }

        public void TrackCollection(AbstractCollectible.Type collectibleType)
        {
            foreach (var tracker in trackers)
            {
                // Trackers with no collectible type never match.
                if (tracker.CollectibleTracked == collectibleType)
                {
                    tracker.ItemCollected();
                }
            }
        }

        public void TrackHazard(Hazard.Type hazardType, bool collisionWithPlayer)
        {
            foreach (var tracker in trackers)
            {
                // The all-hazards tracker accepts every type, so it sees every hazard event; the
                // flag says whether the player caused the destruction.
                if (tracker.IsHazardTracked(hazardType))
                {
                    tracker.ItemDestroyed(collisionWithPlayer);
                }
            }
        }

        public void TrackGroundCollision()
        {
            foreach (var tracker in trackers)
            {
                // Every tracker is told, and only those that override GroundCollision react.
                tracker.GroundCollision();
            }
        }
    }
}
