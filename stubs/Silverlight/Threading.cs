// Stand-in for the Silverlight 5 runtime: the UI thread's dispatcher and its timer. One queue per UI
// thread, installed as that thread's SynchronizationContext, so that WebClient completions come back on
// the UI thread as in Silverlight.
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        [ThreadStatic]
        private static Dispatcher current;

        private readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        private Dispatcher()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
        }

        /// <summary>The dispatcher of the calling thread, made on first use.</summary>
        internal static Dispatcher Current
        {
            get { return current ?? (current = new Dispatcher()); }
        }

        public void BeginInvoke(Action a)
        {
            lock (queue)
            {
                queue.Enqueue(a);
                Monitor.Pulse(queue);
            }
        }

        /// <summary>
        /// Runs queued calls and due timer ticks on this thread until done() holds (true) or the
        /// timeout passes (false).
        /// </summary>
        internal bool RunUntil(Func<bool> done, TimeSpan timeout)
        {
            DateTime deadline = DateTime.UtcNow + timeout;
            while (!done())
            {
                DateTime now = DateTime.UtcNow;
                if (now >= deadline)
                {
                    return false;
                }
                DispatcherTimer due = Timers.FirstOrDefault(t => t.Due <= now);
                if (due != null)
                {
                    due.Due = now + due.Interval;
                    Invoke(due.RaiseTick);
                    continue;
                }
                Action next = null;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        // Short waits, so that a condition set by another thread is seen soon.
                        Monitor.Wait(queue, 20);
                    }
                    if (queue.Count > 0)
                    {
                        next = queue.Dequeue();
                    }
                }
                if (next != null)
                {
                    Invoke(next);
                }
            }
            return true;
        }

        private static void Invoke(Action a)
        {
            try
            {
                a();
            }
            catch (Exception) when (Application.Current != null)
            {
                Application.Current.RaiseUnhandledException();
            }
        }

        private sealed class DispatcherSynchronizationContext : SynchronizationContext
        {
            private readonly Dispatcher dispatcher;

            internal DispatcherSynchronizationContext(Dispatcher dispatcher)
            {
                this.dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                dispatcher.BeginInvoke(() => d(state));
            }
        }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher dispatcher = Dispatcher.Current;

        internal DateTime Due;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            if (!dispatcher.Timers.Contains(this))
            {
                dispatcher.Timers.Add(this);
            }
        }

        public void Stop()
        {
            dispatcher.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
