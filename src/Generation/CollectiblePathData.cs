using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    // The lines items are placed along in one segment: one over the ground, one over the islands (maybe empty).
    public class CollectiblePathData
    {
        public readonly IList<Path> paths;

        public CollectiblePathData(IList<Path> paths)
        {
            this.paths = paths;
        }

        public void DebugDraw()
        {
            foreach (var path in paths)
            {
                for (var i = 1; i < path.vertices.Count; i++)
                {
                    Debug.DrawLine(path.vertices[i - 1].point, path.vertices[i].point, Color.yellow);
                }
            }
        }

        public class Path
        {
            public readonly PathType type;
            public readonly IList<SurfaceVertex> vertices;

            public Path(PathType type, IList<SurfaceVertex> vertices)
            {
                this.type = type;
                this.vertices = vertices;
            }
        }
    }
}
