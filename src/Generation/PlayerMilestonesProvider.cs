/*
 * Turns the level's sorted highscores into milestone markers placed on the ground. During play the
 * constructor groups scores into 1000-unit bands, gives each band's entries an equal coin share
 * and queues them all by ascending distance. Each Generate call then takes every queued milestone
 * whose world x falls before the segment's last x, spaces it at least 8 units from the previous
 * marker and snaps it to the ground. The queue and last marker position persist between calls, so
 * each milestone is emitted once.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Generation
{
    public class PlayerMilestonesProvider : AbstractProvider<PlayerMilestoneData>
    {
        const float MinDistanceBetweenMilestones = 8.0f;
        const int MaxCoinsRewardPerKm = 200;
        const int MaxCoinsRewardPerMilestone = 20;
        const int MinCoinsRewardPerMilestone = 1;

        readonly GroundProvider groundProvider;

        private readonly LinkedList<MilestoneInfo> sortedMilestones;
        /// <summary>
        /// World x of the last placed marker, starting at 0; spacing offsets are measured from it.
        /// </summary>
        private float lastMilestoneXPosition;

        public PlayerMilestonesProvider(CommonParameters commonParameters, GroundProvider groundProvider) :
            base(commonParameters)
        {
            this.groundProvider = groundProvider;

            if (Application.isPlaying)
            {
                sortedMilestones = GetMilestonesInfo(SingletonManager.ProgressManager.GetSortedHighscoresForLevel(levelParameters.Identifier));
            }
        }

        private LinkedList<MilestoneInfo> GetMilestonesInfo(IList<RecordedFlight> friendScores)
        {
            var milestoneInfos = new LinkedList<MilestoneInfo>();
            int friendsCount = friendScores.Count;

            if (friendsCount <= 0)
            {
                return milestoneInfos;
            }

            // Index 0 is taken as the farthest, so the list must be sorted by descending distance.
            float farthestDistance = friendScores[0].distance;
            // Example: 2500 gives 3 bands, covering 0 up to 3000.
            int sections = Mathf.FloorToInt(farthestDistance / 1000.0f) + 1; // Round up the result.

            // ReSharper disable once ForCanBeConvertedToForeach
            for (int i = 0; i < sections; i++)
            {
                var milestonesInfo = MilestonesInfoForFriendsBetweenDistance(friendScores, i * 1000.0f, (i + 1)*1000.0f);
                foreach (var milestoneInfo in milestonesInfo)
                {
                    milestoneInfos.AddLast(milestoneInfo);
                }
            }

            return milestoneInfos;
        }

        private LinkedList<MilestoneInfo> MilestonesInfoForFriendsBetweenDistance(IList<RecordedFlight> friends, float minDistance, float maxDistance)
        {
            var infos = new LinkedList<MilestoneInfo>();

            int friendsAddedCount = 0;
            foreach (RecordedFlight friendScore in friends)
            {
                // Assuming descending input, higher scores are skipped and the first one below the
                // band ends the scan.
                if (friendScore.distance >= maxDistance)
                {
                    continue;
                }

                if (friendScore.distance < minDistance)
                {
                    break;
                }
                // AddFirst reverses the descending input, so each band comes out ascending and
                // appending bands keeps the whole queue ascending.
                infos.AddFirst(new MilestoneInfo(friendScore.playerRef, friendScore.distance));
                friendsAddedCount++;
            }

            // Integer share of 200 coins per km, clamped to 1..20: 5 friends give 40, clamped to
            // 20; 50 give 4; 300 give 0, raised to 1.
            int coinsReward = friendsAddedCount > 0 ? Mathf.Clamp((MaxCoinsRewardPerKm / friendsAddedCount), MinCoinsRewardPerMilestone, MaxCoinsRewardPerMilestone) : 0;

            foreach (MilestoneInfo milestoneInfo in infos)
            {
                milestoneInfo.coinReward = coinsReward;
            }

            return infos;
        }

        protected override PlayerMilestoneData Generate(int segmentIndex)
        {
            var milestones = new List<PlayerMilestoneInfo>();
            if (!LevelManager.IsPlaying || sortedMilestones.Count <= 0)
            {
                return new PlayerMilestoneData(milestones);
            }

            // Milestones whose world x (distance plus the player's start x plus a spacing offset
            // recomputed for each new head) reaches this segment's last x stay queued for a later
            // segment.
            float minX = LevelParameters.LastXAtSegment(segmentIndex);
            MilestoneInfo milestoneInfo = sortedMilestones.First.Value;

            // Check for overlapping and force offset
            for (float offset = GetOffsetToAvoidOverlapping(milestoneInfo.distance + SingletonManager.LevelManager.currentLevel.levelParameters.playerPosition.x);
                     milestoneInfo.distance + SingletonManager.LevelManager.currentLevel.levelParameters.playerPosition.x + offset < minX;
                     offset = GetOffsetToAvoidOverlapping(milestoneInfo.distance + SingletonManager.LevelManager.currentLevel.levelParameters.playerPosition.x))
            {
                if (milestoneInfo.distance > 0
                    // FYI, doing this check because the runner reports a 0 friend flight.
                    // This causes visual bugs for 0. 
                    // Anyhow we want to avoid displaying a 0 milestone.
                   )
                {
                    // Markers snap to the ground vertex at the adjusted x, and that vertex's own x
                    // becomes the spacing reference for the next one.
                    SurfaceVertex groundSurfaceVertex = groundProvider.GroundVertexAtX(milestoneInfo.distance + offset + SingletonManager.LevelManager.currentLevel.levelParameters.playerPosition.x);
                    var milestoneData = new PlayerMilestoneInfo(
                        groundSurfaceVertex,
                        milestoneInfo.playerRef.ids,
                        milestoneInfo.distance,
                        milestoneInfo.playerRef.name,
                        milestoneInfo.coinReward);
                    milestones.Add(milestoneData);
                    lastMilestoneXPosition = groundSurfaceVertex.point.x;
                }
                
                // Zero-distance entries are removed without a marker, so they never block the
                // queue.
                sortedMilestones.RemoveFirst();
                
                if (sortedMilestones.Count <= 0)
                {
                    break;
                }

                milestoneInfo = sortedMilestones.First.Value;
            }

            return new PlayerMilestoneData(milestones);
        }

        /// <summary>
        /// If x is closer than 8 units past the last marker, it is pushed to exactly 8 past it:
        /// last at 100, x at 103 gives offset 5 and lands at 108.
        /// </summary>
        private float GetOffsetToAvoidOverlapping(float x)
        {
            if ((x - lastMilestoneXPosition) < MinDistanceBetweenMilestones)
            {
                return MinDistanceBetweenMilestones - x + lastMilestoneXPosition;
            }
            return 0.0f;
        }

        public override void DebugDraw(int index)
        {

        }

        class MilestoneInfo
        {
            public readonly float distance;
            public readonly PlayerRef playerRef;
            public int coinReward;

            public MilestoneInfo(PlayerRef playerRef, float distance)
            {
                this.playerRef = playerRef;
                this.distance = distance;
            }
        }
    }
}
