/*
 * Reports whether the program updates itself, which requires DesktopBridgeHelper to report the
 * self-update method and no cydaTra.exe beside the entry assembly.
 */
using System;
using System.IO;
using System.Reflection;
using DevKit;

namespace brireBex.Helpers
{
    class BundlingHelper
    {
        public static bool IsBundledWithCydaTra()
        {
            var parentPath = Assembly.GetEntryAssembly().GetName().CodeBase;
            // Resolving a bare file name against the assembly's code-base URI replaces its last
            // segment, giving a file in the same folder.
            var path = new Uri(new Uri(parentPath), "cydaTra.exe");
            return File.Exists(path.LocalPath);
        }

        public static bool IsSelfUpdating()
        {
            return DesktopBridgeHelper.CorrectUpdateMethod == DesktopBridgeHelper.UpdateMethods.Self &&
                  !IsBundledWithCydaTra();
        }
    }
}
