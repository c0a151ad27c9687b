namespace NORSANEX.Manifests
{
    public static class GlobalConstants
    {
        /// <summary>
        /// Domain of the General payload; its standardized manifest is the file ".plist".
        /// </summary>
        public static string GeneralConfigurationDomainString = "";

        /// <summary>
        /// Without the dot, as a dialog's default extension.
        /// </summary>
        public static string PlistFileExtension = "plist";
    }
}
