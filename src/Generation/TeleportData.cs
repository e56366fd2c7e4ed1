/*
 * Point data for teleport collectibles, drawn as crosses of size 1 in the shared static pale-blue
 * color.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class TeleportData : PointData
    {
        public TeleportData(List<ProviderPoint> points) :
            base(points, color, 1.0f) { }

        public static Color color = new Color(0.5f, 0.5f, 1);
    }
}
