/*
 * Opens a File Explorer window on a file's containing folder with that file selected, using shell
 * item ID lists (PIDLs). ShowFileItem splits the path, parses the folder and the full file path
 * into PIDLs with SHParseDisplayName, and passes the folder PIDL plus a one-element array holding
 * the file PIDL to SHOpenFolderAndSelectItems. It then frees both PIDLs with FreeCoTaskMem. It
 * returns without doing anything when either path part is null or either parse yields a zero
 * pointer.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace brireBex.Helpers
{
    internal class ShowInExplorerHelper
    {
        [DllImport("shell32.dll", SetLastError = true)]
        public static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, uint cidl, [In] [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, uint dwFlags);

        [DllImport("shell32.dll", SetLastError = true)]
        public static extern void SHParseDisplayName([MarshalAs(UnmanagedType.LPWStr)] string name, IntPtr bindingContext, out IntPtr pidl, uint sfgaoIn, out uint psfgaoOut);

        public static void ShowFileItem(string itemPath)
        {
            var file = Path.GetFileName(itemPath);
            if (file == null)
            {
                return;
            }

            var containingDirectory = Path.GetDirectoryName(itemPath);

            if (containingDirectory == null)
            {
                return;
            }

            SHParseDisplayName(containingDirectory, IntPtr.Zero, out var directoryPidl, 0, out var psfgaoOut);
            if (directoryPidl == IntPtr.Zero)
            {
                return;
            }

            // The file is parsed from its recombined full path, giving an absolute PIDL for the
            // item to select.
            SHParseDisplayName(Path.Combine(containingDirectory, file), IntPtr.Zero, out var filePidl, 0, out psfgaoOut);
            if (filePidl == IntPtr.Zero)
            {
                return;
            }

            IntPtr[] pidls = { filePidl };
            SHOpenFolderAndSelectItems(directoryPidl, (uint)pidls.Length, pidls, 0);

            Marshal.FreeCoTaskMem(directoryPidl);
            if (filePidl != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(filePidl);
            }
        }
    }
}
