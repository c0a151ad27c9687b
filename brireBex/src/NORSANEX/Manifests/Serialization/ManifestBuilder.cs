using Claunia.PropertyList;

namespace NORSANEX.Manifests.Serialization
{
    public static class ManifestBuilder
    {
        /// <summary>
        /// A new, mutable manifest template for a domain no manifest describes: "pfm_subkeys"
        /// holds the common payload keys; the caller adds "pfm_domain", "pfm_title" and
        /// "pfm_description".
        /// </summary>
        public static NSDictionary GetPFMTemplate()
        {
            var subkeys = new NSArray(
                CommonKey("PayloadDescription", "string"),
                CommonKey("PayloadDisplayName", "string"),
                CommonKey("PayloadIdentifier", "string"),
                CommonKey("PayloadOrganization", "string"),
                CommonKey("PayloadType", "string"),
                CommonKey("PayloadUUID", "string"),
                CommonKey("PayloadVersion", "integer"));
            ((NSDictionary)subkeys[2])["pfm_default"] = new NSString("");
            ((NSDictionary)subkeys[6])["pfm_default"] = new NSNumber(1);
            return new NSDictionary { { "pfm_subkeys", subkeys } };
        }

        private static NSDictionary CommonKey(string name, string type)
        {
            return new NSDictionary
            {
                { "pfm_name", new NSString(name) },
                { "pfm_type", new NSString(type) },
                { "pfm_cydatra_user_visible", new NSNumber(false) }
            };
        }
    }
}
