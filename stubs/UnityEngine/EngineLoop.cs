// Stand-in for Unity's player loop, which the engine runs by itself and which is not a Unity API:
// the host (example/ or a test) calls EngineLoop.Run to play frames. A frame resumes every
// coroutine whose wait is over (null: the next frame; a web request: when done; WaitForSeconds:
// when that time has passed on the clock). Left out: Update, LateUpdate, rendering and fixed steps.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        internal static double Now { get { return clock.Elapsed.TotalSeconds; } }

        private static bool Pending { get { return routines.Exists(r => r.Alive); } }

        // Runs frames for at most maxSeconds; with untilIdle, stops as soon as no coroutine is pending.
        // Answers whether nothing is pending at the end.
        public static bool Run(double maxSeconds, bool untilIdle = true)
        {
            double end = Now + maxSeconds;
            do
            {
                routines.RemoveAll(r => !r.Alive);
                foreach (Coroutine routine in routines.ToArray())
                {
                    if (routine.Alive && routine.CanResume && !routine.Step())
                    {
                        routines.Remove(routine);
                    }
                }
                if (untilIdle && !Pending)
                {
                    return true;
                }
                Thread.Sleep(5);
            } while (Now < end);
            return !Pending;
        }
    }
}
