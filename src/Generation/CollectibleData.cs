/*
 * Holds one segment's lane groups. Each LaneGroup pairs its surface points with a parallel array
 * of what took each point, and keeps a list of hazard x positions. Item providers mark points with
 * Take, and AddHazards marks nearby free points Reserved. Later placements measure x distances to
 * taken points and to hazards. DebugDraw shows free points grey and taken or reserved ones white.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    // The candidate item points of one segment, one lane group per item path (ground first, then islands),
    // with what each point has been taken by and where hazards are.
    public class CollectibleData
    {
        public readonly IList<LaneGroup> laneGroups;

        public CollectibleData(IList<LaneGroup> laneGroups)
        {
            this.laneGroups = laneGroups;
        }

        public void DebugDraw()
        {
            foreach (var group in laneGroups)
            {
                for (var i = 0; i < group.points.Count; i++)
                {
                    Debug.DrawRay(group.points[i].point, Vector3.up * 0.5f, group.IsFree(i) ? Color.grey : Color.white);
                }
            }
        }

        public class LaneGroup
        {
            public readonly PathType type;
            public readonly IList<SurfaceVertex> points;
            /// <summary>
            /// There is one entry per point, at the same index. None means free.
            /// </summary>
            readonly AbstractCollectible.Type[] takenBy;
            readonly List<float> hazards = new List<float>();

            public LaneGroup(PathType type, IList<SurfaceVertex> points)
            {
                this.type = type;
                this.points = points;
                takenBy = new AbstractCollectible.Type[points.Count];
                // Every entry is set to None explicitly, rather than relying on the enum's default
                // value.
                for (var i = 0; i < takenBy.Length; i++)
                {
                    takenBy[i] = AbstractCollectible.Type.None;
                }
            }

            public AbstractCollectible.Type TakenBy(int index)
            {
                return takenBy[index];
            }

            public bool IsFree(int index)
            {
                return takenBy[index] == AbstractCollectible.Type.None;
            }

            public void Take(int index, AbstractCollectible.Type collectible)
            {
                // Overwrites whatever held the point, a reservation included.
                takenBy[index] = collectible;
            }

            public float DistanceToNearestCollectible(float x)
            {
                var nearest = float.MaxValue;
                for (var i = 0; i < takenBy.Length; i++)
                {
                    // Reserved points hold no item, so they are not counted. With no taken point
                    // the result is float.MaxValue, which passes any minimum distance check.
                    if (takenBy[i] != AbstractCollectible.Type.None && takenBy[i] != AbstractCollectible.Type.Reserved)
                    {
                        nearest = Mathf.Min(nearest, Mathf.Abs(points[i].point.x - x));
                    }
                }
                return nearest;
            }

            public float DistanceToNearestHazard(float x)
            {
                // With no hazards recorded, the result is float.MaxValue.
                var nearest = float.MaxValue;
                foreach (var hazard in hazards)
                {
                    nearest = Mathf.Min(nearest, Mathf.Abs(hazard - x));
                }
                return nearest;
            }

            // Hazards at xs keep the points within size of them free of items, here and in the previous segment.
            public void AddHazards(LaneGroup previous, List<float> xs, float size)
            {
                foreach (var x in xs)
                {
                    Reserve(x, size);
                    if (previous != null)
                    {
                        // The previous segment records the same hazard x and reserves its own
                        // points near it.
                        previous.Reserve(x, size);
                    }
                }
            }

            void Reserve(float x, float size)
            {
                hazards.Add(x);
                for (var i = 0; i < takenBy.Length; i++)
                {
                    // Only free points become Reserved, and taken points keep their type. The test
                    // is strict: with size 8 and a hazard at x 50, points strictly between x 42
                    // and 58 are reserved.
                    if (IsFree(i) && Mathf.Abs(points[i].point.x - x) < size)
                    {
                        takenBy[i] = AbstractCollectible.Type.Reserved;
                    }
                }
            }
        }
    }
}
