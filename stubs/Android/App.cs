// Stand-in for Android.App and Android.OS (Mono.Android) on a machine without Android: an activity's
// lifecycle, the application context, and the main thread's message loop.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.Content;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application
    {
        public static Context Context { get; internal set; }
    }

    /// <summary>
    /// The launcher moves an activity through its lifecycle on the main thread.
    /// </summary>
    public class Activity : Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        internal void Launch()
        {
            OnCreate(null);
            OnStart();
            OnResume();
        }

        internal void Leave()
        {
            OnPause();
            OnStop();
        }

        internal void Return()
        {
            OnRestart();
            OnStart();
            OnResume();
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    /// <summary>
    /// The main (UI) thread: one loop that runs what is posted to it, in order. It is the thread's
    /// SynchronizationContext, so awaits begun on it come back to it. An exception that escapes a
    /// posted action ends the program, as it ends the app on Android.
    /// </summary>
    public sealed class Looper : SynchronizationContext
    {
        private readonly BlockingCollection<Action> mQueue = new BlockingCollection<Action>();
        private readonly Thread mThread;

        public static Looper MainLooper { get; } = new Looper();

        private Looper()
        {
            mThread = new Thread(Loop) { IsBackground = true, Name = "main" };
            mThread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == mThread;

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (Action action in mQueue.GetConsumingEnumerable())
            {
                action();
            }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            mQueue.Add(() => d(state));
        }

        /// <summary>
        /// Runs the action on the loop and waits for it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrentThread)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(s =>
                {
                    try
                    {
                        d(s);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                }, state);
                done.Wait();
            }
            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Calls back on the loop after each interval until the callback returns false; the next
        /// interval starts when a call has run.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(s =>
            {
                if (callback())
                {
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    timer.Dispose();
                }
            }, null), null, interval, Timeout.InfiniteTimeSpan);
        }
    }
}
