using System.Resources;

namespace DevKit.Updates
{
    /// <summary>
    /// The updater's user-visible strings, from UpdatesStrings.resx.
    /// </summary>
    static class UpdatesStrings
    {
        static readonly ResourceManager ResourceManager = new ResourceManager(typeof(UpdatesStrings));

        public static string Get(string name) => ResourceManager.GetString(name);
    }
}
