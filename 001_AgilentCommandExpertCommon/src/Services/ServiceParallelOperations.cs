using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.CommandExpert.Common.ParallelOperations;
using System.Threading;
using System.ComponentModel;

namespace Agilent.CommandExpert.Common.Services
{
  /// <summary>
  /// This service class is used to manage background, asynchronous, parallel operations.
  /// </summary>
  public class ServiceParallelOperations
  {

    #region Helper Classes

    /// <summary>
    /// This class is used to pass arguments to the threaded background worker in a general manner.
    /// </summary>
    private class OperationArguments
    {
      /// <summary>
      /// Bundles everything the background thread needs into one object, because RunWorkerAsync
      /// accepts only a single argument.
      /// </summary>
      public OperationArguments(ISupportParallelOperations context, string methodName, List<object> parameters)
      {
        _context = context;
        _methodName = methodName;
        _parameters = parameters;
      }

      public ISupportParallelOperations _context;
      public string _methodName;
      public List<object> _parameters;
    }

    #endregion // Helper Classes

    #region Public Methods

    /// <summary>
    /// This is used to differentiate cancelling an "already busy" operation
    /// before launching.  Use CancelAndWait to singularly cancel and wait for
    /// waittime (ms).
    /// </summary>
    /// <param name="context">The operation object to cancel.</param>
    public static void Cancel(ISupportParallelOperations context)
    {
      // Unlike CancelAndWait, a null context is treated as a caller error here.
      if (context == null)
        throw new ArgumentNullException(@"context");

      // Setting the flag on an idle context is skipped, because Start clears it anyway.
      if (!context.IsBusy)
        return;

      // This only requests cancellation. The running operation has to observe CancelFlag and clear
      // IsBusy itself.
      context.CancelFlag = true;
    }

    /// <summary>
    /// This method checks for an ongoing operation and cancels it then waits for
    /// the IsBusy flag to be turned off or false.
    /// </summary>
    /// <param name="context">The operation object to cancel.</param>
    /// <param name="waitTimeMS">A length of time to wait for the IsBusy flag to reset.</param>
    /// <returns>Returns true if the operation was cancelled and false if no longer making a difference.</returns>
    /// <remarks>
    /// If the operation was already complete, true is returned.
    /// </remarks>
    public static bool CancelAndWait(ISupportParallelOperations context, int waitTimeMS)
    {
      // A missing context counts as nothing left to cancel.
      if (context == null)
        return true;

      if (!context.IsBusy)
        return true;

      // Polls about every millisecond, adding the nominal 1 ms per pass. For example, a wait of
      // 500 gives up after roughly 500 polls. Actual elapsed time can be longer because Sleep
      // usually lasts more than 1 ms. A wait of 0 or less still checks once and sleeps once.
      context.CancelFlag = true;
      double sleepMS = 1.0;
      TimeSpan timespan = TimeSpan.FromMilliseconds(sleepMS);
      double total = 0.0;
      do
      {
        if (!context.IsBusy)
          return true;
        Thread.Sleep(timespan);
        total += sleepMS;
      } while (total < waitTimeMS);

      // The operation is still busy after the wait has run out. The cancel flag stays set.
      return false;
    }

    /// <summary>
    /// This method is used to launch a new operation on its own thread allowing the internal,
    /// encapsulating library to (1) consume parallel operations and (2) pass that
    /// context back to an external entity periodically using the protected OnUpdateProgress
    /// method and model to describe status.  The window that is external to the library can
    /// monitor the progress of the algorithm by tracking the OnUpdateProgress(ProgressEventArgs)
    /// event.
    /// </summary>
    /// <param name="context">The object to launch as a background thread.</param>
    /// <param name="methodName">The method to call from within the object.</param>
    /// <param name="parameters">An optional collection of 0 or more parameters to pass to the called method.</param>
    public static void Start(ISupportParallelOperations context, string methodName, List<object> parameters)
    {
      if (context == null)
        throw new ArgumentNullException(@"context");

      // Is an operation running?
      if (context.IsBusy)
      {
        // Yes -- bail -- use Busy when using the Start method -- it will validate if busy.
        return;
      }

      // The flags are set on the calling thread before the worker starts, so a second Start that
      // arrives immediately sees IsBusy and returns.
      context.IsBusy = true;
      context.IsComplete = false;
      context.CancelFlag = false;

      // Create a new background worker.
      using (BackgroundWorker worker = new BackgroundWorker())
      {
        // Listen to when the thread is called up.
        worker.DoWork += new DoWorkEventHandler(worker_DoWork);

        // Launch the thread passing the context.
        worker.RunWorkerAsync(new OperationArguments(context, methodName, parameters));
      }
    }

    /// <summary>
    /// This method is the implementation and support operations related to monitoring
    /// a background thread operation and retaining its state during progress monitoring.
    /// </summary>
    /// <param name="sender">The BackgroundWorker (object instance) that called this method.</param>
    /// <param name="e">The arguments passed to the background thread.  In this case, an
    /// implementation of ISupportParallelOperations coming from the caller of Start(ISupportParallelOperations).</param>
    private static void worker_DoWork(object sender, DoWorkEventArgs e)
    {
      // Returns silently if the argument has the wrong type, which leaves IsBusy true.
      OperationArguments args = e.Argument as OperationArguments;
      if (args == null)
        return;

      // Any exception is swallowed; IsBusy is cleared so that a later Start can run the operation
      // again.
      try
      {
        // Lowers the priority so long operations compete less with the interface thread. This
        // affects the pooled thread that runs the work.
        Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
        args._context.Start(args._methodName, args._parameters);
      }
      catch (Exception)
      {
        // NOTE: Catching the exception ensures the application does not croak at
        // this point.  The UpdateProgress method of the ISupportParallelOperations
        // implementation (context) may throw an exception back from the monitoring
        // application.  
        args._context.IsBusy = false;
      }
    }
    
    #endregion    // Public Methods

  }
}
