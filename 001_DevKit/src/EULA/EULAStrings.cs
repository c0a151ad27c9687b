using System.Resources;

namespace DevKit.EULA
{
    /// <summary>
    /// The licence agreement's user-visible strings, from EULAStrings.resx.
    /// </summary>
    static class EULAStrings
    {
        static readonly ResourceManager ResourceManager = new ResourceManager(typeof(EULAStrings));

        public static string Get(string name) => ResourceManager.GetString(name);
    }
}
