/*
 * Shows an error window with a message and a full stack trace, used by AppCenter for exceptions
 * that no specific alert covers. Its icon is always the error alert icon.
 */
using System.Windows;
using System.Windows.Controls;
using BetterDP;

namespace DevKit.AppCenter
{
    public partial class CrashInfoWindowController : ViewKit.RoundedWindow
    {
        public CrashInfoWindowController()
        {
            this.InitializeProperties();
            InitializeComponent();
            Icon = DevKit.Properties.Resources.AlertError.ToImageSource();
        }

        /// <summary>
        /// Button handler that calls the parameterless Window.Close.
        /// </summary>
        void Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        [DP] public string Message { get => Get<string>(); set => Set(value); }
        [DP] public string StackTrace { get => Get<string>(); set => Set(value); }
    }
}
