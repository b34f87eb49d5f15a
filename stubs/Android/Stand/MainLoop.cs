// Stand-in: the phone's main (UI) thread loop, which Android's Looper provides on a device.
// Not an Android API: the plumbing the Android stand-in (Handler, Forms.Init's platform
// services) and stubs/Phone share. Everything the app runs on the UI thread lands here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.Stand
{
    public static class MainLoop
    {
        class Item { public long Due; public long Seq; public Action Action; }

        static readonly object gate = new object();
        static readonly List<Item> queue = new List<Item>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static long seq;
        static long lastRun;

        /// <summary>The thread that runs the loop (the app's main thread).</summary>
        public static Thread Thread { get; private set; }

        public static bool IsMainThread => Thread == System.Threading.Thread.CurrentThread;

        /// <summary>Milliseconds since the loop's clock started.</summary>
        public static long Now => clock.ElapsedMilliseconds;

        /// <summary>Queues an action to run on the main thread after delayMs; safe from any thread.</summary>
        public static void Post(Action action, long delayMs = 0)
        {
            lock (gate)
            {
                queue.Add(new Item { Due = Now + Math.Max(0, delayMs), Seq = seq++, Action = action });
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Drops the pending runs of that action (Handler.RemoveCallbacks).</summary>
        public static void Cancel(Action action)
        {
            lock (gate) queue.RemoveAll(i => i.Action == action);
        }

        /// <summary>Runs the loop on the calling thread until the token is cancelled.</summary>
        public static void Run(CancellationToken token)
        {
            Thread = System.Threading.Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            while (!token.IsCancellationRequested)
            {
                Item next = null;
                lock (gate)
                {
                    Item first = null;
                    foreach (var i in queue)
                        if (first == null || i.Due < first.Due || (i.Due == first.Due && i.Seq < first.Seq))
                            first = i;
                    long now = Now;
                    if (first != null && first.Due <= now)
                    {
                        queue.Remove(first);
                        next = first;
                    }
                    else
                    {
                        int wait = first == null ? 50 : (int)Math.Min(50, first.Due - now);
                        Monitor.Wait(gate, Math.Max(1, wait));
                    }
                }
                if (next == null) continue;
                lastRun = Now;
                try { next.Action(); }
                catch (Exception e) { Crash?.Invoke(e); }
                lastRun = Now;
            }
        }

        /// <summary>An exception the app's code let escape on the main thread (Android's crash).</summary>
        public static event Action<Exception> Crash;

        /// <summary>True when nothing ran for quietMs and nothing is due within quietMs.</summary>
        public static bool IsIdle(long quietMs)
        {
            lock (gate)
            {
                long now = Now;
                if (now - lastRun < quietMs) return false;
                foreach (var i in queue) if (i.Due <= now + quietMs) return false;
                return true;
            }
        }

        /// <summary>Runs func on the main thread and waits for its result (from another thread).</summary>
        public static T Invoke<T>(Func<T> func)
        {
            if (IsMainThread) return func();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw error;
            return result;
        }

        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => MainLoop.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
