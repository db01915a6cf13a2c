// Stand-in for Unity's UnityEngine.ResourceManagement.AsyncOperations: handles of loads that the stand-in completes at once.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None = 0, Succeeded = 1, Failed = 2 }

    /// <summary>A finished load: its result is there from the start, and Completed handlers run as they are added.</summary>
    public struct AsyncOperationHandle<TObject>
    {
        private readonly Box box;

        private sealed class Box
        {
            public TObject Result;
            public AsyncOperationStatus Status;
            public Exception Error;
        }

        internal AsyncOperationHandle(TObject result, AsyncOperationStatus status, Exception error)
        {
            box = new Box { Result = result, Status = status, Error = error };
        }

        public TObject Result => box != null ? box.Result : default;
        public AsyncOperationStatus Status => box != null ? box.Status : AsyncOperationStatus.None;

        public TObject WaitForCompletion() => Result;

        /// <summary>The load is already over, so a handler added here runs at once, as Unity runs it for a finished operation.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { if (box != null) value?.Invoke(this); }
            remove { }
        }
    }
}
