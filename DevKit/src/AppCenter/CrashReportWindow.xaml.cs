/*
 * Asks the user whether to send a pending crash report to App Center and collects optional
 * feedback text for it. A single lazily created instance registers the Crashes callbacks in its
 * constructor. When the SDK asks for confirmation the window is shown, and the Send button or
 * closing answers Send or DontSend. While Sending is true, SDK network requests are forced on, and
 * when it drops back they are turned off again if the user has not allowed tracking. Closing only
 * hides the window, so the same instance is reused for later reports.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using BetterDP;

namespace DevKit.AppCenter
{
    /// <summary>
    /// Interaction logic for CrashReportWindow.xaml
    /// </summary>
    public partial class CrashReportWindowController : ViewKit.RoundedWindow
    {
        private static readonly Lazy<CrashReportWindowController> Instance = new Lazy<CrashReportWindowController>(() => new CrashReportWindowController());
        public static CrashReportWindowController Shared => Instance.Value;

        private CrashReportWindowController()
        {
            this.InitializeProperties();
            InitializeComponent();

            // Closing is always cancelled and the window hidden instead. Closing without Send,
            // including through Cancel, tells the SDK not to send, while during a send no second
            // reply is given.
            Closing += (o, e) =>
            {
                e.Cancel = true;
                Visibility = Visibility.Hidden;
                if (!Sending)
                    Crashes.NotifyUserConfirmation(UserConfirmation.DontSend);
            };

            // Falls back to the window's own Icon when the entry assembly yields none.
            AppIcon = System.Reflection.Assembly.GetEntryAssembly()?.Icon() ?? Icon;
            Setup();
        }

        private void Setup()
        {
            Crashes.FailedToSendErrorReport += FailedToSendErrorReport;
            Crashes.SendingErrorReport += SendingErrorReport;
            Crashes.SentErrorReport += SentErrorReport;
            Crashes.ShouldProcessErrorReport = ShouldProcessErrorReport;
            Crashes.ShouldAwaitUserConfirmation = ShouldAwaitUserConfirmation;
            Crashes.GetErrorAttachments = GetErrorAttachments;
        }

        /// <summary>
        /// Every report is processed.
        /// </summary>
        private bool ShouldProcessErrorReport(ErrorReport report)
        {
            return true;
        }
        
        private bool ShouldAwaitUserConfirmation()
        {
            // BeginInvoke queues Show on the window's thread and returns at once. Returning true
            // makes the SDK hold the report until NotifyUserConfirmation is called.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    Show();
                }
                catch
                {
                    // ignored
                }
            }));
            return true;
        }

        private void SendingErrorReport(object sender, SendingErrorReportEventArgs e)
        {
            
        }
        
        private void SentErrorReport(object sender, SentErrorReportEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Waits 200 ms before hiding the window.
                var timer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(200)
                };

                // Close runs before Sending is cleared: with Sending still true, the Closing
                // handler skips the DontSend reply. Clearing Sending afterwards restores the
                // network setting through OnPropertyChanged.
                timer.Tick += (o, args) =>
                {
                    timer.Stop();
                    Close();
                    Sending = false;
                };
                timer.Start();
            }));
        }

        private void FailedToSendErrorReport(object sender, FailedToSendErrorReportEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Clears Sending so network access follows the tracking choice again. The window
                // stays open, and any exception is shown in an error alert.
                Sending = false;
                var exception = e.Exception as Exception;
                if (exception != null)
                    Alert.Box.Show(exception);
            }));
        }
        
        private IEnumerable<ErrorAttachmentLog> GetErrorAttachments(Microsoft.AppCenter.Crashes.ErrorReport report)
        {
            var attachments = new List<ErrorAttachmentLog>();
            // Reads Feedback on the window's thread through Invoke. Null or empty text yields no
            // attachment; otherwise there is one text attachment named feedback.txt.
            var feedback = Dispatcher.Invoke(() => Feedback);
            if (feedback == null || feedback.Length == 0)
                return attachments;
            
            attachments.Add(ErrorAttachmentLog.AttachmentWithText(feedback, "feedback.txt"));
            return attachments;
        }
        
        /// <summary>
        /// Hides Window.Show so the window also takes focus when it is shown for a report.
        /// </summary>
        new public void Show()
        {
            base.Show();
            Focus();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void Send(object sender, RoutedEventArgs e)
        {
            // Sending is set before the confirmation, so network requests are already allowed when
            // the SDK begins uploading. SDK errors are ignored.
            Sending = true;
            try
            {
                Crashes.NotifyUserConfirmation(UserConfirmation.Send);   
            }
            catch
            {
                // Ignored
            }
        }
        
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Matches by property name. Turning Sending off blocks network requests only when
            // tracking is Disallowed, so a user who allowed tracking keeps analytics traffic.
            if (e.Property.Name == nameof(Sending))
            {
                if (Sending)
                    Microsoft.AppCenter.AppCenter.IsNetworkRequestsAllowed = true;
                else if (AppCenter.Shared.TrackingMode == AppCenter.TrackingOptions.Disallowed)
                    Microsoft.AppCenter.AppCenter.IsNetworkRequestsAllowed = false;
            }
        }
        
        [DP] public System.Windows.Media.ImageSource AppIcon { get => Get<System.Windows.Media.ImageSource>(); set => Set(value); }
        [DP] public bool Sending { get => Get<bool>(); set => Set(value); }
        [DP] public string Feedback { get => Get<string>(); set => Set(value); }
        /// <summary>
        /// Set by AppCenter.Setup to the resolved user id.
        /// </summary>
        [DP] public string UUID { get => Get<string>(); set => Set(value); }
    }
}
