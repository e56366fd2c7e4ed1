/*
 * The point list for energy pickups, passed to PointData with a static green debug colour.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class EnergyData : PointData
    {
        public static Color color = Color.green;

        public EnergyData(List<ProviderPoint> points) : base(points, color, 2)
        {
        }
    }
}
