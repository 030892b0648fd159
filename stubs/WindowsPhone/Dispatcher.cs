// Stand-in for Silverlight's UI thread (System.Windows.Threading): one work queue and its timers, run by the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Windows.Threading
{
    public sealed partial class DispatcherOperation
    {
        internal DispatcherOperation(Action work) { Work = work; App = Application.Current; }
        internal Action Work { get; private set; }
        /// <summary>The app that queued it (work left over from an ended app is dropped).</summary>
        internal Application App { get; private set; }
    }

    public sealed partial class Dispatcher
    {
        /// <summary>The one UI thread's dispatcher.</summary>
        internal static readonly Dispatcher UI = new Dispatcher();

        internal readonly Queue<DispatcherOperation> Queue = new Queue<DispatcherOperation>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        public DispatcherOperation BeginInvoke(Action a)
        {
            var op = new DispatcherOperation(a);
            lock (Queue) Queue.Enqueue(op);
            return op;
        }

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            return BeginInvoke(() => d.DynamicInvoke(args));
        }

        /// <summary>Takes the next queued work item, if any (the runner calls it on the UI thread).</summary>
        internal bool TryTake(out DispatcherOperation op)
        {
            lock (Queue) return Queue.TryDequeue(out op);
        }

        /// <summary>Runs the work queued so far and the timers that are due; false when there was nothing to do.</summary>
        internal bool RunPending()
        {
            int n;
            lock (Queue) n = Queue.Count;
            bool ran = false;
            DispatcherOperation op;
            while (n-- > 0 && TryTake(out op))
            {
                ran = true;
                if (op.App == Application.Current) Run(op.Work);
            }
            List<DispatcherTimer> due;
            lock (Queue) due = Timers.Where(t => t.Due <= DateTime.UtcNow).ToList();
            foreach (var t in due)
                if (t.IsEnabled)
                {
                    ran = true;
                    Run(t.RaiseTick);
                }
            return ran;
        }

        /// <summary>Runs UI work; an exception escaping it raises Application.UnhandledException and, unhandled, ends the app.</summary>
        internal static void Run(Action work)
        {
            var app = Application.Current;
            if (app == null || app.IsTerminated) return;
            try { work(); }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                if (!app.RaiseUnhandledException(e)) app.Terminate(e);
            }
        }

        /// <summary>Drops all queued work and timers (the app ended).</summary>
        internal void Reset()
        {
            lock (Queue)
            {
                Queue.Clear();
                foreach (var t in Timers) t.IsEnabled = false;
                Timers.Clear();
            }
        }
    }

    public partial class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; internal set; }
        public event EventHandler Tick;

        /// <summary>When the next tick is due (set by Start, moved on by each tick).</summary>
        internal DateTime Due;

        public void Start()
        {
            Due = DateTime.UtcNow + Interval;
            if (IsEnabled) return;
            IsEnabled = true;
            lock (Dispatcher.UI.Queue) Dispatcher.UI.Timers.Add(this);
        }

        public void Stop()
        {
            if (!IsEnabled) return;
            IsEnabled = false;
            lock (Dispatcher.UI.Queue) Dispatcher.UI.Timers.Remove(this);
        }

        /// <summary>Raises Tick once and schedules the next one (the runner calls it when Due has passed).</summary>
        internal void RaiseTick()
        {
            Due = DateTime.UtcNow + Interval;
            var tick = Tick;
            if (tick != null) tick(this, EventArgs.Empty);
        }
    }
}
