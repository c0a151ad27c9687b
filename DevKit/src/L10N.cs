using System.Resources;

namespace DevKit
{
    /// <summary>
    /// DevKit's own strings (src/Properties/Strings.resx), read in the UI culture that
    /// LocalizationManager.LanguageOverride sets.
    /// </summary>
    public static class L10N
    {
        private static readonly ResourceManager Strings = new ResourceManager("DevKit.Properties.Strings", typeof(L10N).Assembly);

        /// <summary>
        /// nameValuePairs fill placeholders: ("appName", "X") replaces {appName} with X. A key with
        /// no string returns the key itself.
        /// </summary>
        public static string Localize(string key, params string[] nameValuePairs)
        {
            var value = Strings.GetString(key) ?? key;
            if (nameValuePairs != null)
                for (var i = 0; i + 1 < nameValuePairs.Length; i += 2)
                    value = value.Replace("{" + nameValuePairs[i] + "}", nameValuePairs[i + 1]);
            return value;
        }
    }
}
