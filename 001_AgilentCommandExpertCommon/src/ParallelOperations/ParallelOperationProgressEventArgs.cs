using System;

namespace Agilent.CommandExpert.Common.ParallelOperations
{
    /// <summary>
    /// The event arguments of ISupportParallelOperations.OperationProgress.
    /// </summary>
    public class ParallelOperationProgressEventArgs : EventArgs
    {
    }
}
