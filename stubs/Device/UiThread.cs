// Stand-in for the phone's main (UI) thread and its looper: one thread that runs posted work and
// timers in order, with a SynchronizationContext so every await in the app comes back to it.
using System.Diagnostics;

namespace StubDevice
{
    sealed class UiThread : SynchronizationContext, IDisposable
    {
        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly List<(long due, TimeSpan interval, Func<bool> callback)> timers = new List<(long, TimeSpan, Func<bool>)>();
        readonly Thread thread;
        readonly Action<Exception> onError;
        readonly Action afterWork;
        bool stopping, running;
        int operations;
        long lastActivity = Stopwatch.GetTimestamp();

        public UiThread(Action<Exception> onError, Action afterWork)
        {
            this.onError = onError;
            this.afterWork = afterWork;
            thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        /// <summary>async void methods still running (OperationStarted/OperationCompleted).</summary>
        public int Operations => Volatile.Read(ref operations);

        /// <summary>Nothing queued and nothing running, and quiet for at least the given time.</summary>
        public bool IsQuiet(TimeSpan settle)
        {
            lock (gate)
                return queue.Count == 0 && !running && Stopwatch.GetElapsedTime(Volatile.Read(ref lastActivity)) >= settle;
        }

        public void Touch() => Volatile.Write(ref lastActivity, Stopwatch.GetTimestamp());

        /// <summary>
        /// The base Post queues to the thread pool; this one queues to this single thread, so
        /// awaits resume here in order.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        /// <summary>
        /// The base Send runs the callback on the caller's thread; this one runs it on the UI
        /// thread, blocks until it ends and rethrows its exception.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        /// <summary>
        /// The base class returns a new plain context here; this returns the same instance.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// The base OperationStarted and OperationCompleted do nothing; these keep the Operations
        /// count and refresh the activity time IsQuiet checks.
        /// </summary>
        public override void OperationStarted() { Interlocked.Increment(ref operations); Touch(); }

        public override void OperationCompleted() { Interlocked.Decrement(ref operations); Touch(); }

        public void Enqueue(Action action)
        {
            lock (gate)
            {
                if (stopping) return;
                queue.Enqueue(action);
                Touch();
                Monitor.Pulse(gate);
            }
        }

        /// <summary>Runs f on the UI thread and waits for it; its exception is rethrown here.</summary>
        public T Invoke<T>(Func<T> f)
        {
            if (IsCurrent) return f();
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Enqueue(() =>
            {
                try { result = f(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            while (!done.Wait(100))
                lock (gate) if (stopping) throw new ObjectDisposedException("UI thread");
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>Device.StartTimer: calls back on this thread every interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate)
            {
                timers.Add((Stopwatch.GetTimestamp() + Ticks(interval), interval, callback));
                Monitor.Pulse(gate);
            }
        }

        static long Ticks(TimeSpan t) => (long)(t.TotalSeconds * Stopwatch.Frequency);

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action action;
                lock (gate)
                {
                    while (true)
                    {
                        if (stopping) return;
                        long now = Stopwatch.GetTimestamp();
                        for (int i = 0; i < timers.Count; i++)
                        {
                            var timer = timers[i];
                            if (timer.due > now) continue;
                            timers.RemoveAt(i--);
                            queue.Enqueue(() =>
                            {
                                if (timer.callback())
                                    lock (gate) timers.Add((Stopwatch.GetTimestamp() + Ticks(timer.interval), timer.interval, timer.callback));
                            });
                        }
                        if (queue.Count > 0) break;
                        long next = timers.Count == 0 ? long.MaxValue : timers.Min(t => t.due);
                        int wait = next == long.MaxValue ? Timeout.Infinite
                            : (int)Math.Clamp((next - now) * 1000 / Stopwatch.Frequency + 1, 1, int.MaxValue);
                        Monitor.Wait(gate, wait);
                    }
                    action = queue.Dequeue();
                    running = true;
                }
                try { action(); }
                catch (Exception e) { onError(e); }
                try { afterWork(); }
                catch (Exception e) { onError(e); }
                lock (gate) running = false;
                Touch();
            }
        }

        public void Dispose()
        {
            lock (gate)
            {
                stopping = true;
                queue.Clear();
                timers.Clear();
                Monitor.PulseAll(gate);
            }
            if (!IsCurrent) thread.Join(5000);
        }
    }
}
