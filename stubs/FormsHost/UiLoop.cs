// The host's UI thread: one thread that runs posted work in order, with a SynchronizationContext so
// that the app's awaits and async void handlers continue on it, as on the phone's main thread.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace FormsHost
{
    public sealed class UiLoop : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state, bool quiet)> queue = new BlockingCollection<(SendOrPostCallback, object, bool)>();
        readonly Thread thread;
        readonly Stopwatch clock = Stopwatch.StartNew();
        long lastActivity;
        int pending;
        int operations;

        /// <summary>
        /// Raised on the UI thread after each piece of work has run.
        /// </summary>
        public event Action AfterWork;

        /// <summary>
        /// Raised with an exception a piece of work threw (an async void handler's failure lands here).
        /// </summary>
        public event Action<Exception> Failed;

        public UiLoop()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "FormsHost UI" };
            thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == thread;

        /// <summary>
        /// Async void methods started on this loop that have not finished yet.
        /// </summary>
        public int Operations => Volatile.Read(ref operations);

        public override void Post(SendOrPostCallback d, object state) => Enqueue(d, state, false);

        void Enqueue(SendOrPostCallback d, object state, bool quiet)
        {
            Interlocked.Increment(ref pending);
            if (!quiet)
                Touch();
            try
            {
                queue.Add((d, state, quiet));
            }
            catch (InvalidOperationException)
            {
                // The loop has stopped (the app has ended): late work is dropped.
                Interlocked.Decrement(ref pending);
            }
        }

        /// <summary>
        /// Posts a timer's tick: it does not count as activity by itself, so a ticking timer does not
        /// keep the app from settling (what the tick starts does count).
        /// </summary>
        public void PostTick(Action action) => Enqueue(_ => action(), null, true);

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread)
            {
                d(state);
                return;
            }
            if (queue.IsAddingCompleted)
                throw new InvalidOperationException("The app's UI loop has stopped.");
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            Touch();
        }

        public void Invoke(Action action) => Send(_ => action(), null);

        public T Invoke<T>(Func<T> func)
        {
            T result = default;
            Send(_ => result = func(), null);
            return result;
        }

        void Touch() => Interlocked.Exchange(ref lastActivity, clock.ElapsedMilliseconds);

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state, quiet) in queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    Failed?.Invoke(ex);
                }
                try
                {
                    AfterWork?.Invoke();
                }
                catch (Exception ex)
                {
                    Failed?.Invoke(ex);
                }
                if (!quiet)
                    Touch();
                Interlocked.Decrement(ref pending);
            }
        }

        /// <summary>
        /// Waits until the app has settled: nothing queued, no async void handler running, nothing
        /// busy and nothing done for quietMs; or, when a handler keeps waiting (a timer loop, a slow
        /// server), until nothing has been done for idleMs (busyIdleMs while busy says so). Gives up
        /// after maxMs.
        /// </summary>
        public bool WaitIdle(int quietMs = 150, int idleMs = 4000, int busyIdleMs = 15000, int maxMs = 120000, Func<bool> busy = null)
        {
            var start = clock.ElapsedMilliseconds;
            while (true)
            {
                var now = clock.ElapsedMilliseconds;
                var quiet = now - Interlocked.Read(ref lastActivity);
                bool empty = Volatile.Read(ref pending) == 0;
                bool isBusy = busy != null && busy();
                if (empty && quiet >= quietMs)
                {
                    if (isBusy ? quiet >= busyIdleMs : (Operations <= 0 || quiet >= idleMs))
                        return true;
                }
                if (now - start >= maxMs)
                    return false;
                Thread.Sleep(20);
            }
        }

        public void Stop() => queue.CompleteAdding();
    }
}
