/*
 * Tests ServiceParallelOperations against a fake operation that runs until its cancel flag is set.
 * Start marks the operation busy and runs its Start method on another thread; a second Start while
 * it is busy is ignored; CancelAndWait sets the cancel flag and waits for the busy flag to clear,
 * giving up after its timeout. A failed run must leave the operation startable again.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.CommandExpert.Common.ParallelOperations;
using Agilent.CommandExpert.Common.Services;
using Xunit;

namespace Tests.Common
{
    public class ServiceParallelOperationsTests
    {
        /// <summary>
        /// Fake operation: each Start counts a run and records the calling thread and the method
        /// name joined with the first parameter, then either throws or spins until cancelled.
        /// </summary>
        class Operation : ISupportParallelOperations
        {
            public readonly ManualResetEvent Started = new ManualResetEvent(false);
            public int Runs, ThreadId;
            public string Call;
            /// <summary>
            /// Volatile because these flags are written on the test thread and read on the worker
            /// thread, or the reverse.
            /// </summary>
            public volatile bool Busy, Cancel, Fail;
            public bool CancelFlag { get { return Cancel; } set { Cancel = value; } }
            public bool IsBusy { get { return Busy; } set { Busy = value; } }
            public bool IsComplete { get; set; }
            public bool CanCancel { get { return true; } }
            public string Description { get; set; }
            public string LastMessage { get { return null; } }
            public int Progress { get { return 0; } }
            public bool IndefiniteProgress { get { return false; } }
            public Exception OperationException { get { return null; } }
            public event EventHandler OperationCancelled { add { } remove { } }
            public event EventHandler OperationCanCancelChanged { add { } remove { } }
            public event EventHandler OperationComplete { add { } remove { } }
            public event EventHandler<ParallelOperationProgressEventArgs> OperationProgress { add { } remove { } }
            public event EventHandler OperationIndefiniteProgressChanged { add { } remove { } }

            public void Start(string methodName, List<object> parameters)
            {
                Runs++;
                ThreadId = Thread.CurrentThread.ManagedThreadId;
                Call = methodName + parameters[0];
                Started.Set();
                if (Fail)
                    throw new InvalidOperationException("failed");
                // Clearing Busy only after the loop ends is what lets CancelAndWait see the
                // operation finish.
                while (!Cancel)
                    Thread.Sleep(1);
                Busy = false;
            }
        }

        [Fact]
        public void StartRunsInBackgroundAndCancelAndWaitStopsIt()
        {
            var op = new Operation();
            // Cancelling an operation that is not busy leaves its cancel flag unset.
            ServiceParallelOperations.Cancel(op);
            Assert.False(op.CancelFlag);

            ServiceParallelOperations.Start(op, "Run", new List<object> { 7 });
            // Start has already set IsBusy before it returns, before the worker thread runs.
            Assert.True(op.IsBusy);
            Assert.True(op.Started.WaitOne(5000));
            // Started while still busy, this call is ignored: Call stays "Run7" and Runs stays 1.
            ServiceParallelOperations.Start(op, "Run", new List<object> { 8 });
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, op.ThreadId);
            Assert.Equal("Run7", op.Call);

            Assert.True(ServiceParallelOperations.CancelAndWait(op, 5000));
            Assert.False(op.IsBusy);
            Assert.Equal(1, op.Runs);
        }

        [Fact]
        public void FailedOperationCanBeStartedAgain()
        {
            var op = new Operation { Fail = true };
            ServiceParallelOperations.Start(op, "Run", new List<object> { 1 });
            // The fake throws before clearing Busy, so the service must clear IsBusy itself when
            // Start fails, or the second Start would be ignored.
            Assert.True(SpinWait.SpinUntil(() => op.Runs == 1 && !op.IsBusy, 5000));
            ServiceParallelOperations.Start(op, "Run", new List<object> { 2 });
            Assert.True(SpinWait.SpinUntil(() => op.Runs == 2, 5000));
        }

        [Fact]
        public void CancelAndWaitGivesUpWhenOperationStaysBusy()
        {
            var op = new Operation { Busy = true };
            // No worker runs, so Busy never clears; CancelAndWait still sets the flag, then
            // returns false after 20 ms.
            Assert.False(ServiceParallelOperations.CancelAndWait(op, 20));
            Assert.True(op.CancelFlag);
        }
    }
}
