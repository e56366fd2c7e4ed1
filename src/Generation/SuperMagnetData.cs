/*
 * Point data for super-magnet collectibles, drawn as crosses of size 1 in the shared static orange
 * color.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class SuperMagnetData : PointData
    {
        public SuperMagnetData(List<ProviderPoint> points) :
            base(points, color, 1)
        { }

        public static Color color = new Color(1f, 0.5f, 0);
    }
}
