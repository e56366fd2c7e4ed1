/*
 * Measures exclusive time for nested, named code blocks on the thread that first used the class,
 * and prints them as a tab-separated table sorted by median. Profile pushes a ChildTime frame,
 * times the action, pops the frame, and records total minus nested time into that name's Result.
 * It then adds its own total to the enclosing frame. The stack and the result table are static and
 * shared, and Reset clears both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace Generation
{
    class SimpleProfiler
    {
        /// <summary>
        /// Stack of open Profile calls; the last node is the innermost frame, and nested calls
        /// charge their time to it.
        /// </summary>
        private static readonly LinkedList<ChildTime> childStack = new LinkedList<ChildTime>();
        private static readonly Dictionary<string, Result> nameToResult = new Dictionary<string, Result>();
        private const bool Enabled = true;
        private Stopwatch stopwatch;
        /// <summary>
        /// Set by the static constructor. Calls from any other thread run untimed, because the
        /// static LinkedList and Dictionary are not thread-safe.
        /// </summary>
        private static int initialThread;

        static SimpleProfiler()
        {
            initialThread = Thread.CurrentThread.ManagedThreadId;
        }

        public static void Reset()
        {
            childStack.Clear();
            nameToResult.Clear();
        }

        public static void Profile(string name, Action action)
        {
            // Outside play mode, without debug, or off the initial thread, the action runs and
            // nothing is recorded.
            if (! LevelManager.IsPlaying || ! SingletonManager.debug || Thread.CurrentThread.ManagedThreadId != initialThread)
            {
                action();
                return;
            }
            var childTime = PushToStack(name);
            var elapsedTotal = Invoke(action);
            PopFromStack();

            var result = ResultForName(name);
            // During Invoke, nested Profile calls have added their totals to childTime, so the
            // value recorded here is exclusive time.
            result.AddResult(elapsedTotal, childTime.elapsed);

            if (childStack.Count > 0)
            {
                // Charges this call's whole time to the caller's frame, so the caller's own result
                // excludes it.
                childStack.Last.Value.IncrementElapsed(elapsedTotal);
            }
        }

        static Result ResultForName(string name)
        {
            if (!nameToResult.ContainsKey(name))
            {
                nameToResult[name] = new Result(name);
            }
            var result = nameToResult[name];
            return result;
        }

        static void PopFromStack()
        {
            childStack.RemoveLast();
        }

        static long Invoke(Action action)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            action();

            long elapsedTotal = stopwatch.ElapsedTicks;
            return elapsedTotal;
        }

        static ChildTime PushToStack(string name)
        {
            var childTime = new ChildTime(name);
            childStack.AddLast(childTime);
            return childTime;
        }

        public static string Results()
        {
            List<Result> results = new List<Result>(nameToResult.Values);
            // Sorts by descending median.
            results.Sort(new System.Comparison<Result>((Result r1, Result r2) => (int)(r2.Median() - r1.Median())));

            StringBuilder sb = new StringBuilder("SimpleProfiler Results\n");
            sb.Append("name\tcount\tmedian\tmin\tmax\ttotal\t(children)\n");
            foreach (var result in results)
            {
                sb.Append(result).Append("\n");
            }
            return sb.ToString();
        }
    }

    class Result
    {
        private int count;
        private long min = Int64.MaxValue;
        private long max = Int64.MinValue;
        private long total;
        private long totalChildren;
        private readonly string name;
        private readonly List<long> measurements = new List<long>(512);

        public Result(string name)
        {
            this.name = name;
        }

        public void AddResult(long elapsedTotal, long elapsedChildren)
        {
            // For example, 900 total ticks with 300 spent in children records 600.
            var elapsed = elapsedTotal - elapsedChildren;
            measurements.Add(elapsed);
            total += elapsed;
            totalChildren += elapsedChildren;
            min = Math.Min(min, elapsed);
            max = Math.Max(max, elapsed);
            count++;
        }

        public override string ToString()
        {
            return name + "\t" + count + "\t" + Millis(Median()) + "\t" + Millis(min) + "\t" + Millis(max) + "\t" + Millis(total) + "\t" + Millis(totalChildren);
        }

        public long Median()
        {
            if (count == 0)
            {
                // -1 marks a result that has no measurements.
                return -1;
            }
            var sorted = new List<long>(measurements);
            sorted.Sort();
            // Takes the upper median: with 4 measurements, index 2 is used.
            return sorted[this.count / 2];
        }

        private string Millis(long ticks)
        {
            // Converts Stopwatch ticks to milliseconds using the timer frequency, so 5000 ticks at
            // 10,000,000 per second is 0.5 ms.
            var millis = ticks * 1000f / Stopwatch.Frequency;
            return millis.ToString("0.0");
        }
    }

    class ChildTime
    {
        public long elapsed { get; private set; }
        public string name { get; private set; }
        public ChildTime(string name)
        {
            this.name = name;
        }

        public void IncrementElapsed(long newElapsed)
        {
            elapsed += newElapsed;
        }
    }
}
