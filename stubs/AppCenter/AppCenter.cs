// Stands in for the Microsoft.AppCenter SDK (packages Microsoft.AppCenter, .Analytics and
// .Crashes), the client of a hosted analytics and crash-report service that cannot be had here.
// It holds only the members DevKit calls. It sends nothing anywhere and stores nothing: it keeps
// the switches it is given, drops events, and never raises its report events or callbacks, since
// no crash report is ever stored.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool IsNetworkRequestsAllowed { get; set; } = true;

        public static void SetUserId(string userId)
        {
        }

        /// <summary>
        /// The services would connect to the hosted service here; there is none to connect to.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;

        /// <summary>
        /// The event would be queued for the service; with no service it is dropped.
        /// </summary>
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public enum UserConfirmation
    {
        DontSend,
        Send,
        AlwaysSend
    }

    public class ErrorReport
    {
    }

    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }
        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) => new ErrorAttachmentLog { Text = text, FileName = fileName };
    }

    public class SendingErrorReportEventArgs : EventArgs
    {
    }

    public class SentErrorReportEventArgs : EventArgs
    {
    }

    public class FailedToSendErrorReportEventArgs : EventArgs
    {
        public object Exception { get; set; }
    }

    public delegate bool ShouldProcessErrorReportCallback(ErrorReport report);
    public delegate bool ShouldAwaitUserConfirmationCallback();
    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

#pragma warning disable CS0067 // no report is ever stored, so the report events are never raised
    public static class Crashes
    {
        public static event EventHandler<SendingErrorReportEventArgs> SendingErrorReport;
        public static event EventHandler<SentErrorReportEventArgs> SentErrorReport;
        public static event EventHandler<FailedToSendErrorReportEventArgs> FailedToSendErrorReport;

        public static ShouldProcessErrorReportCallback ShouldProcessErrorReport;
        public static ShouldAwaitUserConfirmationCallback ShouldAwaitUserConfirmation;
        public static GetErrorAttachmentsCallback GetErrorAttachments;

        public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;

        /// <summary>
        /// There is never a stored report waiting for the answer, so nothing follows from it.
        /// </summary>
        public static void NotifyUserConfirmation(UserConfirmation userConfirmation)
        {
        }
    }
}
