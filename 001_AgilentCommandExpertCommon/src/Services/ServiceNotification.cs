using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.CommandExpert.Common.ParallelOperations;

namespace Agilent.CommandExpert.Common.Services
{
  /// <summary>
  /// Each application using this library needs to handle unobtrusive notification
  /// messages to display warnings and errors.
  /// </summary>
  public class ServiceNotification
  {

    #region Events

    /// <summary>
    /// Event used to send notification messages about errors.
    /// </summary>
    public static event EventHandler<NotifyMessageEventArgs> ErrorOccurred;

    /// <summary>
    /// Event used to send notification messages about information.
    /// </summary>
    public static event EventHandler<NotifyMessageEventArgs> MessageOccurred;

    /// <summary>
    /// Event used to send popup notification messages.
    /// </summary>
    public static event EventHandler<NotifyMessageEventArgs> PopupMessage;

    /// <summary>
    /// Event used to ask the user a question using Ok or Cancel to reply.
    /// </summary>
    public static event EventHandler<AskQuestionEventArgs> QuestionOkCancel;

    /// <summary>
    /// Event used to ask the user a question using Yes or No to reply.
    /// </summary>
    public static event EventHandler<AskQuestionEventArgs> QuestionYesNo;

    /// <summary>
    /// Event used to ask the user a question using Yes, No, or Cancel to reply.
    /// </summary>
    public static event EventHandler<AskQuestionEventArgs> QuestionYesNoCancel;

    /// <summary>
    /// Event used to ask the user a question using one of the answers supplied.
    /// </summary>
    public static event EventHandler<AskQuestionCustomEventArgs> QuestionCustom;

    /// <summary>
    /// Raised by NotifyWarning before the warning is added to the stored list, so a handler reading
    /// Notifications at that moment does not yet see it.
    /// </summary>
    public static event EventHandler<NotifyMessageEventArgs> WarningOccurred;

    /// <summary>
    /// Event used to send notifications that notifications have been cleared.
    /// </summary>
    public static event EventHandler NotificationsCleared;

    /// <summary>
    /// Event used to popup a progress bar for a long running operation.
    /// </summary>
    public static event EventHandler<PopupProgressEventArgs> PopupProgressCallback;

    #endregion // Events

    #region Public Methods

    /// <summary>
    /// Returns a snapshot copied under the lock, so callers can enumerate it while other threads
    /// keep adding notices. The result is never null, even when the list is empty.
    /// </summary>
    public static Notification[] Notifications
    {
      get
      {
        Notification[] collect = null;
        lock (_lock)
        {
          collect = _notifications.ToArray();
        }
        return collect;
      }
    }

    /// <summary>
    /// Filters a snapshot rather than the live list, so the result may miss an error added after
    /// the copy was taken. The null check never fires because Notifications always returns an
    /// array.
    /// </summary>
    public static Notification[] ErrorNotifications
    {
      get
      {
        Notification[] collect = Notifications;
        if (collect == null)
          return null;

        List<Notification> errors = new List<Notification>();
        foreach (Notification notification in collect)
        {
          if (notification.Type == MessageType.Error)
            errors.Add(notification);
        }
        return errors.ToArray();
      }
    }

    /// <summary>
    /// Counts errors in one snapshot. Comparing it with a separate call to ErrorNotifications may
    /// give different totals if a notice arrives between the two calls.
    /// </summary>
    public static int ErrorCount
    {
      get
      {
        int count = 0;

        Notification[] collect = Notifications;
        if (collect == null)
          return count;

        foreach (Notification notification in collect)
        {
          if (notification.Type == MessageType.Error)
            ++count;
        }

        return count;
      }
    }

    /// <summary>
    /// Same snapshot-and-filter pattern as ErrorNotifications, keeping only Warning entries. Popup
    /// messages never appear here because they are never stored.
    /// </summary>
    public static Notification[] WarningNotifications
    {
      get
      {
        Notification[] collect = Notifications;
        if (collect == null)
          return null;

        List<Notification> warnings = new List<Notification>();
        foreach (Notification notification in collect)
        {
          if (notification.Type == MessageType.Warning)
            warnings.Add(notification);
        }
        return warnings.ToArray();
      }
    }

    /// <summary>
    /// Counts warnings in one snapshot. With no notices stored, the loop does not run and zero is
    /// returned.
    /// </summary>
    public static int WarningCount
    {
      get
      {
        int count = 0;

        Notification[] collect = Notifications;
        if (collect == null)
          return count;

        foreach (Notification notification in collect)
        {
          if (notification.Type == MessageType.Warning)
            ++count;
        }

        return count;
      }
    }

    /// <summary>
    /// This informs the listening application to clear the list of all notifications.
    /// </summary>
    public static void ClearNotifications()
    {
      // The list is emptied under the lock first, so a listener that reads Notifications from the
      // cleared event already sees an empty list.
      lock (_lock)
      {
        _notifications.Clear();
      }

      // Raised with a null sender and null arguments, so handlers must not dereference either one.
      if (NotificationsCleared != null)
        NotificationsCleared(null, null);
    }

    /// <summary>
    /// This is used to display a message box to the user asking a question and
    /// provide the response.
    /// </summary>
    /// <param name="sender">The object triggering the question.</param>
    /// <param name="message">The question to ask in the message box.</param>
    /// <returns>QuestionResult</returns>
    public static QuestionResult AskQuestionOkCancel(object sender, string message)
    {
      // The delegate is copied to a local so that an unsubscribe on another thread between the
      // check and the call cannot leave a null to invoke.
      EventHandler<AskQuestionEventArgs> handler = QuestionOkCancel;

      if (handler != null)
      {
        AskQuestionEventArgs args = new AskQuestionEventArgs(message, null);
        handler(sender, args);
        return args.Result;
      }

      // With no host handler attached, the question is answered Ok without showing anything, so
      // the caller proceeds as if the user agreed.
      return QuestionResult.Ok;
    }

    /// <summary>
    /// This is used to display a message box to the user asking a question and
    /// provide the response.
    /// </summary>
    /// <param name="sender">The object triggering the question.</param>
    /// <param name="message">The question to ask in the message box.</param>
    /// <param name="details">Hidden details for a "More >>" button.</param>
    /// <returns>QuestionResult</returns>
    public static QuestionResult AskQuestionOkCancel(object sender, string message, string details)
    {
      EventHandler<AskQuestionEventArgs> handler = QuestionOkCancel;

      if (handler != null)
      {
        AskQuestionEventArgs args = new AskQuestionEventArgs(message, details);
        handler(sender, args);
        return args.Result;
      }

      // Same default as the overload without details: no handler means Ok.
      return QuestionResult.Ok;
    }

    /// <summary>
    /// This is used to display a message box to the user asking a question and
    /// provide the response.
    /// </summary>
    /// <param name="sender">The object triggering the question.</param>
    /// <param name="message">The question to ask in the message box.</param>
    /// <returns>QuestionResult</returns>
    public static QuestionResult AskQuestionYesNo(object sender, string message)
    {
      EventHandler<AskQuestionEventArgs> handler = QuestionYesNo;

      if (handler != null)
      {
        AskQuestionEventArgs args = new AskQuestionEventArgs(message, null);
        handler(sender, args);
        return args.Result;
      }

      // With no host handler attached, the answer defaults to Yes.
      return QuestionResult.Yes;
    }

    /// <summary>
    /// This is used to display a message box to the user asking a question and
    /// provide the response.
    /// </summary>
    /// <param name="sender">The object triggering the question.</param>
    /// <param name="message">The question to ask in the message box.</param>
    /// <param name="details">Hidden details for a "More >>" button.</param>
    /// <returns>QuestionResult</returns>
    public static QuestionResult AskQuestionYesNo(object sender, string message, string details)
    {
      EventHandler<AskQuestionEventArgs> handler = QuestionYesNo;

      if (handler != null)
      {
        AskQuestionEventArgs args = new AskQuestionEventArgs(message, details);
        handler(sender, args);
        return args.Result;
      }

      // Same default as the overload without details: no handler means Yes.
      return QuestionResult.Yes;
    }

    /// <summary>
    /// This is used to display a message box to the user asking a question and
    /// provide the response.
    /// </summary>
    /// <param name="sender">The object triggering the question.</param>
    /// <param name="message">The question to ask in the message box.</param>
    /// <returns>QuestionResult</returns>
    public static QuestionResult AskQuestionYesNoCancel(object sender, string message)
    {
      EventHandler<AskQuestionEventArgs> handler = QuestionYesNoCancel;

      if (handler != null)
      {
        AskQuestionEventArgs args = new AskQuestionEventArgs(message, null);
        handler(sender, args);
        return args.Result;
      }

      // With no host handler attached, Yes is returned, never Cancel.
      return QuestionResult.Yes;
    }

    /// <summary>
    /// This is used to display a message box to the user asking a question and
    /// provide the response.
    /// </summary>
    /// <param name="sender">The object triggering the question.</param>
    /// <param name="message">The question to ask in the message box.</param>
    /// <param name="details">Hidden details for a "More >>" button.</param>
    /// <returns>QuestionResult</returns>
    public static QuestionResult AskQuestionYesNoCancel(object sender, string message, string details)
    {
      EventHandler<AskQuestionEventArgs> handler = QuestionYesNoCancel;

      if (handler != null)
      {
        AskQuestionEventArgs args = new AskQuestionEventArgs(message, details);
        handler(sender, args);
        return args.Result;
      }

      // Same default as the overload without details: no handler means Yes.
      return QuestionResult.Yes;
    }

    /// <summary>
    /// This is used to display a message box to the user asking a question and
    /// provide the response.
    /// </summary>
    /// <param name="sender">The object triggering the question.</param>
    /// <param name="message">The question to ask in the message box.</param>
    /// <param name="details">Hidden details for a "More >>" button.</param>
    /// <returns>string</returns>
    public static string AskQuestionCustom(object sender, string[] answers, string defaultAnswer, string message, string details)
    {
      // The handler is expected to set Answer, typically to one of the supplied answers. Whatever
      // it leaves there is returned unchecked.
      EventHandler<AskQuestionCustomEventArgs> handler = QuestionCustom;

      if (handler != null)
      {
        AskQuestionCustomEventArgs args = new AskQuestionCustomEventArgs(message, details, answers, defaultAnswer);
        handler(sender, args);
        return args.Answer;
      }

      // With no host handler attached, the result is null and defaultAnswer is not used. Callers
      // must handle null.
      return null;
    }

    /// <summary>
    /// This is used to notify others of an operational failure occurring.
    /// </summary>
    /// <param name="sender">The object triggering the notification.</param>
    /// <param name="message">The text created to describe the error.</param>
    public static void NotifyError(object sender, string message)
    {
      // NOTE: With this service functions, the sender is supplied by the caller.
      ErrorOccurred.RaiseEvent(sender, new NotifyMessageEventArgs(message, null));

      // Only the message is stored. The details text goes to listeners but is not kept in the
      // notification list.
      lock (_lock)
      {
        _notifications.Add(new Notification(sender, MessageType.Error, message));
      }
    }

    /// <summary>
    /// This is used to notify others of an operational failure occurring.
    /// </summary>
    /// <param name="sender">The object triggering the notification.</param>
    /// <param name="message">The text created to describe the error.</param>
    /// <param name="details">The hidden details just in case.</param>
    public static void NotifyError(object sender, string message, string details)
    {
      // NOTE: With this service functions, the sender is supplied by the caller.
      ErrorOccurred.RaiseEvent(sender, new NotifyMessageEventArgs(message, details));
      // Details reach ErrorOccurred listeners only. The stored record holds the sender, the type
      // and the message.
      lock (_lock)
      {
        _notifications.Add(new Notification(sender, MessageType.Error, message));
      }
    }

    /// <summary>
    /// Use this notification to send an information message to the use or log.
    /// </summary>
    /// <param name="sender">The object triggering the notification.</param>
    /// <param name="message">The text created to describe the information.</param>
    public static void NotifyMessage(object sender, string message)
    {
      // NOTE: With this service functions, the sender is supplied by the caller.
      MessageOccurred.RaiseEvent(sender, new NotifyMessageEventArgs(message, null));

      // Information notices are stored as Message entries. They count toward neither ErrorCount
      // nor WarningCount.
      lock (_lock)
      {
        _notifications.Add(new Notification(sender, MessageType.Message, message));
      }
    }

    /// <summary>
    /// Use this notification to send an information message to the use or log.
    /// </summary>
    /// <param name="sender">The object triggering the notification.</param>
    /// <param name="message">The text created to describe the information.</param>
    /// <param name="details">Hidden details for a "more >>" button.</param>
    public static void NotifyMessage(object sender, string message, string details)
    {
      // NOTE: With this service functions, the sender is supplied by the caller.
      MessageOccurred.RaiseEvent(sender, new NotifyMessageEventArgs(message, details));

      // Details are passed to listeners but are not saved with the stored notice.
      lock (_lock)
      {
        _notifications.Add(new Notification(sender, MessageType.Message, message));
      }
    }

    /// <summary>
    /// Use this method to popup a message box notifying the user of the current situation.
    /// </summary>
    /// <param name="sender">The object popping up the message.</param>
    /// <param name="message">Any text appropriate to inform the user.</param>
    public static void NotifyPopupMessage(object sender, string message)
    {
      // NOTE: With this service functions, the sender is supplied by the caller.
      PopupMessage.RaiseEvent(sender, new NotifyMessageEventArgs(message, null));
    }

    /// <summary>
    /// Use this method to popup a message box notifying the user of the current situation.
    /// </summary>
    /// <param name="sender">The object popping up the message.</param>
    /// <param name="message">Any text appropriate to inform the user.</param>
    /// <param name="details">Hidden details just in case the user wants them.</param>
    public static void NotifyPopupMessage(object sender, string message, string details)
    {
      // NOTE: With this service functions, the sender is supplied by the caller.
      PopupMessage.RaiseEvent(sender, new NotifyMessageEventArgs(message, details));
    }

    /// <summary>
    /// Use this method to send an operational warning about the ongoing process to the user.
    /// </summary>
    /// <param name="sender">The object triggering these details.</param>
    /// <param name="message">The text warning the user about the situation.</param>
    public static void NotifyWarning(object sender, string message)
    {
      // NOTE: With this service functions, the sender is supplied by the caller.
      WarningOccurred.RaiseEvent(sender, new NotifyMessageEventArgs(message, null));

      // The event fires before the record is stored. If a handler throws, the warning is never
      // added to the list.
      lock (_lock)
      {
        _notifications.Add(new Notification(sender, MessageType.Warning, message));
      }
    }

    /// <summary>
    /// Use this method to send an operational warning about the ongoing process to the user.
    /// </summary>
    /// <param name="sender">The object triggering these details.</param>
    /// <param name="message">The text warning the user about the situation.</param>
    /// <param name="details">Hidden details in case the user wants them.</param>
    public static void NotifyWarning(object sender, string message, string details)
    {
      // NOTE: With this service functions, the sender is supplied by the caller.
      WarningOccurred.RaiseEvent(sender, new NotifyMessageEventArgs(message, details));

      // Details are not stored. Only the message text is kept for later reads of Notifications.
      lock (_lock)
      {
        _notifications.Add(new Notification(sender, MessageType.Warning, message));
      }
    }

    /// <summary>
    /// This notification is used to popup a progress bar while a long operation is in progress.
    /// </summary>
    /// <remarks>
    /// This can be used only with asynchronous, multi-threaded operations.  If the operation
    /// is not a multi-threaded operation, this will stall the system as the popup waits for
    /// the completion of the operation.
    /// </remarks>
    /// <param name="sender">The object triggering the call.</param>
    /// <param name="operation">The ongoing operation to track (monitor).</param>
    /// <param name="autoClose">Indicates if the progress should auto stop when the operation is complete (true or false).</param>
    public static void PopupProgress(object sender, ISupportParallelOperations operation, bool autoClose)
    {
      // Runs on the calling thread. The operation should already have been started with
      // ServiceParallelOperations.Start so a blocking popup can watch it finish.
      PopupProgressCallback.RaiseEvent(sender, new PopupProgressEventArgs(operation, autoClose));
    }

    #endregion // Public Methods

    #region Private Properties

    /// <summary>
    /// Shared by every caller in the process and grows until ClearNotifications is called. Every
    /// access goes through _lock.
    /// </summary>
    private static List<Notification> _notifications = new List<Notification>();
    /// <summary>
    /// Guards _notifications only. Events are raised outside it, so handlers never run while the
    /// lock is held.
    /// </summary>
    private static object _lock = new object();

    #endregion // Private Properties
    
  }

  /// <summary>
  /// This is a notification and status of messages sent to the application.
  /// </summary>
  public class Notification
  {
    /// <summary>
    /// Details are not part of the record. Only the message text is kept.
    /// </summary>
    public Notification(object sender, MessageType type, string message)
    {
      Sender = sender;
      Type = type;
      Message = message;
    }

    public object Sender { get; set; }
    public MessageType Type { get; set; }
    public string Message { get; set; }
  }

}
