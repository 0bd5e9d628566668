// The stand-in device's UI thread: one looper thread with a SynchronizationContext, so `await` in
// the app's handlers comes back to it, and posted work runs in order, as on Android's main thread.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace StandIn
{
    public sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int busy;

        public Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>True while nothing is queued or running.</summary>
        public bool Idle => queue.Count == 0 && Volatile.Read(ref busy) == 0;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref busy);
                try { action(); }
                catch (Exception e) { Device.Crash(e); }
                finally { Interlocked.Decrement(ref busy); }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public void Post(Action action) => queue.Add(action);

        /// <summary>Runs at once on the UI thread, or posts from any other thread.</summary>
        public void RunOrPost(Action action)
        {
            if (IsCurrent) action(); else Post(action);
        }

        /// <summary>Runs on the UI thread and waits for it; an exception there is the app's crash.</summary>
        public void Invoke(Action action)
        {
            if (IsCurrent) { action(); return; }
            using var done = new ManualResetEventSlim();
            Post(() => { try { action(); } finally { done.Set(); } });
            done.Wait();
        }
    }
}
