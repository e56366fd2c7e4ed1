using UnityEngine;

namespace Generation
{
    // A point of a surface (ground, ceiling, island outline) with its outward unit normal.
    public struct SurfaceVertex
    {
        public static readonly SurfaceVertex zero = new SurfaceVertex(Vector2.zero, Vector2.zero);

        public Vector2 point;
        public Vector2 normal;

        public SurfaceVertex(Vector2 point, Vector2 normal)
        {
            this.point = point;
            this.normal = normal;
        }

        public float DistanceTo(Vector2 position)
        {
            return Vector2.Distance(point, position);
        }

        public Vector2 PointAtHeight(float height)
        {
            return point + normal * height;
        }
    }
}
