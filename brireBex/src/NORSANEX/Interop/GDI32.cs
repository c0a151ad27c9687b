using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace NORSANEX.Interop
{
    /// <summary>
    /// Encapsulates functions from the Microsoft GDI32.dll of the Windows SDK.
    /// </summary>
    public static class GDI32
    {
        /// <summary>
        /// Index values passed to GetDeviceCaps to read horizontal and vertical logical pixels per
        /// inch.
        /// </summary>
        public enum DeviceCap
        {
            LOGPIXELSX = 88,
            LOGPIXELSY = 90
        }
        
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
        
        /// <summary>
        /// nIndex takes a DeviceCap value cast to int.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
    }
}
