// Stand-in for Android's main (UI) thread: one thread working through a queue, with a
// SynchronizationContext so that the app's awaits come back to it, as they do on a device.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace AndroidHost
{
    public static class MainThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread thread;

        /// <summary>Exceptions that escaped the app's code on the main thread.</summary>
        public static readonly List<Exception> Faults = new List<Exception>();

        /// <summary>How many pieces of work the main thread has run.</summary>
        public static int Done { get { return done; } }
        static int done;

        public static bool IsCurrent { get { return Thread.CurrentThread == thread; } }

        public static void Start()
        {
            lock (queue)
            {
                if (thread != null)
                    return;
                thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                thread.Start();
            }
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new Context());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    Interlocked.Increment(ref done);
                }
                catch (Exception e)
                {
                    lock (Faults)
                        Faults.Add(e);
                    Console.WriteLine("[fault] " + e);
                }
            }
        }

        public static void Post(Action action)
        {
            queue.Add(action);
        }

        /// <summary>Runs the function on the main thread and returns its result.</summary>
        public static T Invoke<T>(Func<T> function)
        {
            if (IsCurrent)
                return function();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = function(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public static void Invoke(Action action)
        {
            Invoke<object>(() => { action(); return null; });
        }

        class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Add(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                Invoke(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }
}
