// Stand-in helper (no Unity counterpart): the vendor SDKs answer asynchronously, on a later frame.
// This queue runs their callbacks at the start of a frame (EngineLoop.BeforeFrame). An exception in
// a callback is reported like one from game code. Run may be called from any thread. EngineLoop.Reset (frame count going back) drops
// what was queued before it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityStandIn
{
    internal static class Deferred
    {
        private static readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();
        private static int lastFrameCount;

        static Deferred()
        {
            EngineLoop.BeforeFrame += Tick;
        }

        // Runs action in the frame after the current one (frames = 1), or that many frames later.
        public static void Run(Action action, int frames = 1)
        {
            lock (queue)
            {
                DropIfReset();
                queue.Add(new KeyValuePair<int, Action>(Time.frameCount + Math.Max(1, frames), action));
            }
        }

        private static void Tick()
        {
            int frame = Time.frameCount + 1;
            List<KeyValuePair<int, Action>> due;
            lock (queue)
            {
                DropIfReset();
                due = queue.FindAll(e => e.Key <= frame);
                queue.RemoveAll(e => e.Key <= frame);
            }
            foreach (KeyValuePair<int, Action> entry in due)
            {
                try
                {
                    entry.Value();
                }
                catch (Exception e)
                {
                    EngineLoop.ReportException(e, null);
                }
            }
        }

        private static void DropIfReset()
        {
            if (Time.frameCount < lastFrameCount)
            {
                queue.Clear();
            }
            lastFrameCount = Time.frameCount;
        }
    }
}
