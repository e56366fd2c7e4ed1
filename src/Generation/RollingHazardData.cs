/*
 * Collects a segment's rolling hazard placements. Each hazard stores its own point and scale, but
 * overtake, speed and direction are single fields overwritten on every add, so the last call's
 * values apply to all hazards. Points builds a fresh list of positions each time it is read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public  class RollingHazardData : IProviderData, IPointData
    {

        public bool overtakeEnabled;
        public float overtakeOffset;
        public float absoluteOvertakeMeters;
        public float speed;
        public bool reverse;
        public static Color color = new Color(1, 1, 0.5f);
        public IList<RollingHazardItem> rollingHazards = new List<RollingHazardItem>();

        /// <summary>
        /// Appends the hazard, then overwrites the shared settings with this call's values.
        /// </summary>
        public void AddRollingHazard(ProviderPoint position, bool overtakeEnabled, float overtakeOffset, float absoluteOvertakeMeters, float speed, bool reverse, float scaleModifier)
        {
            rollingHazards.Add(new RollingHazardItem(position, scaleModifier));
            this.overtakeEnabled = overtakeEnabled;
            this.overtakeOffset = overtakeOffset;
            this.absoluteOvertakeMeters = absoluteOvertakeMeters;
            this.speed = speed;
            this.reverse = reverse;
        }

        public void DebugDraw()
        {
            for (int i = 0; i < rollingHazards.Count; i++)
            {
                ProviderPoint pos = rollingHazards[i].point;
                // Box size is 4 times the hazard's scale modifier, and the direction stick is 2
                // times it, pointing up or, when reverse is set, down.
                DebugUtils.Box(pos.position, color, 4 * rollingHazards[i].scaleModifier);
                int direction = reverse ? -1 : 1;
                Debug.DrawLine(pos.position, pos.position + Vector2.up * direction * (2 * rollingHazards[i].scaleModifier), color);
            }
        }

        public IEnumerable<ProviderPoint> Points
        {
            get
            {
                IList<ProviderPoint> points = new List<ProviderPoint>();
                foreach (RollingHazardItem item in rollingHazards)
                {
                    points.Add(item.point);
                }
                return points;
            }
        }
    }

    public struct RollingHazardItem
    {
        public ProviderPoint point;
        public float scaleModifier;
        public RollingHazardItem(ProviderPoint point, float scaleModifier)
        {
            this.point = point;
            this.scaleModifier = scaleModifier;
        }
    }
}
