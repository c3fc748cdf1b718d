// Stand-in for part of the Unity engine's add-ons: MEC ("More Effective Coroutines"), the Timing coroutine API.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    /// <summary>
    /// Runs IEnumerator&lt;float&gt; coroutines from static state. Start adds a routine and steps
    /// it at once. The engine loop then calls RunSegment each frame, which steps every routine of
    /// that segment whose resume time has come or whose awaited routine has stopped. Step reads the
    /// yielded value as a resume time; for NaN it instead takes the handle that WaitUntilDone left
    /// in pendingWait. A routine that ends steps its waiters in the same frame, and ResetAll clears
    /// everything.
    /// </summary>
    public enum Segment
    {
        Invalid = -1,
        Update = 0,
        FixedUpdate = 1,
        LateUpdate = 2,
        SlowUpdate = 3,
        RealtimeUpdate = 4,
        EditorUpdate = 5,
        EditorSlowUpdate = 6,
        EndOfFrame = 7,
        ManualTimeframe = 8
    }

    public struct CoroutineHandle : IEquatable<CoroutineHandle>
    {
        private readonly int id;

        internal CoroutineHandle(int id)
        {
            this.id = id;
        }

        internal int Id
        {
            get { return id; }
        }

        public bool IsValid
        {
            get { return id != 0; }
        }

        public bool IsRunning
        {
            get { return Timing.IsRunning(this); }
        }

        public bool Equals(CoroutineHandle other) { return id == other.id; }
        public override bool Equals(object obj) { return obj is CoroutineHandle h && h.id == id; }
        public override int GetHashCode() { return id; }
        public override string ToString() { return "CoroutineHandle(" + id + ")"; }
    }

    /// <summary>
    /// MEC coroutines: IEnumerator&lt;float&gt; whose yielded value is the local time to resume at
    /// (anything not later than now resumes next frame; NaN comes with WaitUntilDone).
    /// </summary>
    public static class Timing
    {
        private sealed class Routine
        {
            public int Id;
            public IEnumerator<float> Enumerator;
            public Segment Segment;
            public string Tag;
            public bool Killed;
            public bool Paused;
            public double ResumeAt;
            public int LastFrame;
            public CoroutineHandle WaitFor;
        }

        public const float WaitForOneFrame = float.NegativeInfinity;
        private const float SlowUpdateInterval = 1f / 7f;

        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly Dictionary<int, Routine> byId = new Dictionary<int, Routine>();
        private static int nextId = 1;
        private static CoroutineHandle pendingWait;
        private static bool hasPendingWait;
        private static double lastSlowUpdate = double.NegativeInfinity;
        private static Routine current;

        public static float LocalTime
        {
            get { return Time.time; }
        }

        // ---- running ----

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            return Start(coroutine, Segment.Update, null);
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, string tag)
        {
            return Start(coroutine, Segment.Update, tag);
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment)
        {
            return Start(coroutine, segment, null);
        }

        private static CoroutineHandle Start(IEnumerator<float> coroutine, Segment segment, string tag)
        {
            if (coroutine == null)
            {
                return default(CoroutineHandle);
            }
            Routine r = new Routine
            {
                Id = nextId++,
                Enumerator = coroutine,
                Segment = segment == Segment.Invalid ? Segment.Update : segment,
                Tag = tag
            };
            routines.Add(r);
            byId[r.Id] = r;
            // The first step runs at once, as MEC does.
            Step(r);
            return new CoroutineHandle(r.Id);
        }

        private static void Step(Routine r)
        {
            r.LastFrame = Time.frameCount;
            Routine outer = current;
            current = r;
            bool moved;
            float value = 0f;
            try
            {
                hasPendingWait = false;
                moved = r.Enumerator.MoveNext();
                if (moved)
                {
                    value = r.Enumerator.Current;
                }
            }
            catch (Exception e)
            {
                EngineLoop.ReportException(e, null);
                moved = false;
            }
            finally
            {
                current = outer;
            }
            if (!moved || r.Killed)
            {
                bool ended = !r.Killed;
                Remove(r);
                hasPendingWait = false;
                if (ended)
                {
                    ResumeWaiters(r.Id);
                }
                return;
            }
            r.WaitFor = default(CoroutineHandle);
            r.ResumeAt = double.NegativeInfinity;
            if (float.IsNaN(value))
            {
                if (hasPendingWait)
                {
                    r.WaitFor = pendingWait;
                }
                hasPendingWait = false;
            }
            else
            {
                r.ResumeAt = value;
            }
        }

        // A coroutine that waited for one that just ended goes on in the same frame.
        private static void ResumeWaiters(int endedId)
        {
            foreach (Routine w in routines.ToArray())
            {
                if (!w.Killed && !w.Paused && w.WaitFor.Id == endedId && !ReferenceEquals(w, current))
                {
                    Step(w);
                }
            }
        }

        private static void Remove(Routine r)
        {
            r.Killed = true;
            routines.Remove(r);
            byId.Remove(r.Id);
        }

        // Called by the engine loop once a frame for each segment.
        internal static void RunSegment(Segment segment)
        {
            if (segment == Segment.SlowUpdate)
            {
                if (Time.realtimeSinceStartup - lastSlowUpdate < SlowUpdateInterval - 1e-6)
                {
                    return;
                }
                lastSlowUpdate = Time.realtimeSinceStartup;
            }
            foreach (Routine r in routines.ToArray())
            {
                // RealtimeUpdate, EditorUpdate and ManualTimeframe routines run in the Update
                // pass, and EditorSlowUpdate ones in the SlowUpdate pass, all against game time,
                // unlike MEC, which gives each of these segments its own timeframe.
                bool mine = r.Segment == segment
                    || (segment == Segment.Update && (r.Segment == Segment.RealtimeUpdate || r.Segment == Segment.EditorUpdate || r.Segment == Segment.ManualTimeframe))
                    || (segment == Segment.SlowUpdate && r.Segment == Segment.EditorSlowUpdate);
                if (!mine || r.Killed || r.Paused || r.LastFrame >= Time.frameCount)
                {
                    continue;
                }
                if (r.WaitFor.IsValid)
                {
                    if (IsRunning(r.WaitFor))
                    {
                        continue;
                    }
                }
                else if (r.ResumeAt > Time.time)
                {
                    continue;
                }
                Step(r);
            }
        }

        // ---- waiting ----

        public static float WaitForSeconds(float waitTime)
        {
            if (float.IsNaN(waitTime))
            {
                waitTime = 0f;
            }
            return LocalTime + waitTime;
        }

        /// <summary>Yield the result to pause until the other coroutine ends (at once if it is not running).</summary>
        public static float WaitUntilDone(CoroutineHandle otherCoroutine)
        {
            if (!IsRunning(otherCoroutine))
            {
                return 0f;
            }
            pendingWait = otherCoroutine;
            hasPendingWait = true;
            return float.NaN;
        }

        // ---- control ----

        public static bool IsRunning(CoroutineHandle handle)
        {
            Routine r;
            return handle.IsValid && byId.TryGetValue(handle.Id, out r) && !r.Killed;
        }

        public static int KillCoroutines(CoroutineHandle handle)
        {
            Routine r;
            if (!handle.IsValid || !byId.TryGetValue(handle.Id, out r))
            {
                return 0;
            }
            Remove(r);
            return 1;
        }

        public static int KillCoroutines(string tag)
        {
            int n = 0;
            foreach (Routine r in routines.ToArray())
            {
                if (r.Tag == tag)
                {
                    Remove(r);
                    n++;
                }
            }
            return n;
        }

        public static CoroutineHandle CallDelayed(float delay, Action action)
        {
            return action == null ? default(CoroutineHandle) : RunCoroutine(Delayed(delay, action));
        }

        private static IEnumerator<float> Delayed(float delay, Action action)
        {
            yield return WaitForSeconds(delay);
            action();
        }

        internal static void ResetAll()
        {
            routines.Clear();
            byId.Clear();
            hasPendingWait = false;
            current = null;
            lastSlowUpdate = double.NegativeInfinity;
        }
    }
}
