// Stand-in for part of the Unity engine: MonoBehaviour coroutines, yield instructions and Invoke by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Runs as a nested enumerator: MoveNext answers keepWaiting, once a frame.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>
    /// Unity's AsyncOperation also has progress, priority, allowSceneActivation and a completed
    /// event. This stub keeps only isDone, which turns true through MarkDone (called from a
    /// subclass's Poll) or for an operation made by Done.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool done;

        public bool isDone
        {
            get
            {
                Poll();
                return done;
            }
        }

        // Subclasses check their work here.
        protected virtual void Poll()
        {
        }

        protected internal void MarkDone()
        {
            if (done)
            {
                return;
            }
            done = true;
        }

        internal static AsyncOperation Done()
        {
            AsyncOperation op = new AsyncOperation();
            op.done = true;
            return op;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal List<Coroutine> waiters;

        // What the coroutine waits for.
        internal int resumeAfterFrame;
        internal double resumeAtTime;
        internal bool waitEndOfFrame;
        internal AsyncOperation waitOperation;
        internal Coroutine waitCoroutine;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, bool finished)
        {
            this.owner = owner;
            done = finished;
            stack.Push(routine);
        }

        internal bool IsDone
        {
            get { return done; }
        }
    }

    internal static class CoroutineRunner
    {
        private static readonly List<Coroutine> active = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner, routine, false);
            active.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    EngineLoop.ReportException(e, co.owner);
                    Finish(co);
                    return;
                }
                if (co.done)
                {
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                SetWait(co, y);
                return;
            }
        }

        private static void SetWait(Coroutine co, object y)
        {
            co.resumeAfterFrame = Time.frameCount;
            co.resumeAtTime = 0.0;
            co.waitEndOfFrame = false;
            co.waitOperation = null;
            co.waitCoroutine = null;
            if (y is WaitForSeconds wait)
            {
                co.resumeAtTime = Time.timeValue + wait.seconds;
            }
            else if (y is WaitForEndOfFrame)
            {
                co.waitEndOfFrame = true;
            }
            else if (y is AsyncOperation op)
            {
                co.waitOperation = op;
            }
            else if (y is Coroutine other && !other.done)
            {
                co.waitCoroutine = other;
                if (other.waiters == null)
                {
                    other.waiters = new List<Coroutine>();
                }
                other.waiters.Add(co);
            }
        }

        private static void Finish(Coroutine co)
        {
            if (co.done)
            {
                return;
            }
            co.done = true;
            co.stack.Clear();
            active.Remove(co);
            if (co.waiters != null)
            {
                List<Coroutine> waiters = co.waiters;
                co.waiters = null;
                foreach (Coroutine w in waiters)
                {
                    if (!w.done && ReferenceEquals(w.waitCoroutine, co))
                    {
                        w.waitCoroutine = null;
                        Advance(w);
                    }
                }
            }
        }

        private static bool OwnerGone(Coroutine co)
        {
            MonoBehaviour o = co.owner;
            if (ReferenceEquals(o, null))
            {
                return false;
            }
            return o.isDestroyed || (!ReferenceEquals(o.owner, null) && !o.owner.activeInHierarchy);
        }

        internal static void RunFrame()
        {
            foreach (Coroutine co in active.ToArray())
            {
                if (co.done)
                {
                    continue;
                }
                if (OwnerGone(co))
                {
                    Finish(co);
                    continue;
                }
                if (co.waitEndOfFrame || co.waitCoroutine != null)
                {
                    continue;
                }
                if (co.resumeAfterFrame >= Time.frameCount)
                {
                    continue;
                }
                if (co.resumeAtTime > 0.0 && Time.timeValue < co.resumeAtTime - 1e-9)
                {
                    continue;
                }
                if (co.waitOperation != null && !co.waitOperation.isDone)
                {
                    continue;
                }
                Advance(co);
            }
        }

        internal static void RunEndOfFrame()
        {
            foreach (Coroutine co in active.ToArray())
            {
                if (!co.done && co.waitEndOfFrame && co.resumeAfterFrame <= Time.frameCount)
                {
                    if (OwnerGone(co))
                    {
                        Finish(co);
                        continue;
                    }
                    co.waitEndOfFrame = false;
                    Advance(co);
                }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in active.ToArray())
            {
                if (ReferenceEquals(co.owner, owner))
                {
                    Finish(co);
                }
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine co in active.ToArray())
            {
                co.done = true;
                co.waiters = null;
            }
            active.Clear();
        }
    }

    internal static class Invoker
    {
        private sealed class Entry
        {
            public MonoBehaviour Target;
            public string Method;
            public double Due;
            public float Repeat;
        }

        private static readonly List<Entry> entries = new List<Entry>();

        internal static void Add(MonoBehaviour target, string method, float delay, float repeat)
        {
            entries.Add(new Entry { Target = target, Method = method, Due = Time.timeValue + Math.Max(0f, delay), Repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour target, string method)
        {
            entries.RemoveAll(e => ReferenceEquals(e.Target, target) && (method == null || e.Method == method));
        }

        internal static void RunFrame()
        {
            foreach (Entry e in entries.ToArray())
            {
                if (e.Due > Time.timeValue + 1e-9 || !entries.Contains(e))
                {
                    continue;
                }
                if (e.Target.isDestroyed)
                {
                    entries.Remove(e);
                    continue;
                }
                if (e.Repeat > 0f)
                {
                    e.Due += e.Repeat;
                }
                else
                {
                    entries.Remove(e);
                }
                MethodInfo m = LifecycleMethods.FindMethod(e.Target.GetType(), e.Method);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.Target.GetType().Name + "." + e.Method + " couldn't be called.");
                    continue;
                }
                LifecycleMethods.Call(e.Target, e.Method);
            }
        }

        internal static void Clear()
        {
            entries.Clear();
        }
    }
}
