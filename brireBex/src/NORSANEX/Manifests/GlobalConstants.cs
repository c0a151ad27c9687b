using System.Collections.Generic;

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

        /// <summary>
        /// Manifest-level keys a third-party manifest shares with the standardized form.
        /// </summary>
        public static HashSet<string> ApplePFMPayloadVocabulary = new HashSet<string> { "pfm_domain", "pfm_title", "pfm_description", "pfm_documentation_url", "pfm_note" };

        /// <summary>
        /// Subkey-level keys a third-party manifest shares with the standardized form.
        /// </summary>
        public static HashSet<string> ApplePFMKeyVocabulary = new HashSet<string>
        {
            "pfm_name", "pfm_title", "pfm_description", "pfm_type", "pfm_default", "pfm_range_list", "pfm_range_min", "pfm_range_max",
            "pfm_repetition_min", "pfm_repetition_max", "pfm_format", "pfm_documentation_url", "pfm_note", "pfm_require",
            "pfm_conditionals", "pfm_exclude"
        };
    }
}
