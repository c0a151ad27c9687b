/*
 * Declares the Win32 SHGetFileInfo and SHGetImageList calls from shell32.dll, together with the
 * SHFILEINFO structure and the flag values they take. Callers combine SHGFI flags into uFlags,
 * pass the structure by reference along with its marshalled size, and read back the icon handle,
 * index or names.
 */
using System;
using System.Runtime.InteropServices;

namespace NORSANEX.Interop
{
    /// <summary>
    /// Encapsulates functions from the Microsoft SHELL32.dll of the Windows SDK.
    /// </summary>
    public static class Shell32
    {
        /// <summary>
        /// Sequential layout and fixed-length strings make this structure match the native one,
        /// whose size the caller passes as cbFileInfo.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        /// <summary>
        /// Bit flags, combined with bitwise OR for SHGetFileInfo's uFlags.
        /// </summary>
        public const uint SHGFI_ICON = 0x100;
        public const uint SHGFI_LINKOVERLAY = 0x8000;
        public const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        public const uint SHGFI_SMALLICON = 0x1;
        /// <summary>
        /// Because this value is zero, large icons are what a call returns whenever SHGFI_SMALLICON
        /// is not set.
        /// </summary>
        public const uint SHGFI_LARGEICON = 0x0;
        public const uint SHGFI_SHELLICONSIZE = 0x4;
        public const uint SHGFI_SYSICONINDEX = 0x4000;
        public const uint SHGFI_TYPENAME = 0x400;
        /// <summary>
        /// Passed as dwFileAttributes together with SHGFI_USEFILEATTRIBUTES, so the shell describes
        /// a folder from the attributes rather than from the disk.
        /// </summary>
        public const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;

        /// <summary>
        /// Image list sizes for SHGetImageList: 48x48 and 256x256 pixels.
        /// </summary>
        public const int SHIL_EXTRALARGE = 2;
        public const int SHIL_JUMBO = 4;

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// Returns an HRESULT; riid names the interface wanted, and ppv receives it.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern int SHGetImageList(int iImageList, ref Guid riid, out IntPtr ppv);
    }
}
