#region

using System;
using Agilent.CommandExpert.Common.ParallelOperations;

#endregion

namespace Agilent.CommandExpert.Common.Services
{
    /// <summary>
    ///     The event arguments associated with the ProgressEvent.
    /// </summary>
    public class PopupProgressEventArgs : EventArgs
    {
        /// <summary>
        ///     Event args.
        /// </summary>
        /// <param name="operation">The operation whose progress is shown.</param>
        /// <param name="autoClose">Whether the popup closes by itself.</param>
        public PopupProgressEventArgs(ISupportParallelOperations operation, bool autoClose)
        {
            // The operation is stored as given, with no null check.
            Operation = operation;
            // A false value leaves the popup open after the operation finishes.
            AutoClose = autoClose;
        }

        /// <summary>
        ///     The operation.
        /// </summary>
        public ISupportParallelOperations Operation { get; private set; }

        /// <summary>
        ///     Whether the popup closes by itself.
        /// </summary>
        public bool AutoClose { get; private set; }
    }
}
