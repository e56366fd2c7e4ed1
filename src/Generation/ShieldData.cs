/*
 * Point data for shield collectibles, drawn as crosses of size 1 in the shared static color, white
 * by default.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class ShieldData : PointData
    {
        public ShieldData(List<ProviderPoint> points) :
            base(points, color, 1)
        {

        }

        public static Color color = Color.white;
    }
}
