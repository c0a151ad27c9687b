using System.Reflection;
using System.Windows.Media;

namespace DevKit
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// The assembly's title, or its simple name when it has none.
        /// </summary>
        public static string Name(this Assembly assembly) =>
            assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? assembly.GetName().Name;

        /// <summary>
        /// The icon the system shows for the assembly's file; null when the assembly has no file.
        /// </summary>
        public static ImageSource Icon(this Assembly assembly) =>
            string.IsNullOrEmpty(assembly.Location) ? null : System.Drawing.Icon.ExtractAssociatedIcon(assembly.Location)?.ToImageSource();
    }
}
