#region

using System;

#endregion

namespace Agilent.CommandExpert.Common.Services
{
    /// <summary>
    ///     The event arguments associated with asking the user a question.
    /// </summary>
    public class AskQuestionCustomEventArgs : EventArgs
    {
        /// <summary>
        ///     Event args.
        /// </summary>
        /// <param name="message">The question.</param>
        /// <param name="details">Further details.</param>
        /// <param name="answers">The possible answers.</param>
        /// <param name="defaultAnswer">The default answer.</param>
        public AskQuestionCustomEventArgs(string message, string details, string[] answers, string defaultAnswer)
        {
            Message = message;
            Details = details;
            // The array reference itself is kept, not a copy. DefaultAnswer is not checked against
            // it.
            Answers = answers;
            DefaultAnswer = defaultAnswer;
            // Answer starts as null, and whoever handles the event sets it. If it is still null
            // afterwards, no answer was chosen.
            Answer = null;
        }

        public string Message { get; private set; }

        public string Details { get; private set; }

        public string[] Answers { get; private set; }

        public string DefaultAnswer { get; private set; }

        public string Answer { get; set; }
    }
}
