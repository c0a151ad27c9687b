using System.Globalization;
using System.Threading;

namespace ViewKit
{
    /// <summary>
    /// Holds the language the program's and the kits' string resources are read in.
    /// </summary>
    public class LocalizationManager
    {
        public static LocalizationManager Shared { get; } = new LocalizationManager();

        private string languageOverride;

        /// <summary>
        /// A culture name such as "en" sets the UI culture of this thread and of threads started
        /// later; null leaves the system's.
        /// </summary>
        public string LanguageOverride
        {
            get => languageOverride;
            set
            {
                languageOverride = value;
                if (value == null)
                    return;
                var culture = CultureInfo.GetCultureInfo(value);
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }
    }
}
