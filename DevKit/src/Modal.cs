using System;
using System.Windows;

namespace DevKit
{
    static class Modal
    {
        /// <summary>
        /// Shows a dialog that may come up before the program's main window: closing it must not
        /// end the program as closing its last window would. The owner is the main window once
        /// that is shown.
        /// </summary>
        public static T Show<T>(Func<Window, T> show)
        {
            var application = Application.Current;
            var shutdownMode = application.ShutdownMode;
            application.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            try
            {
                return show(application.MainWindow is { IsVisible: true } owner ? owner : null);
            }
            finally
            {
                application.ShutdownMode = shutdownMode;
            }
        }
    }
}
