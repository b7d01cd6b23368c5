#region

using System;

#endregion

namespace Agilent.CommandExpert.Common.Services
{
    /// <summary>
    ///     The event arguments associated with asking the user a question; the handler sets Result.
    /// </summary>
    public class AskQuestionEventArgs : EventArgs
    {
        /// <summary>
        ///     Event args.
        /// </summary>
        /// <param name="message">The question.</param>
        /// <param name="details">Further details.</param>
        public AskQuestionEventArgs(string message, string details)
        {
            Message = message;
            Details = details;
        }

        public string Message { get; private set; }

        public string Details { get; private set; }

        public QuestionResult Result { get; set; }
    }
}
