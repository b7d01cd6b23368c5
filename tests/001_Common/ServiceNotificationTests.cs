/*
 * Exercises the static ServiceNotification hub. The first test subscribes one recording handler to
 * every notice event and checks the order of events, the stored notices and their counts, and
 * clearing. The second checks the answer each question method gives with no handler, and then the
 * answer a subscribed handler sets. Because the events and the stored list are static, every
 * handler is removed in a finally block, so later tests see no stale subscribers.
 */
using System;
using System.Collections.Generic;
using Agilent.CommandExpert.Common.Services;
using Xunit;

namespace Tests.Common
{
    public class ServiceNotificationTests
    {
        [Fact]
        public void NoticesAreStoredCountedRaisedAndCleared()
        {
            var seen = new List<string>();
            // Records sender, message and details; a notice sent without details shows an empty
            // field, as in "s:e2:".
            EventHandler<NotifyMessageEventArgs> log = (s, e) => seen.Add(s + ":" + e.Message + ":" + e.Details);
            EventHandler cleared = (s, e) => seen.Add("cleared");
            ServiceNotification.ErrorOccurred += log;
            ServiceNotification.WarningOccurred += log;
            ServiceNotification.MessageOccurred += log;
            ServiceNotification.PopupMessage += log;
            ServiceNotification.NotificationsCleared += cleared;
            try
            {
                // Clearing first empties notices left by other tests, and it also raises
                // NotificationsCleared, which is why "cleared" is the first recorded entry.
                ServiceNotification.ClearNotifications();
                ServiceNotification.NotifyError("s", "e1", "d1");
                ServiceNotification.NotifyError("s", "e2");
                ServiceNotification.NotifyWarning("s", "w1");
                ServiceNotification.NotifyMessage("s", "m1", "d2");
                ServiceNotification.NotifyPopupMessage("s", "p1");
                Assert.Equal(new[] { "cleared", "s:e1:d1", "s:e2:", "s:w1:", "s:m1:d2", "s:p1:" }, seen);
                // Only errors, warnings and messages are stored (e1, e2, w1 and m1); the popup p1
                // is raised but not counted.
                Assert.Equal(4, ServiceNotification.Notifications.Length);
                Assert.Equal(2, ServiceNotification.ErrorCount);
                // Notices are kept in the order they were sent, so index 1 of the error list is
                // the second error.
                Assert.Equal("e2", ServiceNotification.ErrorNotifications[1].Message);
                Assert.Equal(1, ServiceNotification.WarningCount);
                Assert.Equal(MessageType.Warning, ServiceNotification.WarningNotifications[0].Type);
                ServiceNotification.ClearNotifications();
                Assert.Empty(ServiceNotification.Notifications);
                Assert.Equal("cleared", seen[seen.Count - 1]);
            }
            finally
            {
                ServiceNotification.ErrorOccurred -= log;
                ServiceNotification.WarningOccurred -= log;
                ServiceNotification.MessageOccurred -= log;
                ServiceNotification.PopupMessage -= log;
                ServiceNotification.NotificationsCleared -= cleared;
            }
        }

        [Fact]
        public void QuestionsReturnHandlersAnswerOrDefaults()
        {
            // With no handler subscribed, each question gives its default: Ok, Yes, Yes, and null
            // for a custom question, even though "a" is passed as the default answer.
            Assert.Equal(QuestionResult.Ok, ServiceNotification.AskQuestionOkCancel(this, "q"));
            Assert.Equal(QuestionResult.Yes, ServiceNotification.AskQuestionYesNo(this, "q", "d"));
            Assert.Equal(QuestionResult.Yes, ServiceNotification.AskQuestionYesNoCancel(this, "q"));
            Assert.Null(ServiceNotification.AskQuestionCustom(this, new[] { "a", "b" }, "a", "q", null));

            // One handler serves all three question events: details "d" give Cancel, no details
            // give No, so the expected results differ between calls only by the details passed.
            EventHandler<AskQuestionEventArgs> ask = (s, e) => e.Result = e.Details == "d" ? QuestionResult.Cancel : QuestionResult.No;
            EventHandler<AskQuestionCustomEventArgs> custom = (s, e) => e.Answer = e.Answers[1];
            ServiceNotification.QuestionOkCancel += ask;
            ServiceNotification.QuestionYesNo += ask;
            ServiceNotification.QuestionYesNoCancel += ask;
            ServiceNotification.QuestionCustom += custom;
            try
            {
                Assert.Equal(QuestionResult.Cancel, ServiceNotification.AskQuestionOkCancel(this, "q", "d"));
                Assert.Equal(QuestionResult.No, ServiceNotification.AskQuestionYesNo(this, "q"));
                Assert.Equal(QuestionResult.Cancel, ServiceNotification.AskQuestionYesNoCancel(this, "q", "d"));
                // The custom handler picks the second offered answer, which overrides the default
                // "a".
                Assert.Equal("b", ServiceNotification.AskQuestionCustom(this, new[] { "a", "b" }, "a", "q", null));
            }
            finally
            {
                ServiceNotification.QuestionOkCancel -= ask;
                ServiceNotification.QuestionYesNo -= ask;
                ServiceNotification.QuestionYesNoCancel -= ask;
                ServiceNotification.QuestionCustom -= custom;
            }
        }
    }
}
