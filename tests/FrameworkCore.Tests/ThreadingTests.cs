/*
 * Tests for the threading helpers. AsyncResult<T> is an IAsyncResult that is completed once with a
 * value or an exception, and ended once. TaskEx turns events into tasks, wraps work in Begin/End
 * pairs, tracks tasks passed to GoOn so that WaitAll can wait for them, and unwraps task
 * exceptions so the original exception type is thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.FrameworkCore.Threading;
using Xunit;

namespace Torritix.Obviria.FrameworkCore.Tests
{
    public class AsyncResultTests
    {
        [Fact]
        public void End_WaitsForTheResultOfAnotherThread()
        {
            var objCallbackDone = new ManualResetEventSlim();
            // The callback and state given at construction are used once Complete runs on a
            // thread-pool thread after a short delay.
            var objResult = new AsyncResult<int>(result => objCallbackDone.Set(), "state");

            ThreadPool.QueueUserWorkItem(state => { Thread.Sleep(50); objResult.Complete(42); });

            // End blocks until Complete runs, then returns 42. Ending a second time, or completing
            // again, throws InvalidOperationException.
            Assert.Equal(42, AsyncResult<int>.End(objResult));
            Assert.True(objCallbackDone.Wait(5000));
            Assert.Equal("state", objResult.AsyncState);
            Assert.False(objResult.CompletedSynchronously);
            Assert.Throws<InvalidOperationException>(() => AsyncResult<int>.End(objResult));
            Assert.Throws<InvalidOperationException>(() => objResult.Complete(43));
        }

        [Fact]
        public void End_RethrowsTheExceptionAndRefusesForeignResults()
        {
            var objResult = new AsyncResult<int>(null, null);
            // Completing with an exception and the synchronous flag sets CompletedSynchronously,
            // and End rethrows that exception's own type.
            objResult.Complete(new TimeoutException(), true);

            Assert.True(objResult.CompletedSynchronously);
            Assert.Throws<TimeoutException>(() => AsyncResult<int>.End(objResult));
            Assert.Throws<ArgumentNullException>(() => AsyncResult<int>.End(null));
            // End checks the type argument, so ending an AsyncResult<int> as an
            // AsyncResult<string> throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => AsyncResult<string>.End(new AsyncResult<int>(null, null)));

            var objWaited = new AsyncResult<int>(null, null);
            // Before completion the wait handle is unset. After the handle has been read,
            // Complete(1, true) throws InvalidOperationException.
            Assert.False(objWaited.AsyncWaitHandle.WaitOne(0));
            Assert.Throws<InvalidOperationException>(() => objWaited.Complete(1, true));
        }
    }

    public class TaskExTests
    {
        /// <summary>
        /// Private events let the test raise them directly. The test then checks that FromEvent
        /// removed its handler by seeing the event become null.
        /// </summary>
        private event EventHandler<UnhandledExceptionEventArgs> Raised;

        private event EventHandler Plain;

        [Fact]
        public async Task FromEvent_CompletesWithTheEventArgsAndUnsubscribes()
        {
            // FromEvent subscribes through the add lambda and stays incomplete until the event
            // fires. It then completes with that event's args and unsubscribes.
            Task<UnhandledExceptionEventArgs> objTask = TaskEx.FromEvent<UnhandledExceptionEventArgs>(h => Raised += h, h => Raised -= h);
            Assert.False(objTask.IsCompleted);
            var objArgs = new UnhandledExceptionEventArgs("x", false);

            Raised(this, objArgs);

            Assert.Same(objArgs, await objTask);
            Assert.Null(Raised);

            // For a non-generic delegate type, the first lambda converts the helper's handler into
            // an EventHandler.
            Task<EventArgs> objPlain = TaskEx.FromEvent<EventHandler, EventArgs>(h => (s, e) => h(s, e), h => Plain += h, h => Plain -= h);
            Plain(this, EventArgs.Empty);
            Assert.Same(EventArgs.Empty, await objPlain);
            Assert.Null(Plain);

            // This task is attached to a plain EventHandler event, so the EventArgs it receives
            // cannot be cast to UnhandledExceptionEventArgs, and the task faults with
            // InvalidCastException.
            Task<UnhandledExceptionEventArgs> objWrongType = TaskEx.FromEvent<UnhandledExceptionEventArgs>(h => Plain += h, h => Plain -= h);
            Plain(this, EventArgs.Empty);
            await Assert.ThrowsAsync<InvalidCastException>(() => objWrongType);
        }

        [Fact]
        public void BeginEnd_ReturnTheResultOrTheActualException()
        {
            var objCallbackDone = new ManualResetEventSlim();
            // Begin runs the function with state 21, End returns 21 * 2 = 42, and the callback is
            // invoked as well.
            IAsyncResult objResult = TaskEx.Begin(state => (int)state * 2, result => objCallbackDone.Set(), 21);

            Assert.Equal(42, TaskEx.End<int>(objResult));
            Assert.True(objCallbackDone.Wait(5000));

            IAsyncResult objFailed = TaskEx.Begin(state => throw new TimeoutException(), null, null);
            // End throws the function's own TimeoutException rather than a wrapper.
            Assert.Throws<TimeoutException>(() => TaskEx.End(objFailed));
        }

        [Fact]
        public void WaitAll_WaitsForEveryGoOnTask()
        {
            var objGate = new TaskCompletionSource<bool>();
            bool bDone = false;
            // The first task waits for the gate, then sleeps before setting bDone, so WaitAll must
            // wait for it. The faulted second task must not make WaitAll throw.
            TaskEx.GoOn(objGate.Task.ContinueWith(task => { Thread.Sleep(50); bDone = true; }));
            TaskEx.GoOn(Task.Run(() => throw new InvalidOperationException()));

            objGate.SetResult(true);
            TaskEx.WaitAll();

            Assert.True(bDone);
        }

        [Fact]
        public async Task AsCancellable_GivesUpAfterTheGracePeriod()
        {
            using (var objCancel = new CancellationTokenSource())
            {
                // A task that is already completed or faulted passes through AsCancellable with
                // its result or its exception.
                Assert.Equal(3, await Task.FromResult(3).AsCancellable(objCancel.Token, TimeSpan.FromSeconds(5)));
                await Assert.ThrowsAsync<TimeoutException>(() => Task.FromException(new TimeoutException()).AsCancellable(objCancel.Token, TimeSpan.FromSeconds(5)));

                var objStuck = new TaskCompletionSource<int>();
                // After cancellation the stuck task gets a 50 ms grace period, and then the
                // wrapper ends with OperationCanceledException.
                Task<int> objCancellable = objStuck.Task.AsCancellable(objCancel.Token, TimeSpan.FromMilliseconds(50));
                objCancel.Cancel();

                await Assert.ThrowsAsync<OperationCanceledException>(() => objCancellable);
                // The abandoned task is left to WaitAll; completing it lets WaitAll return again.
                objStuck.SetResult(0);
            }
        }

        [Fact]
        public void WaitSimple_ThrowsTheActualException()
        {
            // WaitSimple and GetSimpleResult throw the task's own exception type rather than
            // AggregateException. A cancelled task gives OperationCanceledException, with or
            // without a timeout.
            Assert.Throws<TimeoutException>(() => Task.Run(() => throw new TimeoutException()).WaitSimple());
            Assert.Throws<OperationCanceledException>(() => TaskEx.CancelledTask.WaitSimple());
            Assert.Throws<OperationCanceledException>(() => Task.FromCanceled(new CancellationToken(true)).WaitSimple(1000));
            Assert.Throws<TimeoutException>(() => Task.FromException<int>(new TimeoutException()).GetSimpleResult());
            Assert.Equal(5, Task.FromResult(5).GetSimpleResult());
            TaskEx.CompletedTask.WaitSimple();
        }
    }
}
