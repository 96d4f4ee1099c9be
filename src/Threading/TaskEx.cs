using System;
using System.Linq;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// Provides support methods of System.Threading.Tasks.Task.
    /// </summary>
    public static class TaskEx
    {
        /// <summary>
        /// Starts signalled so WaitAll returns at once while no GoOn task is pending; GoOn resets
        /// it when the count rises from zero.
        /// </summary>
        private static readonly System.Threading.ManualResetEvent _AllCompleteEvent = new System.Threading.ManualResetEvent(true);
        /// <summary>
        /// Number of GoOn tasks not yet finished; changed only through Interlocked so the zero
        /// crossings stay exact.
        /// </summary>
        private static int _RunningTaskCount;

        #region Completed task

        private static Task _CompletedTask;

        /// <summary>
        /// Gets the simple task that is completed with no further processing.
        /// </summary>
        public static Task CompletedTask
        {
            get
            {
                // The check is not locked, so two threads on first use can each create a task;
                // both are already complete, so either one serves callers.
                if (_CompletedTask == null)
                {
                    _CompletedTask = new Task(() => { });
                    _CompletedTask.RunSynchronously();
                }
                return _CompletedTask;
            }
        }

        #endregion Completed task

        #region Cancelled task

        private static Task _CancelledTask;

        /// <summary>
        /// Gets the task that is faulted with operation cancelled.
        /// </summary>
        public static Task CancelledTask
        {
            get
            {
                if (_CancelledTask == null)
                {
                    // Running synchronously on the calling thread leaves this task Faulted with
                    // the exception rather than Canceled, because the exception is not tied to a
                    // token.
                    _CancelledTask = new Task(() => { throw new OperationCanceledException(); });
                    _CancelledTask.RunSynchronously();
                }
                return _CancelledTask;
            }
        }

        #endregion

        #region Task from event

        /// <summary>
        /// Convert an event to an awaitable task.
        /// </summary>
        /// <typeparam name="THandler">The type of event handler to add or remove.</typeparam>
        /// <typeparam name="TArgs">The type of event argument to handler.</typeparam>
        /// <param name="fnConvert">The method to convert the specified event handle to an event handle that supports task completion.</param>
        /// <param name="fnAddHander">The method to add specified event handle to the event as an awaitable task source.</param>
        /// <param name="fnRemoveHandler">The method to remove specified event handle from the task source event.</param>
        /// <returns>The task that support event awaiting.</returns>
        public static async Task<TArgs> FromEvent<THandler, TArgs>(Func<EventHandler<TArgs>, THandler> fnConvert, Action<THandler> fnAddHander, Action<THandler> fnRemoveHandler)
        {
            var objCompletion = new TaskCompletionSource<TArgs>();
            // The wrapper from fnConvert must invoke the given handler, otherwise the task below
            // never completes.
            THandler fnHandler = fnConvert((lsender, le) =>
            {
                try
                {
                    objCompletion.TrySetResult(le);
                }
                catch (Exception exc)
                {
                    objCompletion.TrySetException(exc);
                }
            });
            fnAddHander(fnHandler);
            // Removal happens only after the event fires; if it never fires the handler stays
            // attached and the method never returns.
            await objCompletion.Task;
            fnRemoveHandler(fnHandler);
            return objCompletion.Task.Result;
        }

        /// <summary>
        /// Convert an event to an awaitable task.
        /// </summary>
        /// <typeparam name="TArgs">The type of event argument to handler.</typeparam>
        /// <param name="fnAddHander">The method to add specified event handle to the event as an awaitable task source.</param>
        /// <param name="fnRemoveHandler">The method to remove specified event handle from the task source event.</param>
        /// <returns>The task that support event awaiting.</returns>
        public static async Task<TArgs> FromEvent<TArgs>(Action<EventHandler> fnAddHander, Action<EventHandler> fnRemoveHandler)
            where TArgs : EventArgs
        {
            var objCompletion = new TaskCompletionSource<TArgs>();
            EventHandler fnHandler = (lsender, le) =>
            {
                try
                {
                    // A cast failure is caught here and faults the task instead of throwing back
                    // into the code that raised the event.
                    objCompletion.TrySetResult((TArgs)le);
                }
                catch (Exception exc)
                {
                    objCompletion.TrySetException(exc);
                }
            };
            fnAddHander(fnHandler);
            await objCompletion.Task;
            fnRemoveHandler(fnHandler);
            return objCompletion.Task.Result;
        }

        /// <summary>
        /// Convert an event to an awaitable task.
        /// </summary>
        /// <typeparam name="TArgs">The type of event argument to handler.</typeparam>
        /// <param name="fnAddHander">The method to add specified event handle to the event as an awaitable task source.</param>
        /// <param name="fnRemoveHandler">The method to remove specified event handle from the task source event.</param>
        /// <returns>The task that support event awaiting.</returns>
        public static async Task<TArgs> FromEvent<TArgs>(Action<EventHandler<TArgs>> fnAddHander, Action<EventHandler<TArgs>> fnRemoveHandler)
            where TArgs : EventArgs
        {
            var objCompletion = new TaskCompletionSource<TArgs>();
            EventHandler<TArgs> fnHandler = (lsender, le) =>
            {
                try
                {
                    objCompletion.TrySetResult(le);
                }
                catch (Exception exc)
                {
                    objCompletion.TrySetException(exc);
                }
            };
            fnAddHander(fnHandler);
            await objCompletion.Task;
            fnRemoveHandler(fnHandler);
            return objCompletion.Task.Result;
        }

        #endregion Task from event

        #region Asynchronous programming model support

        /// <summary>
        /// Begins an asynchronous operation.
        /// </summary>
        /// <param name="fnAction">Target method.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="state">A user-provided object that distinguishes this specific asynchronous request from other requests.</param>
        /// <returns>A System.IAsyncResult that represents the asynchronous operation, which could still be pending.</returns>
        public static IAsyncResult Begin(Action<object> fnAction, AsyncCallback callback, object state)
        {
            var objTask = Task.Factory.StartNew(fnAction, state);
            if (callback != null)
            {
                // The callback receives the started task itself, so End can cast its IAsyncResult
                // back to Task.
                objTask.ContinueWith(task => callback(objTask));
            }
            return objTask;
        }

        /// <summary>
        /// Begins an asynchronous operation.
        /// </summary>
        /// <typeparam name="T">The type of the return of the target method to access.</typeparam>
        /// <param name="fnAction">Target method.</param>
        /// <param name="callback">The method to be called when the asynchronous operation is completed.</param>
        /// <param name="state">A user-provided object that distinguishes this specific asynchronous request from other requests.</param>
        /// <returns>A System.IAsyncResult that represents the asynchronous operation, which could still be pending.</returns>
        public static IAsyncResult Begin<T>(Func<object, T> fnAction, AsyncCallback callback, object state)
        {
            var objTask = Task.Factory.StartNew(fnAction, state);
            if (callback != null)
            {
                objTask.ContinueWith(task => callback(objTask));
            }
            return objTask;
        }

        /// <summary>
        /// Ends a pending asynchronous operation.
        /// </summary>
        /// <param name="result">The reference to the pending asynchronous operation to end.</param>
        public static void End(IAsyncResult result)
        {
            // Rethrows the task's own first inner exception rather than an AggregateException.
            WaitSimple((Task)result);
        }

        /// <summary>
        /// Ends a pending asynchronous operation.
        /// </summary>
        /// <typeparam name="T">The type of the return of the target method to access.</typeparam>
        /// <param name="result">The reference to the pending asynchronous operation to end.</param>
        public static T End<T>(IAsyncResult result)
        {
            // Throws InvalidCastException unless result came from Begin<T> with the same T.
            return GetSimpleResult<T>((Task<T>)result);
        }

        #endregion Asynchronous programming model support

        #region Re-entrancy asynchronous programming

        /// <summary>
        /// Start a task that will be excuted eventually. This method is designed for exiting UI thread applications. You must call TaskEx.WaitAll before existing UI thread context to ensure all asynchronous operations have completed.
        /// </summary>
        /// <param name="objTask">The task to be executed eventually.</param>
        public static void GoOn(Task objTask)
        {
            // Only the transition from zero to one resets the event, so WaitAll blocks until the
            // matching decrement back to zero. Each count change and its Reset or Set happen under
            // one lock, so a late Set cannot follow a new task's Reset.
            lock (_AllCompleteEvent)
            {
                if (System.Threading.Interlocked.Increment(ref _RunningTaskCount) == 1)
                {
                    _AllCompleteEvent.Reset();
                }
            }

            // Runs whether the task succeeds, faults or is cancelled, so every increment is always
            // paired with a decrement.
            objTask.ContinueWith(task =>
                {
                    lock (_AllCompleteEvent)
                    {
                        if (System.Threading.Interlocked.Decrement(ref _RunningTaskCount) == 0)
                        {
                            _AllCompleteEvent.Set();
                        }
                    }
                }, TaskContinuationOptions.ExecuteSynchronously);
            // Reading the exception of a faulted task marks it observed.
            objTask.ContinueWith(task => { _ = task.Exception; }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Wait until all go-on tasks are completed. This method block the calling thread until all queued tasks are completed.
        /// </summary>
        public static void WaitAll()
        {
            _AllCompleteEvent.WaitOne();
        }

        #endregion Re-entrancy asynchronous programming

        #region Cancellation asynchronous programming

        /// <summary>
        /// Provides task do not support cancellation with cancellation wrapper. This extension method automatically return after the grace period expired.
        /// </summary>
        /// <param name="objTask">The task to be executed eventually.</param>
        /// <param name="sCancellationToken">The token to notify for requests of cancellation.</param>
        /// <param name="sGracePeriod">The naximum duration to wait after cancellation is requested.</param>
        public static async Task AsCancellable(this Task objTask, System.Threading.CancellationToken sCancellationToken, TimeSpan sGracePeriod)
        {
            // Completed only after cancellation is requested and the grace period has then
            // elapsed; until then only objTask can win the race.
            var objGraceCompletion = new TaskCompletionSource<bool>();
            // Disposing the registration on exit stops a later cancellation from starting a grace
            // timer for a task already finished.
            using (sCancellationToken.Register(
                completion => Task.Delay(sGracePeriod).ContinueWith(task => ((TaskCompletionSource<bool>)completion).TrySetResult(true)), objGraceCompletion))
            {
                // ConfigureAwait(false) keeps the continuation off the caller's context, so a
                // blocking wait on it there cannot deadlock.
                var objActualTask = await Task.WhenAny(objTask, objGraceCompletion.Task).ConfigureAwait(false);
                if (objTask != objActualTask)
                {
                    // The abandoned task is handed to GoOn so that WaitAll still waits for it
                    // after the caller has moved on.
                    GoOn(objTask);
                    throw new OperationCanceledException(sCancellationToken);
                }
            }

            // Rethrows the error of the task that finished inside the grace period.
            await objTask;
        }

        /// <summary>
        /// Provides task do not support cancellation with cancellation wrapper. This extension method automatically return after the grace period expired.
        /// </summary>
        /// <param name="objTask">The task to be executed eventually.</param>
        /// <param name="sCancellationToken">The token to notify for requests of cancellation.</param>
        /// <param name="sGracePeriod">The naximum duration to wait after cancellation is requested.</param>
        public static async Task<T> AsCancellable<T>(this Task<T> objTask, System.Threading.CancellationToken sCancellationToken, TimeSpan sGracePeriod)
        {
            var objGraceCompletion = new TaskCompletionSource<bool>();
            using (sCancellationToken.Register(
                completion => Task.Delay(sGracePeriod).ContinueWith(task => ((TaskCompletionSource<bool>)completion).TrySetResult(true)), objGraceCompletion))
            {
                var objActualTask = await Task.WhenAny(objTask, objGraceCompletion.Task).ConfigureAwait(false);
                if (objTask != objActualTask)
                {
                    GoOn(objTask);
                    throw new OperationCanceledException(sCancellationToken);
                }
            }

            // Returns the result or rethrows the error of the task that finished inside the grace
            // period.
            return await objTask;
        }

        #endregion Cancellation asynchronous programming

        #region Wait simple

        /// <summary>
        /// Waits for task to complete excution. Unlike Task.Wait, this extension methodsimply throw the actual exception when the task has failed.
        /// </summary>
        /// <param name="objTask">The task to wait for its completion.</param>
        public static void WaitSimple(this Task objTask)
        {
            // All overloads funnel through the private helper, which waits on a continuation
            // rather than on the task itself.
            WaitSimple(objTask, task => task.Wait());
        }



        /// <summary>
        /// Waits for task to complete excution. Unlike Task.Wait, this extension methodsimply throw the actual exception when the task has failed.
        /// </summary>
        /// <param name="objTask">The task to wait for its completion.</param>
        /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
        public static void WaitSimple(this Task objTask, System.Threading.CancellationToken cancellationToken)
        {
            WaitSimple(objTask, task => task.Wait(cancellationToken));
        }

        /// <summary>
        /// Waits for task to complete excution. Unlike Task.Wait, this extension methodsimply throw the actual exception when the task has failed.
        /// </summary>
        /// <param name="objTask">The task to wait for its completion.</param>
        /// <param name="timeout">The time span to wait.</param>
        public static void WaitSimple(this Task objTask, TimeSpan timeout)
        {
            WaitSimple(objTask, task => task.Wait(timeout));
        }

        /// <summary>
        /// Waits for task to complete excution. Unlike Task.Wait, this extension methodsimply throw the actual exception when the task has failed.
        /// </summary>
        /// <param name="objTask">The task to wait for its completion.</param>
        /// <param name="millisecondsTimeout">The number of milliseconds to wait.</param>
        public static void WaitSimple(this Task objTask, int millisecondsTimeout)
        {
            WaitSimple(objTask, task => task.Wait(millisecondsTimeout));
        }

        /// <summary>
        /// Waits for task to complete excution. Unlike Task.Wait, this extension methodsimply throw the actual exception when the task has failed.
        /// </summary>
        /// <param name="objTask">The task to wait for its completion.</param>
        /// <param name="millisecondsTimeout">The number of milliseconds to wait.</param>
        /// <param name="cancellationToken">A cancellation token to observe while waiting for the task to complete.</param>
        public static void WaitSimple(this Task objTask, int millisecondsTimeout, System.Threading.CancellationToken cancellationToken)
        {
            WaitSimple(objTask, task => task.Wait(millisecondsTimeout, cancellationToken));
        }

        /// <summary>
        /// Gets the result value of this task simply. Unlike Task.Result, this extension methodsimply throw the actual exception when the task has failed.
        /// </summary>
        /// <typeparam name="T">The type of the result produced by this task.</typeparam>
        /// <param name="objTask">The task to wait its completion.</param>
        /// <returns>The return value of this task.</returns>
        public static T GetSimpleResult<T>(this Task<T> objTask)
        {
            T varResult = default(T);
            Exception exception = null;
            // A continuation never faults from the antecedent's outcome, so Wait here cannot
            // throw; the outcome is copied into locals and handled below.
            objTask.ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    // Flatten unwraps nested AggregateExceptions, so the first real exception is
                    // rethrown; any further exceptions are dropped.
                    exception = task.Exception.Flatten().InnerException;
                }
                else if (task.IsCanceled)
                {
                    exception = new OperationCanceledException();
                }
                else
                {
                    varResult = task.Result;
                }
            }, TaskContinuationOptions.ExecuteSynchronously).Wait();
            if (exception != null)
            {
                // Throwing the stored exception restarts its stack trace at this line.
                throw exception;
            }
            return varResult;
        }



        /// <summary>
        /// The waiting delegate gets the continuation, so timeouts and cancellation apply to it; if
        /// the wait times out, exception is still null and the method returns silently.
        /// </summary>
        private static void WaitSimple(this Task objTask, Action<Task> fnWait)
        {
            Exception exception = null;
            Task objExceptionTask = objTask.ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    exception = task.Exception.Flatten().InnerException;
                }
                else if (task.IsCanceled)
                {
                    exception = new OperationCanceledException();
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
            fnWait(objExceptionTask);
            if (exception != null)
            {
                throw exception;
            }
        }



        #endregion Wait simple
    }
}
