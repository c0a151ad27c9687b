using System;
using System.Runtime.InteropServices;

namespace NORSANEX.Interop
{
    /// <summary>
    /// Encapsulates functions from the Microsoft USER32.dll of the Windows SDK.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool DestroyIcon(IntPtr hIcon);

        public const uint MONITOR_DEFAULTTONULL = 0x0;

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);
    }
}
