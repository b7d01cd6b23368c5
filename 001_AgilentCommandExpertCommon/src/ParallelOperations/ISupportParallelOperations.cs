using System;
using System.Collections.Generic;

namespace Agilent.CommandExpert.Common.ParallelOperations
{
    /// <summary>
    /// Contract for a cancellable background operation that reports progress, completion and
    /// failure through events.
    /// </summary>
    public interface ISupportParallelOperations
    {
        /// <summary>
        /// Cancels the process.
        /// </summary>
        /// <param name="value">Determines whether cancel flag is on or off.</param>
        bool CancelFlag { get; set; }

        /// <summary>
        /// Occurs when Operation is cancelled.
        /// </summary>
        event EventHandler OperationCancelled;

        /// <summary>
        /// Indicates whether the operation can be canceled.
        /// </summary>
        bool CanCancel { get; }

        /// <summary>
        /// Occurs when CanCancel property value is changed during the operation.
        /// </summary>
        event EventHandler OperationCanCancelChanged;

        /// <summary>
        /// Gets the description of the operation.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets a value indicating whether thread is in the middle of running an operation.
        /// </summary>
        bool IsBusy { get; set; }

        /// <summary>
        /// Gets a value indicating whether the operation is completed.
        /// The operation is completed when total is equal to progress value.
        /// </summary>
        bool IsComplete { get; set; }

        /// <summary>
        /// Occurs when progress of operation is complete.
        /// </summary>
        event EventHandler OperationComplete;

        /// <summary>
        /// Gets the user friendly message of the last operation.
        /// </summary>
        string LastMessage { get; }

        /// <summary>
        /// Occurs when progress is reported.
        /// </summary>
        event EventHandler<ParallelOperationProgressEventArgs> OperationProgress;

        /// <summary>
        /// The progress through operation.
        /// </summary>
        int Progress { get; }

        /// <summary>
        /// Occurs when progress becomes indefinite.
        /// </summary>
        event EventHandler OperationIndefiniteProgressChanged;

        /// <summary>
        /// Gets a value indicating whether progress is indefinite.
        /// </summary>
        bool IndefiniteProgress { get; }

        /// <summary>
        /// Gets the exception thrown by the operation, if any.
        /// </summary>
        Exception OperationException { get; }

        /// <summary>
        /// Starts a parallel operation on the IPT or InterfaceHandler.
        /// </summary>
        /// <param name="methodName">The name of the method calling it in the IPT or InterfaceHandler.</param>
        /// <param name="parameters">Any parameters being passed to the method.</param>
        void Start(string methodName, List<object> parameters);
    }
}
