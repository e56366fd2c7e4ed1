/*
 * Holds a segment's boost points as PointData, passing cyan and 3 to the base.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Generation
{
    public class BoostData : PointData
    {
        public static Color color = Color.cyan;
        public BoostData(List<ProviderPoint> points)
            : base(points, color, 3f) { }
    }
}
