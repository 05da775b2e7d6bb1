// Stand-in for the phone's main thread: one thread that runs what is posted to it, in order, with a
// synchronization context, so that awaits in the app come back to it as they do on a phone.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Galdelin.Host
{
    public class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread _thread;

        public UiThread()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        /// <summary>Exceptions that escaped the app's code on this thread, as a phone would crash on them.</summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        /// <summary>Runs the action on this thread and waits for it; its exception is thrown here.</summary>
        public void Invoke(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
                throw error;
        }

        public T Invoke<T>(Func<T> func)
        {
            T result = default;
            Invoke(() => { result = func(); });
            return result;
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"error: {e}");
                    lock (Errors)
                        Errors.Add(e);
                }
            }
        }
    }
}
