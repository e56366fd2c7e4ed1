/*
 * Holds a segment's wind zones, each a strip from position to endPosition with a width, force and
 * direction flag. DebugDraw draws the two long edges of each strip.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class WindData
    {
        public class WindInfo
        {
            public Vector2 position;
            public Vector2 endPosition;
            public float width;
            public float force;
            public bool backwards;
        }

        public static Color color = new Color(1, 0.5568628f, 0.6745098039215686274509803921569f);

        public List<WindInfo> windInfos;
        public WindData(List<WindInfo> windInfos)
        {
            this.windInfos = windInfos;
        }

        public void DebugDraw()
        {
            for (int i = 0; i < windInfos.Count; i++)
            {
                Vector2 windPos = windInfos[i].position;
                Vector2 endWind = windInfos[i].endPosition;

                Vector2 tangent = endWind - windPos;
                // The perpendicular to the strip, normalized so that offsetting by half the width
                // puts each drawn line on one edge.
                Vector2 dir = new Vector2(-tangent.y, tangent.x);
                dir.Normalize();

                float w = windInfos[i].width / 2f;

                Debug.DrawLine(windPos - dir * w, endWind - dir * w, color);
                Debug.DrawLine(windPos + dir * w, endWind + dir * w, color);
            }
        }
    }
}
