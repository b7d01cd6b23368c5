using System.Linq;

namespace Agilent.CommandExpert.Common.Services
{
    /// <summary>
    /// The type of message, reserved for integration with Studio.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Information messages from stimulus (e.g. progress of the Automator). 
        /// </summary>
        Message,

        /// <summary>
        /// Warnings from stimulus. 
        /// </summary>
        Warning,

        /// <summary>
        /// Errors from stimulus, such as error parsing XML configuration. 
        /// </summary>
        Error
    }

    /// <summary>
    /// The user's reply to a Yes/No question dialog, reserved for integration with Studio.
    /// </summary>
    public enum QuestionResult
    {
        /// <summary>
        /// The result is not known.
        /// </summary>
        Unknown,

        /// <summary>
        /// If the type of dialog is a MessageBoxButtons.YesNo, the result will be either No or Yes.
        /// </summary>
        No,

        /// <summary>
        /// If the type of dialog is a MessageBoxButtons.YesNo, the result will be either No or Yes.
        /// </summary>
        Yes,

        /// <summary>
        /// If the type of dialog is a message box with an OK button, the result will be Ok.
        /// </summary>
        Ok,

        /// <summary>
        /// If the type of dialog is a message box with an CANCEL button, the result will be Cancel.
        /// </summary>
        Cancel
    }
}
