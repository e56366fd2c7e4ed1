// Stand-in for UnityEngine.Coroutine (the engine is not available here): a running IEnumerator and what it waits for; yielding a Coroutine or an IEnumerator waits until it ends.
using System;
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal bool done;
        private IEnumerator routine;
        private object wait;
        private int frame;
        private double until;
        private Coroutine waiter;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            EngineHost.coroutines.Add(c);
            c.Step();
            return c;
        }

        internal bool Ready(bool endOfFrame)
        {
            if (done || wait is Coroutine)
                return false;
            if (wait is WaitForEndOfFrame)
                return endOfFrame;
            if (endOfFrame || Time.frameCount <= frame)
                return false;
            var op = wait as AsyncOperation;
            if (op != null)
                return op.isDone;
            return !(wait is WaitForSeconds) || Time.now >= until;
        }

        internal void Step()
        {
            while (!done)
            {
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (done)
                    return;
                if (!more)
                {
                    done = true;
                    Coroutine resumed = waiter;
                    waiter = null;
                    if (resumed != null && !resumed.done)
                        resumed.Step();
                    return;
                }
                wait = routine.Current;
                var nested = wait as IEnumerator;
                if (nested != null)
                    wait = Start(owner, nested);
                var inner = wait as Coroutine;
                if (inner != null)
                {
                    if (inner.done)
                        continue;
                    inner.waiter = this;
                    return;
                }
                frame = Time.frameCount;
                var seconds = wait as WaitForSeconds;
                if (seconds != null)
                    until = Time.now + seconds.seconds;
                return;
            }
        }
    }
}
