using System;
using System.Collections.Generic;

namespace Generation
{
    // The hand-placed items of one segment, by the data type of the provider that places them.
    public class CustomizationData
    {
        static readonly CustomizedPoint[] none = new CustomizedPoint[0];

        readonly Dictionary<Type, List<CustomizedPoint>> points;

        public CustomizationData(Dictionary<Type, List<CustomizedPoint>> points)
        {
            this.points = points;
        }

        public IList<CustomizedPoint> PointsFor(Type dataType)
        {
            List<CustomizedPoint> result;
            return points.TryGetValue(dataType, out result) ? (IList<CustomizedPoint>)result : none;
        }
    }
}
