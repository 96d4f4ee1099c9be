using System;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// Completion holder for the Begin/End pattern. Complete is called once by the producer and End
    /// once by the consumer.
    /// </summary>
    public sealed class AsyncResult<T> : IAsyncResult
    {
        private readonly object _SyncRoot = new object();
        private readonly AsyncCallback _Callback;
        private bool _IsEnded;
        private ManualResetEvent _AsyncWaitHandle;

        public AsyncResult(AsyncCallback fnCallback, object objAsyncState)
        {
            _Callback = fnCallback;
            AsyncState = objAsyncState;
        }
        
        #region IAsyncResult

        public bool IsCompleted { get; private set; }
        
        public bool CompletedSynchronously { get; private set; }

        public object AsyncState { get; }

        /// <summary>
        /// Creates a ManualResetEvent if one is not already instantiated, 
        /// keeps the knowledge of whether we are done, 
        /// and returns that to clients waiting on us.
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                // Created lazily. It starts signaled when completion already happened, so a late
                // waiter never blocks.
                if (null == _AsyncWaitHandle)
                {
                    lock (_SyncRoot)
                    {
                        // Re-checked under the same lock Complete uses. The handle is either
                        // created already signaled or later Set by Complete.
                        if (null == _AsyncWaitHandle)
                        {
                            _AsyncWaitHandle = new ManualResetEvent(IsCompleted);
                        }
                    }
                }

                return _AsyncWaitHandle;
            }
        }

        #endregion

        public T Result { get; private set; }

        public Exception Exception { get; private set; }

        public void Complete(T objResult, bool bCompletedSynchronously = false)
        {
            //// Update state
            Complete(objResult, null, bCompletedSynchronously);      
        }

        public void Complete(Exception objException, bool bCompletedSynchronously = false)
        {
            Complete(default(T), objException, bCompletedSynchronously);
        }

        private void Complete(T objResult, Exception objException, bool bCompletedSynchronously)
        {
            // A second Complete throws, whether with a result or an exception.
            if (IsCompleted)
            {
                throw new InvalidOperationException("Complete was already called");
            }

            //// Update state
            Result = objResult;
            Exception = objException;

            CompletedSynchronously = bCompletedSynchronously;

            if (bCompletedSynchronously)
            {
                // A synchronous completion requires that no wait handle was requested. By this
                // point Result and Exception are already assigned.
                if (null != _AsyncWaitHandle)
                {
                    throw new InvalidOperationException("No AsyncWaitHandle should be created for a synchronous AsyncResult");
                }
                IsCompleted = true;
            }
            else
            {
                //// Wait till any possible external party is releasing the lock
                //// Notify waiting thread
                lock (_SyncRoot)
                {
                    // Set inside the lock, paired with the getter's lock, so a handle created
                    // concurrently cannot miss the signal.
                    IsCompleted = true;
                    _AsyncWaitHandle?.Set();
                }
            }

            //// Notify caller
            _Callback?.Invoke(this);
        }

        public static T End(IAsyncResult objResult)
        {
            if (null == objResult)
            {
                throw new ArgumentNullException(nameof(objResult));
            }

            // Any other IAsyncResult, including AsyncResult with a different T, throws
            // InvalidCastException.
            var objResultEx = (AsyncResult<T>)objResult;
            if (objResultEx._IsEnded)
            {
                throw new InvalidOperationException("End was already called");
            }

            // End may be called only once per result.
            objResultEx._IsEnded = true;

            // Wait for operation to complete, then return result or throw exception

            if (!objResultEx.IsCompleted)
            {
                //// Otherwise wait
                objResultEx.AsyncWaitHandle.WaitOne();
            }

            // The handle is disposed once End passes this point, so it must not be waited on
            // afterwards. Disposing under Complete's lock waits for its Set to finish first.
            lock (objResultEx._SyncRoot)
            {
                objResultEx._AsyncWaitHandle?.Dispose();
            }

            if (null != objResultEx.Exception)
            {
                // Rethrowing with throw resets the stored exception's stack trace to this point.
                throw objResultEx.Exception;
            }

            return objResultEx.Result;
        }
    }
}
