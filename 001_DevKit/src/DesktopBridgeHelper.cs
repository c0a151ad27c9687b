using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DevKit
{
    /// <summary>
    /// Tells a packaged install (Desktop Bridge), which the store updates, from one that updates itself.
    /// </summary>
    public static class DesktopBridgeHelper
    {
        public enum UpdateMethods
        {
            Self,
            Store
        }

        public static UpdateMethods CorrectUpdateMethod => IsRunningAsPackage() ? UpdateMethods.Store : UpdateMethods.Self;

        const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);

        static bool IsRunningAsPackage()
        {
            // Windows versions before 8 have no packages and no such function.
            try
            {
                int length = 0;
                return GetCurrentPackageFullName(ref length, null) != APPMODEL_ERROR_NO_PACKAGE;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}
