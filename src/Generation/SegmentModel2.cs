/*
 * Represents one 32-unit-wide segment, so segment 2 spans x 64 to 96. Data lookups, debug drawing,
 * removal and generation are routed to providers keyed by the data type each produces.
 * EnsureGenerated walks the providers in dictionary order and pauses via BackgroundThread after
 * long runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation
{
    public class SegmentModel2
    {
        private readonly Dictionary<System.Type, IProvider> providers;

        internal SegmentModel2(int index, List<IProvider> providerList)
        {
            Index = index;
            providers = new Dictionary<System.Type, IProvider>(providerList.Count);
            foreach (var p in providerList)
            {
                // Dictionary.Add throws if two providers report the same data type.
                providers.Add(p.GetDataType(), p);
            }
            FirstX = index * 32;
            LastX = FirstX + 32;
        }

        public int Index { get; private set; }
        public float FirstX { get; private set; }
        public float LastX { get; private set; }

        internal T Get<T>()
        {
            // Throws KeyNotFoundException when no provider was registered for T, and
            // InvalidCastException if that provider is not an IDataProvider<T>.
            return ((IDataProvider<T>)providers[typeof(T)]).DataFor(Index);
        }

        public void DebugDraw()
        {
            foreach (IProvider provider in providers.Values)
            {
                provider.DebugDraw(Index);
            }
        }

        public void RemoveSegment()
        {
            foreach (IProvider provider in providers.Values)
            {
                provider.RemoveFirstSegment();
            }
        }

        public void EnsureGenerated()
        {
            var startTime = System.Environment.TickCount;
            var lastTime = startTime;
            foreach (IProvider provider in providers.Values)
            {
                // The first provider reporting false ends the pass, and the providers after it are
                // not asked.
                if (!provider.EnsureGenerated(Index))
                {
                    break;
                }
                var currentTime = System.Environment.TickCount;
                // TickCount counts milliseconds, so after more than 15 ms without a pause the loop
                // sleeps 10 ms before continuing.
                if (currentTime - lastTime > 15)
                {
                    BackgroundThread.DoSleep(10);
                    lastTime = System.Environment.TickCount;
                }
            }
        }
    }
}
