using System.Collections.Generic;

namespace Generation
{
    // A friend's best distance shown on the ground of an Endless level, with the coins it rewards.
    public class PlayerMilestoneInfo
    {
        public readonly SurfaceVertex vertex;
        public readonly IList<PlatformId> playerId;
        public readonly float distance;
        public readonly string name;
        public readonly int rewardCoins;

        public PlayerMilestoneInfo(SurfaceVertex vertex, IList<PlatformId> playerId, float distance, string name, int rewardCoins)
        {
            this.vertex = vertex;
            this.playerId = playerId;
            this.distance = distance;
            this.name = name;
            this.rewardCoins = rewardCoins;
        }
    }
}
