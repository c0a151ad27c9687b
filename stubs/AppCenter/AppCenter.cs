// Stands in for the Microsoft.AppCenter SDK (packages Microsoft.AppCenter, .Analytics and
// .Crashes), the client of a hosted analytics and crash-report service that cannot be had here.
// It holds only the members DevKit calls and sends nothing anywhere: it keeps the network switch,
// drops events and does the SDK's local part of crash reports. Started with the Crashes service,
// it stores an unhandled exception as a pending report in the program's local app data
// (<LocalAppData>\<company>\<program>\AppCenter\Pending). At the next Start each pending report
// goes through ShouldProcessErrorReport and ShouldAwaitUserConfirmation; NotifyUserConfirmation
// then either writes it with its attachments to AppCenter\Outbox\<report>\ (raising
// SendingErrorReport and SentErrorReport) or drops it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
        /// The services would connect to the hosted service here; there is none to connect to, so
        /// only the Crashes service's local part starts.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            if (services.Contains(typeof(Crashes.Crashes)))
                Crashes.Crashes.Start();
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
        internal string FilePath;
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

#pragma warning disable CS0067 // there is no service to fail to send to
    public static class Crashes
    {
        public static event EventHandler<SendingErrorReportEventArgs> SendingErrorReport;
        public static event EventHandler<SentErrorReportEventArgs> SentErrorReport;
        public static event EventHandler<FailedToSendErrorReportEventArgs> FailedToSendErrorReport;

        public static ShouldProcessErrorReportCallback ShouldProcessErrorReport;
        public static ShouldAwaitUserConfirmationCallback ShouldAwaitUserConfirmation;
        public static GetErrorAttachmentsCallback GetErrorAttachments;

        static readonly Assembly Program = Assembly.GetEntryAssembly();
        static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Program?.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "", Program?.GetName().Name ?? "", "AppCenter");
        static readonly List<ErrorReport> AwaitingConfirmation = new List<ErrorReport>();

        public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;

        internal static void Start()
        {
            var pending = Path.Combine(Folder, "Pending");
            AppDomain.CurrentDomain.UnhandledException += (o, e) =>
            {
                Directory.CreateDirectory(pending);
                File.WriteAllText(Path.Combine(pending, Guid.NewGuid() + ".txt"), e.ExceptionObject.ToString());
            };
            if (!Directory.Exists(pending))
                return;
            foreach (var file in Directory.GetFiles(pending))
            {
                var report = new ErrorReport { FilePath = file };
                if (ShouldProcessErrorReport?.Invoke(report) == false)
                    File.Delete(file);
                else
                    AwaitingConfirmation.Add(report);
            }
            if (AwaitingConfirmation.Count > 0 && ShouldAwaitUserConfirmation?.Invoke() != true)
                NotifyUserConfirmation(UserConfirmation.Send);
        }

        /// <summary>
        /// Sending writes each waiting report and its attachments to a folder of the outbox; either
        /// way the report leaves the pending folder.
        /// </summary>
        public static void NotifyUserConfirmation(UserConfirmation userConfirmation)
        {
            foreach (var report in AwaitingConfirmation)
            {
                if (userConfirmation != UserConfirmation.DontSend)
                {
                    var attachments = GetErrorAttachments?.Invoke(report) ?? Enumerable.Empty<ErrorAttachmentLog>();
                    SendingErrorReport?.Invoke(null, new SendingErrorReportEventArgs());
                    var sent = Path.Combine(Folder, "Outbox", Path.GetFileNameWithoutExtension(report.FilePath));
                    Directory.CreateDirectory(sent);
                    File.Copy(report.FilePath, Path.Combine(sent, "report.txt"), true);
                    foreach (var attachment in attachments)
                        File.WriteAllText(Path.Combine(sent, attachment.FileName), attachment.Text);
                    SentErrorReport?.Invoke(null, new SentErrorReportEventArgs());
                }
                File.Delete(report.FilePath);
            }
            AwaitingConfirmation.Clear();
        }
    }
}
