/*
 * Reads the running program's identity and host: name, version and company come from the entry
 * assembly, XP and Vista checks come from the OS version, and the main window's native handle is
 * provided for interop calls. All members are static and read their data afresh on each call, so
 * nothing is cached.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Reflection;

namespace NORSANEX.CSharp.Windows
{
    public class Application : System.Windows.Application
    {
        public static string ApplicationName()
        {
            return Assembly.GetEntryAssembly().GetName().Name;
        }

        /// <summary>
        /// Folds major and minor into one number by dividing minor by ten; for example, version
        /// 2.3.x yields 2 + 3/10 = 2.3. Build and revision are dropped.
        /// </summary>
        public static double ApplicationVersion()
        {
            var version = Assembly.GetEntryAssembly().GetName().Version;
            return version.Major + (double)version.Minor / 10;
        }

        /// <summary>
        /// Returns the Company of the first AssemblyCompanyAttribute found, or an empty string when
        /// the entry assembly carries none.
        /// </summary>
        public static string ApplicationCompany()
        {
            var company = "";
            var objects = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), true);
            if (objects.Length > 0)
                company = ((AssemblyCompanyAttribute)objects[0]).Company;

            return company;
        }

        public static string ApplicationVersionString()
        {
            var version = Assembly.GetEntryAssembly().GetName().Version;
            return version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString();
        }

        /// <summary>
        /// True for any NT 5.x with minor at least 1, such as 5.1 and 5.2; 5.0 and 6.x give false.
        /// </summary>
        public static bool IsWinXP()
        {
            OperatingSystem os = Environment.OSVersion;
            return (os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && (os.Version.Minor >= 1));
        }

        public static bool IsWinVista()
        {
            OperatingSystem os = Environment.OSVersion;
            return (os.Platform == PlatformID.Win32NT && os.Version.Major == 6 && os.Version.Minor == 0);
        }

        /// <summary>
        /// Handle of the current application's main window; WindowInteropHelper reports zero if
        /// that window has no native window yet.
        /// </summary>
        public static IntPtr GetWindowHandle()
        {
            return new WindowInteropHelper(Window.GetWindow(Current.MainWindow)).Handle;
        }
    }
}
