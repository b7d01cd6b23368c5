#region

using System;

#endregion

namespace Agilent.CommandExpert.Common.Services
{
    /// <summary>
    ///     The event arguments of a notification message.
    /// </summary>
    public class NotifyMessageEventArgs : EventArgs
    {
        /// <summary>
        ///     Event args.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="details">Further details, or null.</param>
        public NotifyMessageEventArgs(string message, string details)
        {
            Message = message;
            Details = details;
        }

        public string Message { get; private set; }

        public string Details { get; private set; }
    }
}
