// Part of the UnityEngine stand-in, no counterpart in Unity: a box collider in world space (center, unit axes, half
// sizes) and the geometry that the physics step and the queries need: ray and sphere tests, the overlap of two boxes
// by separating axes and the smallest move that takes one box out of another.
using System;

namespace UnityEngine
{
    internal struct PhysicsBox
    {
        public Vector3 center;
        public Vector3 axisX, axisY, axisZ;
        public Vector3 extents;
        // Half sizes of the world-aligned box around it.
        public Vector3 reach;

        // The box of local center and size under the transform: position, rotation and scale of the whole hierarchy.
        public PhysicsBox(Transform t, Vector3 localCenter, Vector3 localSize)
        {
            Quaternion r = t.rotation;
            Vector3 s = t.lossyScale;
            center = t.TransformPoint(localCenter);
            axisX = r * Vector3.right;
            axisY = r * Vector3.up;
            axisZ = r * Vector3.forward;
            extents = new Vector3(Math.Abs(localSize.x * s.x), Math.Abs(localSize.y * s.y), Math.Abs(localSize.z * s.z)) * 0.5f;
            reach = Vector3.zero;
            reach = new Vector3(Radius(Vector3.right), Radius(Vector3.up), Radius(Vector3.forward));
        }

        public Vector3 Axis(int i)
        {
            return i == 0 ? axisX : i == 1 ? axisY : axisZ;
        }

        public float Extent(int i)
        {
            return i == 0 ? extents.x : i == 1 ? extents.y : extents.z;
        }

        // Half the width of the box along a unit direction.
        public float Radius(Vector3 direction)
        {
            return extents.x * Math.Abs(Vector3.Dot(axisX, direction)) + extents.y * Math.Abs(Vector3.Dot(axisY, direction))
                + extents.z * Math.Abs(Vector3.Dot(axisZ, direction));
        }

        public bool BoundsOverlap(PhysicsBox other, float margin)
        {
            Vector3 e = reach + other.reach;
            Vector3 d = center - other.center;
            return Math.Abs(d.x) <= e.x + margin && Math.Abs(d.y) <= e.y + margin && Math.Abs(d.z) <= e.z + margin;
        }

        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 d = point - center;
            Vector3 result = center;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = Axis(i);
                float e = Extent(i);
                result += axis * Mathf.Clamp(Vector3.Dot(d, axis), -e, e);
            }
            return result;
        }

        public bool Contains(Vector3 point, float margin)
        {
            Vector3 d = point - center;
            return Math.Abs(Vector3.Dot(d, axisX)) <= extents.x + margin && Math.Abs(Vector3.Dot(d, axisY)) <= extents.y + margin
                && Math.Abs(Vector3.Dot(d, axisZ)) <= extents.z + margin;
        }

        public Vector3 Corner(int k)
        {
            return center + axisX * ((k & 1) == 0 ? -extents.x : extents.x) + axisY * ((k & 2) == 0 ? -extents.y : extents.y)
                + axisZ * ((k & 4) == 0 ? -extents.z : extents.z);
        }

        // Where a ray (unit direction) enters the box grown by `grow` on every side: the distance along the ray, which is
        // negative when the origin is inside, and the normal of the face it enters by. False if it misses.
        public bool Raycast(Vector3 origin, Vector3 direction, float grow, out float enter, out Vector3 normal)
        {
            enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            normal = Vector3.zero;
            Vector3 p = origin - center;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = Axis(i);
                float e = Extent(i) + grow, pi = Vector3.Dot(p, axis), di = Vector3.Dot(direction, axis);
                if (Math.Abs(di) < 1e-9f)
                {
                    if (Math.Abs(pi) > e)
                        return false;
                    continue;
                }
                float t1 = (-e - pi) / di, t2 = (e - pi) / di;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    normal = di > 0f ? -axis : axis;
                }
                exit = Math.Min(exit, t2);
                if (enter > exit)
                    return false;
            }
            return exit >= 0f;
        }

        // Whether the boxes overlap or are closer than the margin.
        public static bool Overlap(PhysicsBox a, PhysicsBox b, float margin)
        {
            Vector3 d = a.center - b.center;
            for (int n = 0; n < 15; n++)
            {
                Vector3 axis;
                if (!SeparatingAxis(a, b, n, out axis))
                    continue;
                if (Math.Abs(Vector3.Dot(d, axis)) - a.Radius(axis) - b.Radius(axis) > margin)
                    return false;
            }
            return true;
        }

        // For boxes that overlap or are closer than the margin: the contact normal (pointing from b to a) and the depth
        // along it (negative while they only touch within the margin). The side of b that a is pushed out to is, on each
        // axis, the side where a's center was at the start of the move (previousOffset = a's center minus b's center
        // then), so that a box which went more than half way into a thin one is not pushed through it. `free` has 1 for
        // each world axis along which a may move and 0 for a frozen one: an axis is chosen by the move needed along the
        // free directions, pushDirection and pushDistance.
        public static bool Penetration(PhysicsBox a, PhysicsBox b, Vector3 previousOffset, float margin, Vector3 free,
            out Vector3 normal, out float depth, out Vector3 pushDirection, out float pushDistance)
        {
            normal = pushDirection = Vector3.zero;
            depth = pushDistance = 0f;
            Vector3 d = a.center - b.center;
            float best = float.PositiveInfinity, fallback = float.PositiveInfinity;
            Vector3 fallbackNormal = Vector3.zero;
            float fallbackDepth = 0f;
            for (int n = 0; n < 15; n++)
            {
                Vector3 axis;
                if (!SeparatingAxis(a, b, n, out axis))
                    continue;
                float along = Vector3.Dot(d, axis), reach = a.Radius(axis) + b.Radius(axis);
                if (Math.Abs(along) - reach > margin)
                    return false;
                float before = Vector3.Dot(previousOffset, axis);
                float side = Math.Abs(before) > 1e-6f ? Math.Sign(before) : along < 0f ? -1f : 1f;
                Vector3 candidate = axis * side;
                float candidateDepth = reach - along * side;
                // Edge axes only when clearly better than a face axis.
                float cost = n < 6 ? candidateDepth : candidateDepth * 1.05f + 0.001f;
                if (cost < fallback)
                {
                    fallback = cost;
                    fallbackNormal = candidate;
                    fallbackDepth = candidateDepth;
                }
                Vector3 freePart = Vector3.Scale(candidate, free);
                float freeLength = freePart.magnitude;
                if (freeLength < 0.2f)
                    continue;
                cost /= freeLength;
                if (cost < best)
                {
                    best = cost;
                    normal = candidate;
                    depth = candidateDepth;
                    pushDirection = freePart / freeLength;
                    pushDistance = candidateDepth / freeLength;
                }
            }
            if (float.IsPositiveInfinity(best))
            {
                normal = fallbackNormal;
                depth = fallbackDepth;
            }
            return true;
        }

        // A point of the contact: the corners of one box inside the other (or within the margin), averaged, or else the
        // point of a furthest towards b.
        public static Vector3 ContactPoint(PhysicsBox a, PhysicsBox b, Vector3 normal, float margin)
        {
            Vector3 sum = Vector3.zero;
            int count = 0;
            for (int k = 0; k < 8; k++)
            {
                Vector3 corner = a.Corner(k);
                if (b.Contains(corner, margin))
                {
                    sum += corner;
                    count++;
                }
            }
            if (count == 0)
            {
                for (int k = 0; k < 8; k++)
                {
                    Vector3 corner = b.Corner(k);
                    if (a.Contains(corner, margin))
                    {
                        sum += corner;
                        count++;
                    }
                }
            }
            return count > 0 ? sum / count : a.center - normal * a.Radius(normal);
        }

        // The 15 axes that can separate two boxes: 3 faces of each and the 9 cross products of their edges (skipped when
        // two edges are parallel).
        private static bool SeparatingAxis(PhysicsBox a, PhysicsBox b, int n, out Vector3 axis)
        {
            if (n < 3)
                axis = a.Axis(n);
            else if (n < 6)
                axis = b.Axis(n - 3);
            else
            {
                axis = Vector3.Cross(a.Axis((n - 6) / 3), b.Axis((n - 6) % 3));
                float length = axis.magnitude;
                if (length < 1e-3f)
                    return false;
                axis /= length;
            }
            return true;
        }
    }
}
