// Stands in for the phone's main thread: one looper thread whose queue runs all app code, and the watch that tells when the app is idle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace ObviLin.Device
{
    /// <summary>
    /// The UI thread. Work posted from any thread (RunOnUiThread, View.Post, MainThread, await
    /// continuations through this SynchronizationContext) runs on it in order.
    /// </summary>
    sealed class UiThread : SynchronizationContext
    {
        readonly object gate = new object();
        readonly Queue<Action> queue = new Queue<Action>();
        readonly Thread thread;
        bool running;
        int operations;
        long lastActivity = Environment.TickCount64;

        /// <summary>An exception the app did not catch on the UI thread (Android would crash).</summary>
        public Action<Exception> Crashed { get; set; } = e => { };

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            Enqueue(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => { d(state); return 0; });
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public void Enqueue(Action action)
        {
            lock (gate)
            {
                queue.Enqueue(action);
                lastActivity = Environment.TickCount64;
                Monitor.PulseAll(gate);
            }
        }

        // An async void method started on this thread (a click handler, a page's load) counts
        // until it ends, that is until the replies it awaits have been handled here.
        public override void OperationStarted()
        {
            Interlocked.Increment(ref operations);
            Touch();
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            Touch();
        }

        /// <summary>Marks that something happened off the queue (a server call started or ended).</summary>
        public void Touch()
        {
            lock (gate)
            {
                lastActivity = Environment.TickCount64;
            }
        }

        bool quit;

        /// <summary>Stops the thread after the work queued so far; later work is never run.</summary>
        public void Quit()
        {
            Enqueue(() => quit = true);
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (!quit)
            {
                Action action;
                lock (gate)
                {
                    while (queue.Count == 0)
                    {
                        Monitor.Wait(gate);
                    }
                    action = queue.Dequeue();
                    running = true;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Crashed(e);
                }
                finally
                {
                    lock (gate)
                    {
                        running = false;
                        lastActivity = Environment.TickCount64;
                    }
                }
            }
        }

        /// <summary>Runs the function on the UI thread and waits for it; its exception comes back to the caller.</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsCurrent)
            {
                return function();
            }
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                try
                {
                    done.SetResult(function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            try
            {
                return done.Task.GetAwaiter().GetResult();
            }
            catch (AggregateException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Waits until the app is idle: the queue empty and not running, no server call in flight,
        /// no async void method of the app still going, no work waiting in the thread pool, and
        /// nothing of that for quietMs. False on timeout.
        /// </summary>
        public bool WaitIdle(int timeoutMs, int quietMs = 120)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                lock (gate)
                {
                    bool busy = running || queue.Count > 0 || HttpWatch.InFlight > 0 || Volatile.Read(ref operations) > 0 || ThreadPool.PendingWorkItemCount > 0;
                    if (busy)
                    {
                        lastActivity = Environment.TickCount64;
                    }
                    else if (Environment.TickCount64 - lastActivity >= quietMs)
                    {
                        return true;
                    }
                }
                Thread.Sleep(5);
            }
            return false;
        }
    }

    /// <summary>
    /// Counts the HttpClient requests in flight, from the events of the handler's
    /// "HttpHandlerDiagnosticListener" (HttpRequestOut Start and Stop).
    /// </summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int inFlight;
        static HttpWatch instance;

        public static int InFlight => Volatile.Read(ref inFlight);

        public static Action Changed { get; set; } = () => { };

        public static void Install()
        {
            if (instance != null)
            {
                return;
            }
            instance = new HttpWatch();
            DiagnosticListener.AllListeners.Subscribe(instance);
        }

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
            }
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
            {
                Interlocked.Increment(ref inFlight);
                Changed();
            }
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
            {
                Interlocked.Decrement(ref inFlight);
                Changed();
            }
        }

        void IObserver<DiagnosticListener>.OnCompleted()
        {
        }

        void IObserver<DiagnosticListener>.OnError(Exception error)
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnCompleted()
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnError(Exception error)
        {
        }
    }
}
