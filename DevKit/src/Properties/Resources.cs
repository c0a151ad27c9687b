namespace DevKit.Properties
{
    /// <summary>
    /// DevKit's images, embedded from src/Resources.
    /// </summary>
    public static class Resources
    {
        public static System.Drawing.Icon AlertError => Load("AlertError.ico");
        public static System.Drawing.Icon AlertWarning => Load("AlertWarning.ico");

        private static System.Drawing.Icon Load(string name) =>
            new System.Drawing.Icon(typeof(Resources).Assembly.GetManifestResourceStream("DevKit.Resources." + name));
    }
}
