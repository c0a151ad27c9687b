using System;

namespace System.Windows
{
    /// <summary>
    /// In this namespace so every element's code sees them without a using.
    /// </summary>
    public static class WindowExtensions
    {
        /// <summary>
        /// The window hosting the element, or null when it is not in a window.
        /// </summary>
        public static System.Windows.Window Window(this DependencyObject dependencyObject)
        {
            return System.Windows.Window.GetWindow(dependencyObject);
        }

        /// <summary>
        /// The handle of the monitor showing most of the window, or null when the window has no
        /// handle yet or lies on no monitor.
        /// </summary>
        public static IntPtr? Screen(this System.Windows.Window window)
        {
            var windowHandle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            if (windowHandle == IntPtr.Zero)
            {
                return null;
            }
            var monitorHandle = NORSANEX.Interop.User32.MonitorFromWindow(windowHandle, NORSANEX.Interop.User32.MONITOR_DEFAULTTONULL);
            return monitorHandle == IntPtr.Zero ? null : monitorHandle;
        }
    }
}
