// Stand-in for BepInEx's ThreadingHelper (not the real loader): runs calls from other threads on the main thread in the next frame (UnityEngine.Host.RunOnMainThread).
using System;
using System.ComponentModel;
using System.Threading;
using UnityEngine;

namespace BepInEx
{
    public sealed class ThreadingHelper : MonoBehaviour
    {
        public static ThreadingHelper Instance { get; private set; }
        public static Thread MainThread { get; set; } = Thread.CurrentThread;
        public static ISynchronizeInvoke SynchronizingObject { get; } = new MainThreadInvoker();
        public static bool InvokeRequired => Thread.CurrentThread != MainThread;

        public static void Initialize(GameObject managerObject)
        {
            MainThread = Thread.CurrentThread;
            if (Instance == null) Instance = managerObject.AddComponent<ThreadingHelper>();
        }

        private void Update() => MainThread = Thread.CurrentThread;

        public sealed class MainThreadInvoker : ISynchronizeInvoke
        {
            public bool InvokeRequired => ThreadingHelper.InvokeRequired;

            public IAsyncResult BeginInvoke(Delegate method, object[] args)
            {
                var result = new QueuedCall();
                Host.RunOnMainThread(() => result.Run(method, args));
                return result;
            }

            public object EndInvoke(IAsyncResult result)
            {
                var call = (QueuedCall)result;
                if (!call.IsCompleted && !InvokeRequired)
                    throw new InvalidOperationException("EndInvoke on the main thread before the queued call ran (it runs in the next frame).");
                call.AsyncWaitHandle.WaitOne();
                if (call.Error != null) throw new System.Reflection.TargetInvocationException(call.Error);
                return call.Result;
            }

            public object Invoke(Delegate method, object[] args) => InvokeRequired ? EndInvoke(BeginInvoke(method, args)) : method.DynamicInvoke(args);
        }

        public sealed class QueuedCall : IAsyncResult
        {
            private readonly ManualResetEvent _done = new ManualResetEvent(false);
            public object Result { get; private set; }
            public Exception Error { get; private set; }
            public bool IsCompleted { get; private set; }
            public WaitHandle AsyncWaitHandle => _done;
            public object AsyncState => null;
            public bool CompletedSynchronously => false;

            public void Run(Delegate method, object[] args)
            {
                try { Result = method.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Error = e.InnerException ?? e;
                    BepInEx.Logging.Logger.LoaderSource.LogError($"Exception in a call run on the main thread: {Error}");
                }
                finally { IsCompleted = true; _done.Set(); }
            }
        }
    }
}
