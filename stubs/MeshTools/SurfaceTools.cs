// Stand-in for the mesh plug-in's polygon offsetting (not available here), written from MeshHelpers' call:
// moves each point of a closed polygon along its outward corner normal (inwards for a negative distance);
// z holds the index of the point it came from.
using System.Collections.Generic;
using UnityEngine;

namespace ReferenceManagerExtensions.Runtime
{
    public static class SurfaceTools
    {
        public static IList<Vector3> OffsetPoints(IList<Vector2> polygon, float distance)
        {
            var count = polygon.Count;
            var result = new List<Vector3>(count);
            float area = 0;
            for (var i = 0; i < count; i++)
            {
                area += polygon[i].x * polygon[(i + 1) % count].y - polygon[(i + 1) % count].x * polygon[i].y;
            }
            // Outward is to the left of the direction of travel for a clockwise polygon, to the right otherwise.
            var outward = area < 0 ? 1f : -1f;
            for (var i = 0; i < count; i++)
            {
                var point = polygon[i];
                var before = EdgeNormal(Neighbour(polygon, i, -1), point) * outward;
                var after = EdgeNormal(point, Neighbour(polygon, i, 1)) * outward;
                var corner = (before + after).normalized;
                var miter = Mathf.Max(Vector2.Dot(corner, after), 0.5f);
                var offset = point + corner * (distance / miter);
                result.Add(new Vector3(offset.x, offset.y, i));
            }
            return result;
        }

        // The nearest point in the given direction that differs from point i (closed polygons may repeat the first).
        static Vector2 Neighbour(IList<Vector2> polygon, int i, int direction)
        {
            var count = polygon.Count;
            for (var step = 1; step < count; step++)
            {
                var candidate = polygon[((i + direction * step) % count + count) % count];
                if (candidate != polygon[i])
                {
                    return candidate;
                }
            }
            return polygon[i];
        }

        static Vector2 EdgeNormal(Vector2 from, Vector2 to)
        {
            var direction = (to - from).normalized;
            return new Vector2(-direction.y, direction.x);
        }
    }
}
