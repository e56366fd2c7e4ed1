/*
 * Holds a read-only view of one provider's generated points and draws them for debugging, using a
 * color and size fixed at construction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class PointData : IProviderData, IPointData
    {
        readonly Color debugColor;
        readonly float debugSize;

        public PointData(List<ProviderPoint> points, Color debugColor, float debugSize)
        {
            // AsReadOnly wraps the caller's list rather than copying it, so later changes to that
            // list still show through points.
            this.points = points.AsReadOnly();
            this.debugColor = debugColor;
            this.debugSize = debugSize;
        }

        public IList<ProviderPoint> points { get; private set; }

        public void DebugDraw()
        {
            // A debugSize above 100 switches to boxes of size debugSize - 100, so 103 draws boxes
            // of size 3; any other size draws crosses of that size.
            if (debugSize > 100)
            {
                foreach (var point in points)
                {
                    DebugUtils.Box(point.position, debugColor, debugSize - 100);
                }
            }
            else
            {
                foreach (var point in points)
                {
                    DebugUtils.DrawCross(point.position, debugColor, debugSize);
                }
            }
        }

        public System.Collections.Generic.IEnumerable<ProviderPoint> Points
        {
            get
            {
                return this.points;
            }
        }
    }
}
