/*
 * Holds the friend-distance milestones shown on one segment's ground, as a list the caller
 * supplies.
 */
using System.Collections.Generic;

namespace Generation
{
    public class PlayerMilestoneData
    {
        public readonly List<PlayerMilestoneInfo> milestones;

        public PlayerMilestoneData(List<PlayerMilestoneInfo> milestones)
        {
            this.milestones = milestones;
        }
    }
}
