// Stand-in of the device: the phone's main thread, a looper with its own SynchronizationContext so
// that the app's async continuations resume on it as on a phone.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn
{
    public static partial class Device
    {
        private static Thread _mainThread;
        private static readonly object QueueLock = new object();
        private static readonly SortedDictionary<(long Due, long Seq), Action> Queue = new SortedDictionary<(long, long), Action>();
        private static long _seq;
        private static bool _busy;
        private static long _lastActivity;                 // Stopwatch ms when the last action finished
        private static readonly Stack<long> AsyncOperations = new Stack<long>();   // start times of async void methods begun on the main thread, not finished
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>True on the phone's main (UI) thread.</summary>
        public static bool IsMainThread => _mainThread != null && Thread.CurrentThread == _mainThread;

        /// <summary>Runs the action on the main thread, after what is queued already.</summary>
        public static void Post(Action action) => PostDelayed(action, 0);

        /// <summary>Runs the action on the main thread after the delay.</summary>
        public static void PostDelayed(Action action, long delayMillis)
        {
            if (action is null) return;
            StartLooper();
            lock (QueueLock)
            {
                Queue.Add((Clock.ElapsedMilliseconds + Math.Max(0, delayMillis), _seq++), action);
                Monitor.PulseAll(QueueLock);
            }
        }

        /// <summary>Runs the action on the main thread now and waits for it; inline when already there. Exceptions reach the caller.</summary>
        public static void RunOnMain(Action action) => RunOnMain<object>(() => { action(); return null; });

        public static T RunOnMain<T>(Func<T> func)
        {
            if (IsMainThread) return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits until the main thread has had nothing to do for settleMs (nothing due, nothing running,
        /// and no async work the main thread started still in flight), or until timeoutMs.
        /// Async work counts for 2 s after it started (a long poll or a retry loop does not hold every command up).
        /// </summary>
        public static void WaitIdle(int settleMs = 150, int timeoutMs = 10000)
        {
            if (_mainThread is null || IsMainThread) return;
            var deadline = Clock.ElapsedMilliseconds + timeoutMs;
            while (Clock.ElapsedMilliseconds < deadline)
            {
                long now = Clock.ElapsedMilliseconds;
                bool idle;
                lock (QueueLock)
                {
                    bool due = Queue.Count > 0 && Queue.Keys.First().Due <= now + settleMs;
                    long quiet = now - _lastActivity;
                    bool asyncPending;
                    lock (AsyncOperations) asyncPending = AsyncOperations.Count > 0 && now - AsyncOperations.Peek() < 2000;
                    idle = !_busy && !due && !asyncPending && quiet >= settleMs;
                }
                if (idle) return;
                Thread.Sleep(10);
            }
        }

        private static void StartLooper()
        {
            if (_mainThread != null) return;
            lock (QueueLock)
            {
                if (_mainThread != null) return;
                var thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                _mainThread = thread;
                thread.Start();
            }
        }

        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            while (true)
            {
                Action action;
                lock (QueueLock)
                {
                    while (true)
                    {
                        if (Queue.Count > 0)
                        {
                            var first = Queue.First();
                            long wait = first.Key.Due - Clock.ElapsedMilliseconds;
                            if (wait <= 0)
                            {
                                Queue.Remove(first.Key);
                                action = first.Value;
                                _busy = true;
                                break;
                            }
                            Monitor.Wait(QueueLock, (int)Math.Min(wait, int.MaxValue));
                        }
                        else
                        {
                            Monitor.Wait(QueueLock);
                        }
                    }
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    ReportCrash(e);
                }
                finally
                {
                    lock (QueueLock)
                    {
                        _busy = false;
                        _lastActivity = Clock.ElapsedMilliseconds;
                    }
                }
            }
        }

        /// <summary>An exception the app let escape: reported as "crash: type: message at first app frame"; the device goes on.</summary>
        public static void ReportCrash(Exception e)
        {
            if (e is AggregateException agg && agg.InnerExceptions.Count == 1) e = agg.InnerException;
            Report("crash", $"{e.GetType().FullName}: {e.Message}{FirstAppFrame(e)}");
        }

        /// <summary>True when the exception went through the app's own code (a fault of the app, not of the device input).</summary>
        public static bool ThrownByApp(Exception e) => FirstAppFrame(e).Length > 0;

        private static string FirstAppFrame(Exception e)
        {
            if (App is null) return string.Empty;
            for (var ex = e; ex != null; ex = ex.InnerException)
            {
                foreach (var frame in new StackTrace(ex, true).GetFrames())
                {
                    var method = frame.GetMethod();
                    var type = method?.DeclaringType;
                    if (type is null || type.Assembly != App) continue;
                    // lambdas and async state machines (Pilot.X+<>c+<<Method>b__1_0>d.MoveNext): the declaring
                    // class and the method they were written in
                    var written = System.Text.RegularExpressions.Regex.Match(type.FullName + "." + method.Name, @"<(\w+)>");
                    string name = written.Success ? written.Groups[1].Value : method.Name;
                    while (type.Name.StartsWith("<", StringComparison.Ordinal) && type.DeclaringType != null) type = type.DeclaringType;
                    string where = frame.GetFileName() is string file && frame.GetFileLineNumber() > 0
                        ? $" ({System.IO.Path.GetFileName(file)}:{frame.GetFileLineNumber()})"
                        : string.Empty;
                    return $" at {type.Name}.{name}{where}";
                }
            }
            return string.Empty;
        }

        /// <summary>Posts continuations to the main looper; counts the app's async void methods in flight.</summary>
        private sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => RunOnMain(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
            // Which operation completed is not known: the newest start is dropped, so one that never ends stops counting once newer ones finish.
            public override void OperationStarted() { lock (AsyncOperations) AsyncOperations.Push(Clock.ElapsedMilliseconds); }
            public override void OperationCompleted() { lock (AsyncOperations) if (AsyncOperations.Count > 0) AsyncOperations.Pop(); }
        }
    }
}
