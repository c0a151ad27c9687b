using System;
using System.Runtime.InteropServices;

namespace NORSANEX.Interop
{
    /// <summary>
    /// Encapsulates functions from the Microsoft COMCTL32.dll of the Windows SDK.
    /// </summary>
    public static class COMCTL32
    {
        /// <summary>
        /// Handle to an icon for image i; flags are passed straight through.
        /// </summary>
        [DllImport("comctl32.dll", SetLastError = true)]
        public static extern IntPtr ImageList_GetIcon(IntPtr himl, int i, int flags);
    }
}
