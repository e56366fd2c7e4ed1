/*
 * Guards the job queue and the stopping and working flags with one lock on the queue, while errors
 * have their own lock. Run adds a job and wakes the worker from its Monitor.Wait. Jobs can be
 * queued before Start, but they only run once Start is called.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Generation
{
    // One worker thread that runs jobs in the order they were given. A job's completion runs on the worker
    // right after it; a failing job is skipped and its exception kept for GetErrors. Stop drops pending jobs.
    public class BackgroundThread
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy, and only Work sets it, so only the worker
        /// thread reads true.
        /// </summary>
        [ThreadStatic]
        static bool onWorker;

        readonly Queue<KeyValuePair<Action, Action>> jobs = new Queue<KeyValuePair<Action, Action>>();
        readonly StringBuilder errors = new StringBuilder();
        readonly Thread thread;
        bool stopping;
        /// <summary>
        /// Stays true from dequeue until the job and its completion end, so Idle is false while the
        /// last job runs on an empty queue.
        /// </summary>
        bool working;

        public BackgroundThread(ThreadPriority priority)
        {
            thread = new Thread(Work) { IsBackground = true, Priority = priority, Name = "Level generation" };
        }

        public bool Stopped
        {
            get { return !thread.IsAlive; }
        }

        // No job waits or runs.
        public bool Idle
        {
            get
            {
                lock (jobs)
                {
                    // Once stopping is set, this reports idle even if a job is still running.
                    return stopping || (jobs.Count == 0 && !working);
                }
            }
        }

        public void Start()
        {
            thread.Start();
        }

        public void Stop()
        {
            lock (jobs)
            {
                stopping = true;
                jobs.Clear();
                // Wakes a waiting worker so it sees stopping and returns; a running job finishes
                // first.
                Monitor.Pulse(jobs);
            }
        }

        public void Run(Action work, Action done)
        {
            lock (jobs)
            {
                jobs.Enqueue(new KeyValuePair<Action, Action>(work, done));
                // Only the worker waits on this lock, so one Pulse is enough.
                Monitor.Pulse(jobs);
            }
        }

        public string GetErrors()
        {
            lock (errors)
            {
                var text = errors.ToString();
                // Clearing means each error is returned by only one call.
                errors.Length = 0;
                return text;
            }
        }

        // Pauses the generator so the main thread gets the CPU; does nothing elsewhere.
        public static void DoSleep(int milliseconds)
        {
            if (onWorker)
            {
                Thread.Sleep(milliseconds);
            }
        }

        void Work()
        {
            onWorker = true;
            while (true)
            {
                KeyValuePair<Action, Action> job;
                lock (jobs)
                {
                    // The loop rechecks after each wakeup, so a wake with nothing queued goes back
                    // to waiting.
                    while (jobs.Count == 0 && !stopping)
                    {
                        Monitor.Wait(jobs);
                    }
                    if (stopping)
                    {
                        return;
                    }
                    job = jobs.Dequeue();
                    working = true;
                }
                try
                {
                    job.Key();
                    if (job.Value != null)
                    {
                        // If the work throws, its completion is skipped, since both run in one try
                        // block.
                        job.Value();
                    }
                }
                catch (Exception e)
                {
                    lock (errors)
                    {
                        errors.AppendLine(e.ToString());
                    }
                }
                lock (jobs)
                {
                    working = false;
                }
            }
        }
    }
}
