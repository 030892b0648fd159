// Stand-in for Silverlight's UI thread (System.Windows.Threading): one work queue and its timers, run by the device.
using System;
using System.Collections.Generic;

namespace System.Windows.Threading
{
    public sealed partial class DispatcherOperation
    {
        internal DispatcherOperation(Action work) { Work = work; }
        internal Action Work { get; private set; }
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
    }

    public partial class DispatcherTimer
    {
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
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
