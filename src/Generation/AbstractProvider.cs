/*
 * DataFor answers from the cache when it can and otherwise, holding the factory's lock, generates
 * the missing segments one per pass from the end of the cache up to the one asked for, first
 * making the extra dependencies generate the same segment (and the next one when a subclass asks).
 * The cache list is its own lock, so RemoveFirstSegment, IsSegmentAvailable and cached reads never
 * wait on generation; removing a segment advances firstIndex, the absolute index of cache[0].
 */
using System;
using System.Collections.Generic;
using Generation.Randomness;
using UnityEngine;

namespace Generation
{
    // Base of the level's providers. Each segment's data is generated once, strictly in segment order and
    // after the providers this one depends on, then kept until the segment is removed. The generator thread
    // writes while the main thread reads: the level's randomizer factory serialises generation and each
    // provider guards its own cache, so reading generated data never waits for the generator.
    public abstract class AbstractProvider<T> : IDataProvider<T>
    {
        /// <summary>
        /// The count of resolution steps in one segment; vertex indices run from 0 to it inclusive.
        /// </summary>
        const int LastVertex = (int)(LevelParameters.SegmentWidth / LevelParameters.Resolution);

        protected readonly LevelParameters levelParameters;
        protected readonly LevelAssets levelAssets;
        protected readonly AreaProvider areaProvider;
        protected readonly IRandomizer randomizer;
        readonly RandomizerFactory randomizerFactory;
        readonly List<T> cache = new List<T>();
        IProvider[] extraDependencies = new IProvider[0];
        int firstIndex;
        /// <summary>
        /// True while Generate runs, so a request from inside Generate for a segment this provider
        /// has not cached yet throws; the lock is re-entrant and would not stop it from recursing
        /// into Generate for the same segment without end.
        /// </summary>
        bool generating;

        protected AbstractProvider(CommonParameters commonParameters)
        {
            levelParameters = commonParameters.levelParameters;
            levelAssets = commonParameters.levelAssets;
            areaProvider = commonParameters.areaProvider;
            randomizerFactory = commonParameters.randomizerFactory;
            randomizer = CreateRandomizer();
        }

        protected abstract T Generate(int segmentIndex);

        public abstract void DebugDraw(int index);

        public virtual bool EnsureNextSegmentForExtraDependencies
        {
            get { return false; }
        }

        public IProvider[] ExtraDependencies
        {
            get { return extraDependencies; }
        }

        public void AddExtraDependencies(IProvider[] dependencies)
        {
            var all = new IProvider[extraDependencies.Length + dependencies.Length];
            extraDependencies.CopyTo(all, 0);
            dependencies.CopyTo(all, extraDependencies.Length);
            extraDependencies = all;
        }

        public Type GetDataType()
        {
            return typeof(T);
        }

        // Segments before the first kept one (removed, or negative) read as the first kept one.
        public T DataFor(int segmentIndex)
        {
            T data;
            if (TryGetCached(ref segmentIndex, out data))
            {
                return data;
            }
            // Every provider using this factory locks the same object, and the lock is re-entrant,
            // so a dependency can generate under it while this provider waits for it.
            lock (randomizerFactory)
            {
                // With firstIndex 3 and segments 3 and 4 cached, a request for 6 generates 5 on
                // the first pass and 6 on the second.
                while (!TryGetCached(ref segmentIndex, out data))
                {
                    if (generating)
                    {
                        throw new InvalidOperationException(GetType().Name + " was asked for segment " + segmentIndex + " while generating it");
                    }
                    int next;
                    lock (cache)
                    {
                        // Read under the cache lock because RemoveFirstSegment can move firstIndex
                        // from another thread.
                        next = firstIndex + cache.Count;
                    }
                    foreach (var dependency in extraDependencies)
                    {
                        dependency.EnsureGenerated(next);
                        if (EnsureNextSegmentForExtraDependencies)
                        {
                            dependency.EnsureGenerated(next + 1);
                        }
                    }
                    generating = true;
                    try
                    {
                        data = Generate(next);
                    }
                    finally
                    {
                        // Cleared even when Generate throws, so a later call is not refused as
                        // re-entrant.
                        generating = false;
                    }
                    lock (cache)
                    {
                        cache.Add(data);
                    }
                }
                return data;
            }
        }

        bool TryGetCached(ref int segmentIndex, out T data)
        {
            lock (cache)
            {
                // The clamp is written back through ref, so DataFor's loop and its error message
                // use the clamped index.
                segmentIndex = Math.Max(segmentIndex, firstIndex);
                var position = segmentIndex - firstIndex;
                data = position < cache.Count ? cache[position] : default(T);
                return position < cache.Count;
            }
        }

        public bool EnsureGenerated(int segmentIndex)
        {
            if (segmentIndex < firstIndex)
            {
                // A removed segment is never regenerated; false tells the caller it is gone.
                return false;
            }
            DataFor(segmentIndex);
            return true;
        }

        public bool IsSegmentAvailable(int segmentIndex)
        {
            lock (cache)
            {
                // Unlike DataFor, there is no clamping: a removed segment reads as unavailable.
                return segmentIndex >= firstIndex && segmentIndex < firstIndex + cache.Count;
            }
        }

        public void RemoveFirstSegment()
        {
            lock (cache)
            {
                if (cache.Count > 0)
                {
                    cache.RemoveAt(0);
                    firstIndex++;
                }
            }
        }

        protected IRandomizer CreateRandomizer()
        {
            lock (randomizerFactory)
            {
                return randomizerFactory.Instantiate();
            }
        }

        protected int SegmentForX(float x)
        {
            // Negative x, or x in a removed segment, maps to the first kept segment.
            return Math.Max(Mathf.FloorToInt(x / LevelParameters.SegmentWidth), firstIndex);
        }

        protected static int VertexForXInSegment(float x, int segmentIndex)
        {
            var offset = x - LevelParameters.FirstXAtSegment(segmentIndex);
            // Rounds to the nearest vertex and clamps, so an x just past the segment's end gives
            // LastVertex.
            return Mathf.Clamp(Mathf.RoundToInt(offset / LevelParameters.Resolution), 0, LastVertex);
        }

        protected AreaData AreaData(int segmentIndex)
        {
            return areaProvider.DataFor(segmentIndex);
        }

        protected Area Area(int segmentIndex)
        {
            return areaProvider.DataFor(segmentIndex).current;
        }

        protected static bool PlacementIncludesGround(ItemPlacement placement)
        {
            return placement != ItemPlacement.IslandOnly;
        }

        protected static bool PlacementIncludesIsland(ItemPlacement placement)
        {
            return placement != ItemPlacement.GroundOnly;
        }
    }
}
