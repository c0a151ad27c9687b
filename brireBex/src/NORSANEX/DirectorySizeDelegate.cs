using System;
using System.Runtime.InteropServices;

namespace NORSANEX
{
    /// <summary>
    /// Delegate to return the size of the directory.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate Int64 DirectorySizeDelegate(IntPtr path, Int32 length);
}
