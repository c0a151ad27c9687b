using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DevKit
{
    public static class DesktopBridgeHelper
    {
        public enum UpdateMethods
        {
            Self,
            Store
        }

        private const int AppModelErrorNoPackage = 15700;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);

        /// <summary>
        /// A packaged (store) app is updated by the store; any other copy updates itself.
        /// </summary>
        public static UpdateMethods CorrectUpdateMethod
        {
            get
            {
                try
                {
                    var length = 0;
                    return GetCurrentPackageFullName(ref length, null) == AppModelErrorNoPackage ? UpdateMethods.Self : UpdateMethods.Store;
                }
                catch (EntryPointNotFoundException)
                {
                    return UpdateMethods.Self;
                }
            }
        }
    }
}
