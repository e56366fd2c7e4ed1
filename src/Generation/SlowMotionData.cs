/*
 * Point data for slow-motion collectibles, drawn as crosses of size 1 in the shared static
 * light-blue color.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation {
    public class SlowMotionData : PointData {
        public SlowMotionData(List<ProviderPoint> points) : base(points, color, 1) { }
        public static Color color = new Color(0.4f, 0.4f, 1f);
    }
}
