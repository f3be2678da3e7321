/*
 * Part of the phone stand-in: the one main (UI) thread of the phone. Everything that
 * BeginInvokeOnMainThread, StartTimer, the animation ticker, RxApp.MainThreadScheduler and awaits
 * on the main thread post runs here, one item at a time, in order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace GarreTro.Host
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly HashSet<Timer> timers = new HashSet<Timer>();
        readonly Action<Exception> onError;
        readonly Thread thread;

        public MainLoop(Action<Exception> onError)
        {
            this.onError = onError;
            thread = new Thread(Run) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public void Post(Action action) => queue.Add(action);

        /// <summary>
        /// Runs the action on the main thread and waits for it; its exception is rethrown here.
        /// </summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        /// <summary>
        /// Calls the callback on the main thread after each interval for as long as it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    Forget(timer);
            }), null, Timeout.Infinite, Timeout.Infinite);
            lock (timers)
                timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        void Forget(Timer timer)
        {
            lock (timers)
                timers.Remove(timer);
            timer.Dispose();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    onError(e);
                }
            }
        }
    }
}
