// Stand-in for the mesh plug-in's ear-clipping triangulator (not available here), written from MeshHelpers'
// call: triangulates a simple polygon; the triangles keep the polygon's winding and index its points.
using System.Collections.Generic;
using UnityEngine;

namespace nmd
{
    public class Triangulator_FastEarClip
    {
        readonly List<Vector2> points;

        public Triangulator_FastEarClip(List<Vector2> points)
        {
            this.points = points;
        }

        public List<int> Triangulate()
        {
            var triangles = new List<int>();
            var remaining = new List<int>();
            for (var i = 0; i < points.Count; i++)
            {
                remaining.Add(i);
            }
            var orientation = Mathf.Sign(SignedArea());
            var failures = 0;
            var current = 0;
            while (remaining.Count > 3)
            {
                var count = remaining.Count;
                var previous = remaining[(current + count - 1) % count];
                var ear = remaining[current % count];
                var next = remaining[(current + 1) % count];
                // After a full round without an ear (degenerate input) the next vertex is clipped anyway.
                if (failures >= count || IsEar(previous, ear, next, remaining, orientation))
                {
                    triangles.Add(previous);
                    triangles.Add(ear);
                    triangles.Add(next);
                    remaining.RemoveAt(current % count);
                    failures = 0;
                }
                else
                {
                    current++;
                    failures++;
                }
                current %= remaining.Count;
            }
            if (remaining.Count == 3)
            {
                triangles.AddRange(remaining);
            }
            return triangles;
        }

        float SignedArea()
        {
            float area = 0;
            for (var i = 0; i < points.Count; i++)
            {
                var a = points[i];
                var b = points[(i + 1) % points.Count];
                area += a.x * b.y - b.x * a.y;
            }
            return area;
        }

        bool IsEar(int previous, int ear, int next, List<int> remaining, float orientation)
        {
            var a = points[previous];
            var b = points[ear];
            var c = points[next];
            if (Cross(a, b, c) * orientation <= 0)
            {
                return false;
            }
            foreach (var other in remaining)
            {
                var p = points[other];
                if (p != a && p != b && p != c && Inside(p, a, b, c, orientation))
                {
                    return false;
                }
            }
            return true;
        }

        static float Cross(Vector2 a, Vector2 b, Vector2 c)
        {
            return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
        }

        static bool Inside(Vector2 p, Vector2 a, Vector2 b, Vector2 c, float orientation)
        {
            return Cross(a, b, p) * orientation >= 0 && Cross(b, c, p) * orientation >= 0 && Cross(c, a, p) * orientation >= 0;
        }
    }
}
